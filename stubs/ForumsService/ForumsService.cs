// Stand-in for the online forums web service (IForumsService), a server that can't be had here.
// A console program that hosts the contract with WCF (basicHttpBinding) at each client endpoint
// of the program's App.config (wshttp, wshttp_answers on 127.0.0.1), each serving its own plain
// data file <endpoint name>.txt from the folder given as the first argument (default: stubs/).
// Only the operations that the program calls do work, computed from the data file; the others
// throw NotSupportedException. Posts live in memory until the program ends.
//
// Data file lines, fields separated by '|', '#' starts a comment:
//   forum|<forum id>|<brand>|<language>|<unique name>|<created, UTC yyyy-MM-dd HH:mm:ss>|<description>
//   user|<name>|<flags: mvp msft stars=N>
//   message|<forum unique name>|<message id>|<parent id, empty for a new thread>|<author>
//          |<flags: answer proposed abusive>|<created>|<content type>|<subject>|<body>
// A message's NNTP index is its place among its forum's messages, from 1.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using zalnoRa.msforums.ForumsServiceReference;

namespace ForumsStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class ForumsService : IForumsService
    {
        public const int MaxReturnPageSize = 50;

        class ForumData
        {
            public string Brand;
            public DateTime Created;
            public ForumNewsGroup Group;
            public List<Message> Messages = new List<Message>();
        }

        List<ForumData> Forums = new List<ForumData>();
        Dictionary<string, string> UserFlags = new Dictionary<string, string>();

        public ForumsService(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split('|');
                if (f[0] == "forum")
                {
                    ForumData fd = new ForumData();
                    fd.Brand = f[2];
                    fd.Created = DateTime.SpecifyKind(DateTime.Parse(f[5], CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    fd.Group = new ForumNewsGroup { ForumId = new Guid(f[1]), Language = f[3], UniqueName = f[4], Description = f[6] };
                    Forums.Add(fd);
                }
                else if (f[0] == "user")
                    UserFlags[f[1]] = f[2];
                else if (f[0] == "message")
                {
                    ForumData fd = Forums.First(x => x.Group.UniqueName == f[1]);
                    Message m = NewMessage(fd, new Guid(f[2]), f[3] == "" ? (Guid?)null : new Guid(f[3]), f[4], f[9]);
                    m.IsAnswer = f[5].Contains("answer");
                    m.IsProposedAnswer = f[5].Contains("proposed");
                    m.IsAbusive = f[5].Contains("abusive");
                    m.CreatedOn = DateTime.SpecifyKind(DateTime.Parse(f[6], CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    m.ContentType = f[7];
                    m.Subject = f[8];
                }
            }
        }

        /// <summary>
        /// Adds a message with the forum's next NNTP index; a reply joins its parent's thread.
        /// </summary>
        Message NewMessage(ForumData fd, Guid id, Guid? parentId, string author, string body)
        {
            Message m = new Message { Id = id, DiscussionId = id, ParentId = parentId, Body = body, ContentType = "text/html", CreatedOn = DateTime.UtcNow };
            if (parentId != null)
                m.DiscussionId = FindMessage(fd, parentId.Value).DiscussionId;
            m.CreatedBy.DisplayName = author;
            m.NntpMessageIndex = fd.Messages.Count + 1;
            fd.Messages.Add(m);
            return m;
        }

        ForumData FindForum(Guid forumId)
        {
            ForumData fd = Forums.FirstOrDefault(x => x.Group.ForumId == forumId);
            if (fd == null)
                throw new KeyNotFoundException("No forum " + forumId);
            return fd;
        }

        Message FindMessage(ForumData fd, Guid messageId)
        {
            Message m = fd.Messages.FirstOrDefault(x => x.Id == messageId);
            if (m == null)
                throw new KeyNotFoundException("No message " + messageId);
            return m;
        }

        /// <summary>
        /// A copy of the message with its counts worked out; the body only when asked for.
        /// </summary>
        T Answer<T>(Message m, bool loadBody) where T : BriefMessage, new()
        {
            string flags;
            UserFlags.TryGetValue(m.CreatedBy.DisplayName, out flags);
            flags = " " + flags + " ";
            T a = new T { Id = m.Id, DiscussionId = m.DiscussionId, ParentId = m.ParentId, Subject = m.Subject, ContentType = m.ContentType, CreatedOn = m.CreatedOn, NntpMessageIndex = m.NntpMessageIndex, IsAnswer = m.IsAnswer, IsProposedAnswer = m.IsProposedAnswer, IsAbusive = m.IsAbusive };
            a.Body = loadBody ? m.Body : null;
            a.TotalReplies = Forums.Sum(x => x.Messages.Count(r => r.ParentId == m.Id));
            a.CreatedBy.DisplayName = m.CreatedBy.DisplayName;
            a.CreatedBy.IsMvp = flags.Contains(" mvp ");
            a.CreatedBy.IsMsft = flags.Contains(" msft ");
            int i = flags.IndexOf(" stars=");
            if (i >= 0)
                a.CreatedBy.Stars = int.Parse(flags.Substring(i + 7).Split(' ')[0]);
            a.CreatedBy.PostsCount = Forums.Sum(x => x.Messages.Count(r => r.CreatedBy.DisplayName == m.CreatedBy.DisplayName));
            return a;
        }

        ForumNewsGroup GroupOf(ForumData fd)
        {
            ForumNewsGroup g = fd.Group;
            return new ForumNewsGroup { ForumId = g.ForumId, Language = g.Language, UniqueName = g.UniqueName, Description = g.Description, MaxNNTPMessageIndex = fd.Messages.Count };
        }

        /// <summary>
        /// The author named by the ticket in the "Passport" header that the client adds.
        /// </summary>
        string Author()
        {
            var headers = OperationContext.Current.IncomingMessageHeaders;
            int i = headers.FindHeader("Passport", "ms");
            string ticket = (i < 0) ? "" : headers.GetHeader<string>(i);
            int u = (ticket ?? "").IndexOf("user=");
            if (u < 0 || ticket.Substring(u + 5) == "")
                throw new UnauthorizedAccessException("Sign in required: no Passport ticket.");
            return ticket.Substring(u + 5);
        }

        ForumNewsGroupsContainer Page(IEnumerable<ForumData> forums, int pageIndex, int pageSize)
        {
            ForumNewsGroup[] page = forums.Skip(pageIndex * pageSize).Take(pageSize).Select(GroupOf).ToArray();
            return new ForumNewsGroupsContainer { TotalRecords = page.Length, Results = page };
        }

        public string[] GetActiveBrands()
        {
            lock (Forums) return Forums.Select(x => x.Brand).Distinct().ToArray();
        }

        public string[] GetActiveLocales()
        {
            lock (Forums) return Forums.Select(x => x.Group.Language).Distinct().ToArray();
        }

        public int GetMaxReturnPageSize()
        {
            return MaxReturnPageSize;
        }

        public ForumNewsGroupsContainer GetAllForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize)
        {
            lock (Forums) return Page(Forums.Where(x => string.Equals(x.Brand, brandName, StringComparison.OrdinalIgnoreCase)), pageIndex, pageSize);
        }

        public ForumNewsGroupsContainer GetAllNewForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize, DateTime createdSince)
        {
            lock (Forums) return Page(Forums.Where(x => string.Equals(x.Brand, brandName, StringComparison.OrdinalIgnoreCase) && x.Created >= createdSince.ToUniversalTime()), pageIndex, pageSize);
        }

        public ForumNewsGroup GetForumNewsGroup(Guid id)
        {
            lock (Forums) return GroupOf(FindForum(id));
        }

        public BriefMessagesContainer GetForumMessagesBriefForNNTP(Guid forumId, int nntpMessageStartIndex, int nntpMessageEndIndex, bool loadBody)
        {
            lock (Forums)
            {
                BriefMessage[] found = FindForum(forumId).Messages.Where(x => x.NntpMessageIndex >= nntpMessageStartIndex && x.NntpMessageIndex <= nntpMessageEndIndex).Select(x => Answer<BriefMessage>(x, loadBody)).ToArray();
                return new BriefMessagesContainer { TotalRecords = found.Length, Results = found };
            }
        }

        public Message GetMessage(Guid forumId, Guid messageId)
        {
            lock (Forums) return Answer<Message>(FindMessage(FindForum(forumId), messageId), true);
        }

        public Guid CreateQuestionThread(Guid forumId, string title, string body)
        {
            string author = Author();
            lock (Forums)
            {
                Message m = NewMessage(FindForum(forumId), Guid.NewGuid(), null, author, body);
                m.Subject = title;
                return m.Id;
            }
        }

        public Guid CreateReply(Guid forumId, Guid threadId, Guid postId, string body)
        {
            string author = Author();
            lock (Forums)
            {
                ForumData fd = FindForum(forumId);
                FindMessage(fd, threadId);
                Message m = NewMessage(fd, Guid.NewGuid(), postId, author, body);
                m.Subject = FindMessage(fd, postId).Subject;
                return m.Id;
            }
        }

        public ForumsContainer GetAllForumsByBrand(string brandName, int pageIndex, int pageSize) { throw new NotSupportedException(); }
        public Forum GetForum(Guid id) { throw new NotSupportedException(); }
        public ForumNewsGroup GetForumNewsGroupByName(string discussionGroupName) { throw new NotSupportedException(); }
        public int GetStartingMessageIndexForNNTP(Guid forumId, DateTime startingDate) { throw new NotSupportedException(); }
        public bool Ping() { throw new NotSupportedException(); }
        public MonitoredServicesResponse PingMonitoredService(int pingLevel) { throw new NotSupportedException(); }
        public BriefMessagesContainer GetForumMessagesBrief(Guid forumId, int pageIndex, int pageSize, bool loadBody) { throw new NotSupportedException(); }

        /// <summary>
        /// Hosts one service per client endpoint of this process's config, each from its own file.
        /// </summary>
        public static List<ServiceHost> Start(string dataFolder)
        {
            List<ServiceHost> hosts = new List<ServiceHost>();
            ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            foreach (ChannelEndpointElement ep in client.Endpoints)
            {
                ServiceHost host = new ServiceHost(new ForumsService(Path.Combine(dataFolder, ep.Name + ".txt")), ep.Address);
                host.AddServiceEndpoint(typeof(IForumsService), new BasicHttpBinding(), "");
                host.Open();
                hosts.Add(host);
                Console.WriteLine("{0}: {1}", ep.Name, ep.Address);
            }
            return hosts;
        }

        static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
