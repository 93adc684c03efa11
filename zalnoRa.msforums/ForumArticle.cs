/*
 * Plain container for one article's title, body, newsgroup name, forum id and thread id.
 */
using System.Net.Security;
using System.Resources;

namespace zalnoRa.msforums
{
    public class ForumArticle
    {
        public string Title = "";
        public string Body = "";
        public string NewsGroup = "";
        public string ForumId = "";
        public string ThreadId = "";
    }
}
