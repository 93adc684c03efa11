/*
 * Holds one post's title, body, group and IDs, each starting empty.
 */
namespace zalnoRa
{
    public class ForumArticle
    {
        public string Title = "";
        public string Body =  "";
        public string NewsGroup = "";
        public string ForumId = "";
        public string ThreadId = "";
    }

}
