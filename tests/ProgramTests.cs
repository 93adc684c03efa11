/*
 * End-to-end tests that run the whole program in this process and speak NNTP to it over TCP, with
 * the stub forum service serving the data folder behind it. StartTests makes its own run on its
 * own port to watch start-up and shut-down. Every other class joins the "program" collection, so
 * xUnit runs them one after another, in no fixed order, against one shared window, settings object
 * and working folder. That is why each of them starts, through ProgramTest, from the file's
 * settings and signed in, and why the tests that break the cache file copy the data folder's copy
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using zalnoRa.msforums;
using Xunit;

namespace zalnoRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsStatusServesClientsAndEndsOnClose()
        {
            // Port 11931 differs from the fixture's 11932, so this run can listen while the shared
            // one does. The idle timeout setting adds the second status line.
            using (ProgramRun run = new ProgramRun(11931, "IdleTimeoutMins=5"))
            {
                // Start-up writes to the status list in the background, so the test waits for all
                // three lines before comparing them.
                Assert.True(ProgramRun.WaitFor(() => run.Status.Length == 3));
                Assert.Equal(new[] { "* Starting NNTP Server: 127.0.0.1:11931", "- Idle Timeout enabled: 5 mins", "- Waiting for clients" }, run.Status);
                // The providers follow the client endpoints of the config, in order.
                Assert.Equal(new[] { "wshttp", "wshttp_answers" }, Constants.msForums.Providers.Select(p => p.ServiceName));
                // The forums object and the window must share one sign-in object, or signing in on
                // the form would not reach the services.
                Assert.Same(Form1.LiveId, Constants.msForums.LiveId);
                using (Nntp nntp = new Nntp(run.Port))
                {
                    Assert.Equal("200 " + Form1.COPYRIGHT_ZALNORA + " - " + Form1.PRODUCT_VERSION + " NNTP Server Ready", nntp.Greeting);
                    // The connection counter is updated in the background, so the test polls it.
                    Assert.True(ProgramRun.WaitFor(() => run.OnForm(() => run.Form.txtConnectsCurrent.Text) == "1"));
                    Assert.Equal("100 help text follows", nntp.Send("HELP"));
                    Assert.Contains("XOVER", nntp.Lines());
                    Assert.Equal("205 closing connection - goodbye!", nntp.Send("QUIT"));
                    // After QUIT the server closes the socket, so the next read gets end of
                    // stream.
                    Assert.Null(nntp.ReadLine());
                }
                Assert.True(ProgramRun.WaitFor(() => run.OnForm(() => run.Form.txtConnectsCurrent.Text) == "0"));
                // The total stays at one after the session ends, while the current count falls
                // back to zero.
                Assert.Equal("1", run.OnForm(() => run.Form.txtConnectsTotal.Text));
                Assert.Contains(run.Status, s => s.StartsWith("* [SID: 1] client started: 127.0.0.1:"));
                Assert.Contains("* [SID: 1] Disconnecting", run.Status);

                // Close waits for Application.Run to end on the UI thread.
                Assert.True(run.Close(), "Application.Run did not end");
                // Once the window is closed, nothing listens on the port any more, so connecting
                // is refused.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", run.Port));
            }
        }
    }

    /// <summary>
    /// A test of the program that the collection's fixture runs, with the settings of its file,
    /// signed in.
    /// </summary>
    [Collection("program")]
    public abstract class ProgramTest
    {
        protected ProgramFixture fx;

        /// <summary>
        /// This runs before every test because the fixture is shared.
        /// </summary>
        protected ProgramTest(ProgramFixture fixture)
        {
            fx = fixture;
            // Settings are reset because an earlier test may have changed them on the live
            // settings object.
            fx.ResetSettings();
            // A test may have left the program signed out, so each test signs in again.
            fx.SignIn(true);
        }
    }

    [Collection("program")]
    public class SessionTests : ProgramTest
    {
        public SessionTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LoginButtonSignsInAndOut()
        {
            // Signed out, the reading commands below all give this same refusal, even SLAVE.
            const string refused = "400 Microsoft Live ID Authentication Required";
            fx.SignIn(false);
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal(refused, nntp.Send("LIST"));
                Assert.Equal(refused, nntp.Send("GROUP devforums.en-US.general"));
                Assert.Equal(refused, nntp.Send("NEWGROUPS 20250101 000000"));
                Assert.Equal(refused, nntp.Send("SLAVE"));

                // The stub identity signs in as the machine's user when no name is given.
                fx.Click("btnLogin");
                Assert.Equal("Logout", fx.OnForm(() => fx.Form.Controls["btnLogin"].Text));
                Assert.Equal(Environment.UserName, Form1.LiveId.UserName);
                // In "211 3 1 3", the fields are the article count, then the lowest number, then
                // the highest.
                Assert.Equal("211 3 1 3 devforums.en-US.general", nntp.Send("GROUP devforums.en-US.general"));

                fx.Click("btnLogin");
                Assert.Equal("Login", fx.OnForm(() => fx.Form.Controls["btnLogin"].Text));
                Assert.Equal(refused, nntp.Send("LIST"));
                // The providers now send no ticket, and the service takes no post without one.
                Assert.Equal("440 posting not allowed. New Posting not accepted by provider.", nntp.Post("Newsgroups: devforums.de-DE.posts\r\nSubject: Signed out\r\n\r\ntext"));

                // The sign-in afterwards shows that the same session works again without
                // reconnecting.
                fx.Click("btnLogin");
                Assert.Equal("Logout", fx.OnForm(() => fx.Form.Controls["btnLogin"].Text));
                Assert.Equal("211 3 1 3 devforums.en-US.general", nntp.Send("GROUP devforums.en-US.general"));
            }
        }

        [Fact]
        public void EachServiceSendsTheTicketItWasBuiltWith()
        {
            Guid forum = new Guid("11111111-0000-0000-0000-000000000002");
            // Each service object is built with its own ticket, which the stub service reads after
            // "user=" as the author.
            MicrosoftForumsService alice = new MicrosoftForumsService(Constants.FORUMSERVICE_WSHTTP, "service=x;user=alice");
            // A second service with an empty ticket, built after the first, must not change what
            // the first one sends.
            new MicrosoftForumsService(Constants.FORUMSERVICE_WSHTTP, "");
            Guid id = alice.Service.CreateQuestionThread(forum, "Mine", "text");
            Assert.Equal("alice", alice.Service.GetMessage(forum, id).CreatedBy.DisplayName);
        }

        [Fact]
        public void SessionCommandsAnswer()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("101 CAPABILITIES", nntp.Send("CAPABILITIES"));
                // The capabilities list is multi-line, and its version line carries the product
                // version.
                Assert.Equal(new[] { "VERSION " + Form1.PRODUCT_VERSION, "READER", "LIST ACTIVE NEWSGROUPS OVERVIEW.FMT" }, nntp.Lines());
                // Commands are taken in any case.
                Assert.Equal("200 Hello, you can post", nntp.Send("mode reader"));
                // MODE SLAVE and a bare MODE give the same code with different texts.
                Assert.Equal("502 Service unavailable", nntp.Send("MODE SLAVE"));
                Assert.Equal("502 Incorrect Syntax", nntp.Send("MODE"));
                Assert.Equal("202 slave status noted", nntp.Send("SLAVE"));
                // An unknown word and a known but unserved command such as NEWNEWS get different
                // 503 texts.
                Assert.Equal("503 Illegal nntpCommands", nntp.Send("FROB"));
                Assert.Equal("503 Unknown command!", nntp.Send("NEWNEWS * 20250101 000000"));
                Assert.Equal("205 closing connection - goodbye!", nntp.Send("QUIT"));
            }
        }

        [Fact]
        public void IdleSessionIsClosed()
        {
            // The timeout is changed on the live settings object, so the running server uses it
            // for this session.
            fx.Form.mySettings.IdleTimeoutMins = 1;
            using (Nntp nntp = new Nntp(fx.Port))
            {
                DateTime start = DateTime.Now;
                // The receive timeout is raised above one minute so that the read waits for the
                // server to close the idle session.
                nntp.Tcp.ReceiveTimeout = 120000;
                Assert.Null(nntp.ReadLine());
                // The window of 50 to 90 seconds leaves room for how often the server checks for
                // idle sessions.
                Assert.InRange((DateTime.Now - start).TotalSeconds, 50, 90);
            }
            Assert.True(ProgramRun.WaitFor(() => fx.Status.Last().Contains("] Disconnecting - ")));
        }

        [Fact]
        public void SessionTraceLogsBothSides()
        {
            File.Delete(Form1.SESSION_LOG_FILE);
            // This session runs with tracing off, so it must add nothing to the log.
            using (Nntp nntp = new Nntp(fx.Port))
                nntp.Send("MODE READER");
            fx.Form.mySettings.EnableSessionTrace = true;
            using (Nntp nntp = new Nntp(fx.Port))
            {
                nntp.Send("MODE READER");
                nntp.Send("QUIT");
            }
            string[] log = File.ReadAllLines(Form1.SESSION_LOG_FILE);
            // The traced session gives five lines: the greeting, then MODE READER and QUIT, each
            // with its reply.
            Assert.Equal(5, log.Length);
            // Each line has a bracketed prefix, a date, a time to the millisecond, and S: for the
            // server or C: for the client.
            Assert.Matches(@"^\[\d{4}\.0000\.0001\] \d{8} \d\d:\d\d:\d\d\.\d{3} S: 200 .* NNTP Server Ready$", log[0]);
            Assert.Matches(@"^\[\d{4}\.0001\.0002\] .* C: MODE READER$", log[1]);
            Assert.EndsWith(" S: 200 Hello, you can post", log[2]);
            Assert.EndsWith(" C: QUIT", log[3]);
            Assert.EndsWith(" S: 205 closing connection - goodbye!", log[4]);
        }
    }

    [Collection("program")]
    public class ListTests : ProgramTest
    {
        public ListTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ListFromTheServiceRewritesTheCacheFile()
        {
            // A page size of 1 makes the program fetch groups from the service one per page.
            fx.Form.mySettings.RefreshPageSize = 1;
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("215 list of newsgroups follows", nntp.Send("LIST ACTIVE devforums.*"));
                List<string> active = nntp.Lines();
                Assert.Equal(2, active.Count);
                // ACTIVE lines give the high number, the low number and "y" for posting allowed.
                Assert.Equal("devforums.en-US.general 3 1 y", active[0]);
                Assert.StartsWith("devforums.de-DE.posts ", active[1]);
                // LIST from the service rewrites the cache file with exactly the groups it
                // fetched, in the service's order.
                Assert.Equal(new[] { "devforums.en-US.general", "devforums.de-DE.posts" }, File.ReadAllLines(Constants.AllNewsgroupsFile).Select(l => l.Split(',')[0]));

                Assert.Equal("215 list of newsgroups follows", nntp.Send("LIST NEWSGROUPS *.en-US.*"));
                // The file holds all four groups again, while only the three en-US groups are
                // listed.
                Assert.Equal(new[] { "devforums.en-US.general General questions, tips", "itpro.en-US.network Networks", "answers.en-US.help Help" }, nntp.Lines());
                Assert.Equal(4, File.ReadAllLines(Constants.AllNewsgroupsFile).Length);
            }
        }

        [Fact]
        public void ListFromTheCacheFileAnswersAsTheServiceDid()
        {
            // The first two lists come from the service and serve as the expected answers once the
            // cache is in use.
            using (Nntp nntp = new Nntp(fx.Port))
            {
                nntp.Send("LIST");
                List<string> active = nntp.Lines();
                nntp.Send("LIST NEWSGROUPS");
                List<string> newsgroups = nntp.Lines();
                Assert.Equal(4, active.Count);

                fx.Form.mySettings.UseListCache = true;
                // The answer from the cache must not depend on the block size setting, which is
                // tried at -1 and 40.
                fx.Form.mySettings.SendTransferBlockSize = -1;
                Assert.Equal("215 list of newsgroups follows", nntp.Send("LIST"));
                Assert.Equal(active, nntp.Lines());
                fx.Form.mySettings.SendTransferBlockSize = 40;
                nntp.Send("LIST NEWSGROUPS");
                Assert.Equal(newsgroups, nntp.Lines());
                // The mask ignores case here as well.
                nntp.Send("LIST ACTIVE *.EN-us.*");
                Assert.Equal(active.Where(l => l.Contains(".en-US.")), nntp.Lines());
                // A group appended without a description is listed with a trailing space after its
                // name.
                File.AppendAllText(Constants.AllNewsgroupsFile, "devforums.en-US.nodesc,11111111-0000-0000-0000-000000000004,0\r\n");
                nntp.Send("LIST NEWSGROUPS");
                Assert.Equal(newsgroups.Concat(new[] { "devforums.en-US.nodesc " }), nntp.Lines());

                fx.Form.mySettings.EnableListCloseSession = true;
                nntp.Send("LIST");
                nntp.Lines();
                // With EnableListCloseSession on, the server closes the session after the list.
                Assert.Null(nntp.ReadLine());
            }
        }

        [Fact]
        public void ListOverviewFormatAndExtensions()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("215 Order of fields in overview database:", nntp.Send("LIST OVERVIEW.FMT"));
                Assert.Equal(new[] { "Subject:", "From:", "Date:", "Message-ID:", "References:", "Bytes:", "Lines:", "Xref:full" }, nntp.Lines());
                Assert.Equal("202 Extensions supported:", nntp.Send("list extensions"));
                Assert.Contains(" XOVER", nntp.Lines());
                Assert.Equal("215 not implemented yet", nntp.Send("LIST DISTRIBUTIONS"));
                // An unsupported LIST variant still sends an empty multi-line answer, ended by
                // ".".
                Assert.Empty(nntp.Lines());
            }
        }
    }

    [Collection("program")]
    public class GroupTests : ProgramTest
    {
        public GroupTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void GroupAnswersFromEitherService()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("211 3 1 3 devforums.en-US.general", nntp.Send("GROUP devforums.en-US.general"));
                // The answers group is served by the second endpoint and has one article.
                Assert.Equal("211 1 1 1 answers.en-US.help", nntp.Send("GROUP answers.en-US.help"));
            }
        }

        [Fact]
        public void GroupChecksItsArgument()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("501 syntax error in command.", nntp.Send("GROUP"));
                // A name that is not of the brand.language.name form is refused.
                Assert.Equal("501 syntax error in newsgroup.", nntp.Send("GROUP general"));
                // A brand that no provider serves gives this message.
                Assert.Equal("501 DESIGN ERROR: GetProviderByBrand() failed.", nntp.Send("GROUP nobrand.en-US.general"));
                // "(cache)" marks a name that the cache file does not hold.
                Assert.Equal("411 no such newsgroup (cache): devforums.en-US.nothere", nntp.Send("GROUP devforums.en-US.nothere"));
                // An id that cannot be parsed gives a 403 with the error text, and the next GROUP
                // shows that the session carries on.
                File.AppendAllText(Constants.AllNewsgroupsFile, "devforums.en-US.badid,not-a-guid,1,\r\n");
                Assert.StartsWith("403 GROUP EXCEPTION: devforums.en-US.badid - ", nntp.Send("GROUP devforums.en-US.badid"));
                Assert.StartsWith("211 ", nntp.Send("GROUP devforums.en-US.general"));
                // The file is restored so the bad line does not reach later tests.
                File.Copy(Path.Combine(ProgramRun.Data, Constants.AllNewsgroupsFile), Constants.AllNewsgroupsFile, true);
            }
        }

        [Fact]
        public void GroupTheServiceNoLongerKnowsIsDroppedWhenRemovalIsOn()
        {
            // This group is in the cache file but the service no longer knows it, so the answer
            // says "(direct)".
            const string gone = "devforums.en-US.gone";
            File.Copy(Path.Combine(ProgramRun.Data, Constants.AllNewsgroupsFile), Constants.AllNewsgroupsFile, true);
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("411 no such newsgroup (direct): " + gone, nntp.Send("GROUP " + gone));
                Assert.Equal("411 no such newsgroup (direct): " + gone, nntp.Send("GROUP " + gone));
                // With removal off, the group stays in the file however often it fails.
                Assert.Contains(File.ReadAllLines(Constants.AllNewsgroupsFile), l => l.StartsWith(gone + ","));

                fx.Form.mySettings.EnableNewsgroupRemoval = true;
                Assert.Equal("411 no such newsgroup (direct): " + gone, nntp.Send("GROUP " + gone));
                Assert.Contains("! newsgroup removed via GROUP command: " + gone, fx.Status);
                // With removal on, the group is dropped from the cache, so the next GROUP fails at
                // the cache.
                Assert.Equal("411 no such newsgroup (cache): " + gone, nntp.Send("GROUP " + gone));
                string[] file = File.ReadAllLines(Constants.AllNewsgroupsFile);
                // Four of the data file's groups remain.
                Assert.Equal(4, file.Length);
                Assert.DoesNotContain(file, l => l.StartsWith(gone + ","));
            }
        }
    }

    [Collection("program")]
    public class ArticleTests : ProgramTest
    {
        const string G = "devforums.en-US.general";
        public ArticleTests(ProgramFixture fixture) : base(fixture)
        {
        }

        static string Mid(int n)
        {
            // The message id is group!guid@domain. The single digit n picks one of the articles in
            // the data file, so n must be between 0 and 9.
            return "<" + G + "!22222222-0000-0000-0000-00000000000" + n + "@" + Constants.MessageIdDomain + ">";
        }

        Nntp InGroup()
        {
            Nntp nntp = new Nntp(fx.Port);
            Assert.StartsWith("211 ", nntp.Send("GROUP " + G));
            return nntp;
        }

        [Fact]
        public void XoverByRangeAndMessageId()
        {
            using (Nntp nntp = InGroup())
            {
                // "2-" is an open range, so it gives articles 2 and 3.
                Assert.Equal("224 Overview information follows", nntp.Send("XOVER 2-"));
                List<string> lines = nntp.Lines();
                Assert.Equal(2, lines.Count);
                // Fields are number, subject, From with status tag, date, message id, references,
                // bytes, lines and Xref. With the settings from the file, "Re: " is added to the
                // stored subject of a reply, as XHDR below shows.
                Assert.Equal("2\tRe: First question\t\"anna [MVP]\" <>\tSun, 2 Nov 2025 11:00:00\t" + Mid(2) + "\t" + Mid(1) + "\t\t\t" + G + ":2", lines[0]);
                Assert.StartsWith("3\tRe: First question\t\"ben [MSFT]\" <>\t", lines[1]);
                Assert.Equal("224 Overview information follows", nntp.Send("XOVER " + Mid(1)));
                Assert.Equal(new[] { "1\tFirst question\t\"carl\" <>\tSun, 2 Nov 2025 10:15:00\t" + Mid(1) + "\t\t11\t1\t" + G + ":1" }, nntp.Lines());
            }
        }

        [Fact]
        public void XhdrByRangeAndMessageId()
        {
            using (Nntp nntp = InGroup())
            {
                Assert.Equal("221 Header follows", nntp.Send("XHDR Subject 1-3"));
                // XHDR gives each stored subject, without the reply prefix.
                Assert.Equal(new[] { "1 First question", "2 First question", "3 First question" }, nntp.Lines());
                nntp.Send("XHDR Reference 1-2");
                Assert.Equal(new[] { "1 ", "2 " + Mid(1) }, nntp.Lines());
                nntp.Send("XHDR from " + Mid(2));
                // Header names ignore case. By message id, the line starts with that id, and From
                // gives the bare name without tag or address.
                Assert.Equal(new[] { Mid(2) + " anna" }, nntp.Lines());
                nntp.Send("XHDR X-Unknown 3");
                // An unknown header gives "(none)" for each article.
                Assert.Equal(new[] { "3 (none)" }, nntp.Lines());
            }
        }

        [Fact]
        public void HeadByNumberNextAndMessageId()
        {
            using (Nntp nntp = InGroup())
            {
                Assert.Equal("221 2 " + Mid(2) + " Header Follows", nntp.Send("HEAD 2"));
                Assert.Equal(new[] {
                    "Newsgroups: " + G, "From: \"anna [MVP]\" <>", "Date: Sun, 2 Nov 2025 11:00:00", "Subject: Re: First question",
                    "Message-ID: " + Mid(2), "References: " + Mid(1), "XRef: " + G + ":2", "Path: " + Constants.MessageIdDomain,
                    "Content-Type: text/html; charset=\"UTF-8\";  format=flowed", "Content-Transfer-Encoding: 8bit",
                    "X-Mailer: " + Form1.PRODUCT_TITLE_LONG, "X-ForumInfo: Answer; MVP; Stars=3; Post=1;", "X-Content-Type: text/sourcefragment" }, nntp.Lines());
                // HEAD without an argument answers for the article after the current one, 3 after
                // 2.
                Assert.Equal("221 3 " + Mid(3) + " Header Follows", nntp.Send("HEAD"));
                Assert.Contains("X-ForumInfo: ProposedAnswer; MSFT; Post=1;", nntp.Lines());
                Assert.Equal("221 1 " + Mid(1) + " Header Follows", nntp.Send("HEAD " + Mid(1)));
                List<string> head = nntp.Lines();
                Assert.Contains("Message-ID: " + Mid(1), head);
                Assert.Contains("Lines: 1", head);
            }
        }

        [Fact]
        public void ArticleByNumberAndMessageId()
        {
            using (Nntp nntp = InGroup())
            {
                Assert.Equal("220 1 " + Mid(1), nntp.Send("ARTICLE 1"));
                List<string> article = nntp.Lines();
                int blank = article.IndexOf("");
                Assert.Contains("Subject: First question", article.Take(blank));
                // Replies=2 counts articles 2 and 3, both of which answer article 1.
                Assert.Contains("X-ForumInfo: Replies=2; Post=2;", article.Take(blank));
                // After the blank line comes only the stored body.
                Assert.Equal(new[] { "<p>How?</p>" }, article.Skip(blank + 1));
                Assert.Equal("220 3 " + Mid(3), nntp.Send("ARTICLE " + Mid(3)));
                Assert.Equal("<p>Also this.</p>", nntp.Lines().Last());
            }
        }

        [Fact]
        public void SettingsShapeTheArticle()
        {
            // These changes go to the live settings object, and the next test's ResetSettings
            // undoes them.
            MySettings s = fx.Form.mySettings;
            s.EnableReplyPrefix = false;
            s.EnableUserStatus = false;
            s.RFCFromTemplate = "{from} <nobody@invalid>";
            s.EnableReplyID = true;
            s.LoginID = "me@example.com";
            s.EnableForumInfo = true;
            s.ForumInfoTemplate = "[{info}]";
            s.CSSSourceFragment = "<style>pre{color:red}</style>";
            // The mail view CSS is named by the settings and read from a file in the working
            // folder.
            File.WriteAllText("mail.css", "p{margin:0}");
            s.CSSMailView = "mail.css";
            using (Nntp nntp = InGroup())
            {
                Assert.StartsWith("220 2 ", nntp.Send("ARTICLE 2"));
                List<string> article = nntp.Lines();
                // The From template gets the bare name, because user status is off.
                Assert.Contains("From: anna <nobody@invalid>", article);
                Assert.Contains("Subject: First question", article);
                Assert.Contains("Reply-id: me@example.com", article);
                // The body begins with the mail view CSS and the source-fragment style, then the
                // forum info filled into its template.
                Assert.Equal(new[] { "<style>p{margin:0}</style>", "<style>pre{color:red}</style>", "[Answer; MVP; Stars: 3; Post: 1;]<pre>code</pre>" }, article.Skip(article.IndexOf("") + 1));
                // The alternate id, once set, is used instead of LoginID.
                s.AlternateReplyID = "alt@example.com";
                nntp.Send("HEAD 1");
                Assert.Contains("Reply-id: alt@example.com", nntp.Lines());
            }
        }

        [Fact]
        public void ArticleCommandsCheckTheirArguments()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                // Every article command needs a group selected first.
                Assert.Equal("412 No newsgroup selected", nntp.Send("XOVER 1-3"));
                Assert.Equal("412 No newsgroup selected", nntp.Send("XHDR Subject 1-3"));
                Assert.Equal("412 No newsgroup selected", nntp.Send("HEAD 1"));
                Assert.Equal("412 No newsgroup selected", nntp.Send("ARTICLE 1"));
                Assert.StartsWith("211 ", nntp.Send("GROUP " + G));
                Assert.Equal("420 article number range is invalid", nntp.Send("XOVER 3-1"));
                Assert.Equal("420 article number(s) is invalid", nntp.Send("XOVER x"));
                Assert.Equal("420 article number range is invalid", nntp.Send("XHDR Subject 3-1"));
                Assert.Equal("501 invalid syntax", nntp.Send("XHDR"));
                Assert.Equal("420 article number is invalid", nntp.Send("HEAD 0"));
                Assert.Equal("423 No article with that number", nntp.Send("HEAD 99"));
                Assert.Equal("423 article number range is invalid", nntp.Send("ARTICLE 0"));
                Assert.Equal("430 article number(s) is invalid", nntp.Send("ARTICLE x"));
                Assert.Equal("423 article number or message-id not found", nntp.Send("ARTICLE 99"));
                Assert.Equal("430 Illegal message id", nntp.Send("XOVER <nonsense>"));
                Assert.Equal("430 Illegal message id", nntp.Send("HEAD <nonsense>"));
                Assert.Equal("430 No article with that message-id", nntp.Send("HEAD <" + G + "!22222222-0000-0000-0000-000000000009@x>"));
                // A message id whose group is not in the cache gives 412 rather than 430.
                Assert.Equal("412 ForumID not found", nntp.Send("XOVER <devforums.en-US.nothere!22222222-0000-0000-0000-000000000001@x>"));
            }
        }
    }

    [Collection("program")]
    public class PostTests : ProgramTest
    {
        const string G = "devforums.de-DE.posts";
        public PostTests(ProgramFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The newest article of the group, read as a newsreader would.
        /// </summary>
        static List<string> Newest(Nntp nntp)
        {
            // In "211 count low high name", the fourth field is the high number, which is the
            // newest article.
            string high = nntp.Send("GROUP " + G).Split(' ')[3];
            Assert.StartsWith("220 " + high + " ", nntp.Send("ARTICLE " + high));
            return nntp.Lines();
        }

        [Fact]
        public void PostedThreadAndReplyCanBeRead()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                // The From line is ignored, and the article shows the signed-in user.
                Assert.Equal("240 article posted ok", nntp.Post("Newsgroups: " + G + "\r\nSubject: New thread\r\nFrom: me\r\n\r\nline one\r\nsee http://example.com/a?b=1&c=2"));
                List<string> article = Newest(nntp);
                Assert.Contains("Subject: New thread", article);
                Assert.Contains("From: \"" + Environment.UserName + "\" <>", article);
                // Lines are joined with <br/>, a URL becomes a link with its & escaped, and
                // "</br></br>" closes the body.
                Assert.Equal("line one<br/>see <a href=\"http://example.com/a?b=1&amp;c=2\" target=_blank>http://example.com/a?b=1&amp;c=2</a></br></br>", article.Last());
                // 12 is the length of "Message-ID: ".
                string thread = article.First(l => l.StartsWith("Message-ID: ")).Substring(12);

                // The last id in References is taken as the parent, and the new article's
                // References names only that one.
                Assert.Equal("240 article posted ok", nntp.Post("References: <x@y> " + thread + "\r\nSubject: Re: New thread\r\n\r\nan answer"));
                article = Newest(nntp);
                Assert.Contains("Subject: Re: New thread", article);
                Assert.Contains("References: " + thread, article);
                Assert.Equal("an answer</br></br>", article.Last());
            }
        }

        [Fact]
        public void HtmlMultipartAndBase64BodiesArePosted()
        {
            string seed = "<" + G + "!22222222-0000-0000-0000-000000000004@" + Constants.MessageIdDomain + ">";
            using (Nntp nntp = new Nntp(fx.Port))
            {
                // In-Reply-To can name the parent. Only the HTML body's content is kept, and
                // [code] becomes <code>.
                Assert.Equal("240 article posted ok", nntp.Post("In-Reply-To: " + seed + "\r\nSubject: Re: Reply to me\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<!DOCTYPE html>\r\n<html><body><p>[code]x[/code]</p></body></html>"));
                List<string> article = Newest(nntp);
                Assert.Contains("Subject: Re: Reply to me", article);
                Assert.Contains("References: " + seed, article);
                Assert.Equal("<p><code>x</code></p></br></br>", article.Last());

                // The preamble before the first boundary is dropped. The base64 text part is
                // decoded and wrapped in <pre>.
                Assert.Equal("240 article posted ok", nntp.Post("Newsgroups: " + G + "\r\nSubject: Parts\r\nContent-Type: multipart/mixed; boundary=\"=_b\"\r\n\r\nThis is a multi-part message in MIME format.\r\n--=_b\r\n"
                    + "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("int x = 1;")) + "\r\n--=_b--"));
                Assert.Equal("<pre>int x = 1;</pre></br></br>", Newest(nntp).Last());

                // Of the alternative parts, the HTML one is posted.
                Assert.Equal("240 article posted ok", nntp.Post("Newsgroups: " + G + "\r\nSubject: Alternative\r\nContent-Type: multipart/alternative; boundary=b2\r\n\r\n--b2\r\n"
                    + "Content-Type: text/plain\r\n\r\nplain\r\n--b2\r\nContent-Type: text/html\r\n\r\n<b>rich</b>\r\n--b2--"));
                Assert.Equal("<b>rich</b></br></br>", Newest(nntp).Last());
            }
        }

        [Fact]
        public void PostsThatCannotBePostedAreRefused()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                string before = nntp.Send("GROUP " + G);
                // An article with a header and no body is refused.
                Assert.Equal("440 posting not allowed. Empty Message.", nntp.Post("Newsgroups: " + G + "\r\nSubject: Empty\r\n"));
                Assert.Equal("440 posting not allowed. Newsgroup not found: nobrand.en-US.x", nntp.Post("Newsgroups: nobrand.en-US.x\r\nSubject: x\r\n\r\nx"));
                // A parent id that the service does not know is refused by the provider.
                Assert.Equal("440 posting not allowed. Reply not accepted by provider.", nntp.Post("References: <" + G + "!22222222-0000-0000-0000-000000000009@x>\r\nSubject: x\r\n\r\nx"));
                using (Nntp cut = new Nntp(fx.Port))
                {
                    Assert.StartsWith("340", cut.Send("POST"));
                    cut.Write("Newsgroups: " + G + "\r\nSubject: Cut off\r\n\r\nhalf");
                }
                // Dropping the connection in the middle of an article must end that session, which
                // leaves only the outer session counted.
                Assert.True(ProgramRun.WaitFor(() => fx.OnForm(() => fx.Form.txtConnectsCurrent.Text) == "1"), "a session cut off in an article did not end");
                // The unchanged GROUP answer shows that none of the refused posts was stored.
                Assert.Equal(before, nntp.Send("GROUP " + G));
            }
        }
    }

    [Collection("program")]
    public class NewGroupsAndShowTests : ProgramTest
    {
        public NewGroupsAndShowTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void NewGroupsListsGroupsCreatedSince()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                // The reply repeats the date it understood, in UTC.
                Assert.Equal("231 new newgroups since 20250101 00:00:00 UTC", nntp.Send("NEWGROUPS 20250101 000000 GMT"));
                List<string> groups = nntp.Lines();
                Assert.Contains("devforums.de-DE.posts 1 1 y", groups);
                // An empty group is listed with high 0 and low 1.
                Assert.Contains("itpro.en-US.network 0 1 y", groups);
                Assert.DoesNotContain(groups, l => l.StartsWith("devforums.en-US.general ") || l.StartsWith("answers."));
                // "240101" is read as 2024, which also lets in the general group, created in 2024.
                Assert.Equal("231 new newgroups since 20240101 00:00:00 UTC", nntp.Send("NEWGROUPS 240101 000000 GMT"));
                Assert.Contains("devforums.en-US.general 3 1 y", nntp.Lines());
            }
        }

        [Fact]
        public void NewGroupsChecksItsDateAndSetting()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("501 Insufficient parameters provided", nntp.Send("NEWGROUPS 20250101"));
                Assert.Equal("501 Illegal Date - [YY]YYMMDD required", nntp.Send("NEWGROUPS 2025011 000000"));
                fx.Form.mySettings.EnableNewGroups = false;
                // With NEWGROUPS turned off, the reply is an empty list and not an error.
                Assert.Equal("211 new newgroups follows - DISABLED", nntp.Send("NEWGROUPS 20250101 000000"));
                Assert.Empty(nntp.Lines());
            }
        }

        [Fact]
        public void ShowListsOptionsBrandsAndLocales()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("250 Available SHOW options", nntp.Send("SHOW"));
                Assert.Equal(new[] { "brands", "locales", "cache", "newgroups" }, nntp.Lines());
                Assert.Equal("250 Showing BRANDS", nntp.Send("SHOW BRANDS"));
                // Brands and locales are listed per service, each under a line naming the service.
                Assert.Equal(new[] { "------- Service: wshttp", "devforums", "itpro", "------- Service: wshttp_answers", "answers" }, nntp.Lines());
                Assert.Equal("250 Showing locales", nntp.Send("SHOW locales"));
                Assert.Equal(new[] { "------- Service: wshttp", "en-US", "de-DE", "------- Service: wshttp_answers", "en-US" }, nntp.Lines());
                Assert.Equal("400 Invalid option", nntp.Send("SHOW colours"));
            }
        }

        [Fact]
        public void ShowCacheAndNewGroups()
        {
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal("250 Showing cache", nntp.Send("SHOW cache"));
                List<string> cache = nntp.Lines();
                Assert.Contains("0, 20240101 00:00:00.000, 00010101 00:00:00.000, devforums.en-US.general", cache);
                // SHOW cache also writes its lines to a file named after the cache file with
                // ".DumpCache" added.
                Assert.Equal(string.Join("\r\n", cache) + "\r\n", File.ReadAllText(Constants.AllNewsgroupsFile + ".DumpCache"));
                nntp.Send("SHOW cache new");
                // No group is marked new at this point, so the list is empty.
                Assert.Empty(nntp.Lines());

                Assert.Equal("250 Showing newgroups", nntp.Send("SHOW newgroups 20250101 000000 GMT"));
                List<string> newer = nntp.Lines();
                Assert.Contains("0, 20250601 00:00:00.000, 00010101 00:00:00.000, devforums.de-DE.posts", newer);
                Assert.DoesNotContain(newer, l => l.EndsWith(", devforums.en-US.general"));
                // Each line of SHOW newgroups is also added to the window's status list.
                Assert.True(newer.All(fx.Status.Contains), "SHOW newgroups lists into the window");
                nntp.Send("SHOW newgroups 2025");
                Assert.Equal("501 Insufficient parameters provided", nntp.ReadLine());
            }
        }
    }
}
