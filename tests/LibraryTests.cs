/*
 * Unit tests of the library code that the NNTP server builds on, run without starting the server:
 * MIME parsing, wildcard group masks, the all-newsgroups cache file and NEWGROUPS date parsing.
 * The cache tests load, merge and save that file, encode its records and build tree views from it.
 * Each cache test moves the process's working folder to a new temporary one in its constructor and
 * restores it in Dispose, so the files it writes meet no other test's. Test parallelization is off
 * for the whole assembly because the working folder and the cache's static state belong to the
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cymeren;
using wcMimeLib;
using zalnoRa.msforums;
using zalnoRa.msforums.ForumCache;
using zalnoRa.msforums.ForumsServiceReference;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zalnoRa.Tests
{
    public class MimeTests
    {
        [Fact]
        public void MultipartMessageSplitsIntoTypedParts()
        {
            // The Subject header is folded onto a second line that starts with a space, and the
            // parser is expected to join the two lines into one value.
            MimeMessage mm = new MimeMessage("Subject: Hi\r\n there\r\nContent-Type: multipart/alternative; boundary=\"b1\"\r\n\r\n"
                + "--b1\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\naGk=\r\n"
                + "--b1\r\nContent-Type: text/html\r\n\r\n<p>hi</p>\r\n\r\n<p>again</p>\r\n--b1--\r\n");

            // Header lookup ignores case: the message says "Subject", yet "SUBJECT" finds the
            // unfolded "Hi there".
            Assert.Equal("Hi there", mm.GetHeader("SUBJECT"));
            // cType keeps only the part before the slash, cTypeKind the part after it, and the
            // boundary loses its quotes.
            Assert.Equal("multipart", mm.ContentHeader.cType);
            Assert.Equal("b1", mm.ContentHeader.cBoundary);
            Assert.Equal(2, mm.Parts.Count);
            MimeMessage plain = mm.Parts.First.Value, html = mm.Parts.Last.Value;
            // A part's header keys come back lower-cased, in the order they appear in the part.
            Assert.Equal(new[] { "content-type", "content-transfer-encoding" }, plain.Header.Keys);
            Assert.Equal("plain", plain.ContentHeader.cTypeKind);
            Assert.Equal("utf-8", plain.ContentHeader.Attributes["charset"]);
            Assert.Equal("base64", plain.ContentHeader.cEncoding);
            // The body of a base64 part is kept as it was sent, still encoded.
            Assert.Equal("aGk=", plain.Body);
            Assert.Equal("html", html.ContentHeader.cTypeKind);
            // The HTML part keeps its inner blank line but loses the line break before the closing
            // boundary.
            Assert.Equal("<p>hi</p>\r\n\r\n<p>again</p>", html.Body);
        }

        [Fact]
        public void MessageWithoutContentTypeIsPlainTextAndBodyOnlyInputHasNoHeaders()
        {
            // No Content-Type is given, so text/plain is expected. Content-Disposition is split
            // like Content-Type, but the filename keeps its quotes, unlike the boundary above.
            MimeMessage mm = new MimeMessage("Newsgroups: a.b.c\r\nContent-Disposition: inline; filename=\"x.txt\"\r\n\r\nline\r\n\r\nmore");
            Assert.Equal("text", mm.ContentHeader.cType);
            Assert.Equal("plain", mm.ContentHeader.cTypeKind);
            Assert.Equal("inline", mm.ContentHeader.DispositionHeader.cType);
            Assert.Equal("\"x.txt\"", mm.ContentHeader.DispositionHeader.Attributes["filename"]);
            // Only the first blank line ends the header, so the body's own blank line stays in it.
            Assert.Equal("line\r\n\r\nmore", mm.Body);

            // Input without any header line becomes all body, and the header map stays empty.
            mm = new MimeMessage("no header here");
            Assert.Empty(mm.Header);
            Assert.Equal("no header here", mm.Body);
        }
    }

    public class WildmatTests
    {
        [Fact]
        public void FileMaskMatchesGroupNames()
        {
            // '*' matches any run of characters, including the dots between name parts.
            Assert.True(wcHelperLib.FileMaskMatch("devforums.en-US.winforms", "devforums.*"));
            // Matching ignores case, so "EN-us" matches "en-US", and "*forms" matches the end of
            // "winforms".
            Assert.True(wcHelperLib.FileMaskMatch("devforums.en-US.winforms", "*.EN-us.*forms"));
            // The '*' has to skip past the first 'b' to find the final "bd", so the match must
            // retry after a failed start.
            Assert.True(wcHelperLib.FileMaskMatch("abcbd", "*bd"));
            // Each '?' matches exactly one character.
            Assert.True(wcHelperLib.FileMaskMatch("itpro.de-DE.x", "itpro.??-??.?"));
            // An empty mask matches any name.
            Assert.True(wcHelperLib.FileMaskMatch("anything", ""));
            Assert.False(wcHelperLib.FileMaskMatch("itpro.en-US.x", "devforums.*"));
            Assert.False(wcHelperLib.FileMaskMatch("devforums.en-US.winforms", "*.de-DE.*"));
            // The whole name must match, so one character too many for the last '?' fails.
            Assert.False(wcHelperLib.FileMaskMatch("itpro.en-US.xy", "itpro.??-??.?"));
            // An empty name fails even against "*".
            Assert.False(wcHelperLib.FileMaskMatch("", "*"));
        }
    }

    /// <summary>
    /// Tests of the group cache files, each in a new working folder.
    /// </summary>
    public class CacheTests : IDisposable
    {
        /// <summary>
        /// The field is set before the constructor runs, so it holds the folder that was current
        /// before the move.
        /// </summary>
        string oldFolder = Environment.CurrentDirectory;
        /// <summary>
        /// A fixed UTC time, stored in the files with ToBinary, so its read-back value can be
        /// compared exactly.
        /// </summary>
        static DateTime created = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        public CacheTests()
        {
            // xUnit makes a new instance of the class for each test, so each test gets its own
            // folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalnoRa.cache." + Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldFolder;
        }

        [Fact]
        public void CacheLoadsMergesAndSaves()
        {
            // Record fields are name, forum id, high number, description and create time. The
            // second line is too short, the third repeats the first name with another id, and the
            // fourth has no create time.
            File.WriteAllLines(Constants.AllNewsgroupsFile, new[] {
                "devforums.en-US.general,11111111-0000-0000-0000-000000000001,12,General, and more," + created.ToBinary(),
                "short,line",
                "devforums.en-US.general,11111111-0000-0000-0000-00000000000f,13,Dupe",
                "itpro.de-DE.netz,11111111-0000-0000-0000-000000000003,4,Netz" });
            // The four lines give two groups: the short line and the repeated name both leave the
            // cache unchanged, yet Skipped counts only one of them.
            Assert.True(MailServerAPI.LoadCache(true));
            Assert.Equal(2, MailServerAPI.TotalCache());
            Assert.Equal(1, MailServerAPI.LoadResults.Skipped);
            MailServerAPI.TConfDesc cd = null;
            // The values returned here, 1 and then 4, match each group's line in the file rather
            // than its high number of 12.
            Assert.Equal(1, MailServerAPI.FindNewsGroup("devforums.en-US.general", ref cd));
            // The first line with a name wins, so the id ending in 1 is kept, not the one ending
            // in f.
            Assert.Equal("11111111-0000-0000-0000-000000000001", cd.ForumID);
            // The description contains a comma and is still read whole, while the last field is
            // taken as the create time.
            Assert.Equal("General, and more", cd.Description);
            Assert.Equal(created, cd.CreateTime);
            Assert.Equal(12u, cd.HighNumber);
            Assert.Equal(4, MailServerAPI.FindNewsGroup("itpro.de-DE.netz", ref cd));
            // The language is the middle part of the dotted group name.
            Assert.Equal("de-DE", cd.Language);

            // Saving drops the duplicate; a merge then adds a group as new and keeps create times.
            Assert.True(MailServerAPI.SaveCache(""));
            // The file is written back with only the two cached groups, without the short or
            // repeated lines.
            Assert.Equal(2, File.ReadAllLines(Constants.AllNewsgroupsFile).Length);
            File.AppendAllText(Constants.AllNewsgroupsFile, "answers.en-US.help,33333333-0000-0000-0000-000000000001,2,Help\r\n");
            // LoadCache(false) merges into the groups already cached: the added line counts as
            // Added, and the two known groups count as Updated.
            Assert.True(MailServerAPI.LoadCache(false));
            Assert.Equal(1, MailServerAPI.LoadResults.Added);
            Assert.Equal(2, MailServerAPI.LoadResults.Updated);
            Assert.True(MailServerAPI.Forums["answers.en-US.help"].IsNew);
            Assert.False(MailServerAPI.Forums["itpro.de-DE.netz"].IsNew);
            // The merge keeps the create time that was read earlier.
            Assert.Equal(created, MailServerAPI.Forums["devforums.en-US.general"].CreateTime);
            Assert.Equal(3, File.ReadAllLines(Constants.AllNewsgroupsFile).Length);
            // DumpCache(true) lists only the new groups, and each line ends with the group name.
            Assert.EndsWith(", answers.en-US.help\r\n", MailServerAPI.DumpCache(true));
            // Without the argument all three groups are dumped, one line each, and each line ends
            // with a line break.
            Assert.Equal(3, MailServerAPI.DumpCache().Split('\n').Length - 1);
            // Lookup by name ignores case.
            Assert.Equal("11111111-0000-0000-0000-000000000003", MailServerAPI.GetForumIDByName("ITPRO.de-de.NETZ"));

            ForumCacheContainer byLanguage = ForumCacheContainer.GetSortedForumMap(ForumSortKind.Language);
            // Language keys come in sorted order, and Total counts every group across them.
            Assert.Equal(new[] { "de-DE", "en-US" }, byLanguage.Items.Keys.ToArray());
            Assert.Equal(3, byLanguage.Total);
            // Within a language the group names are sorted, so "answers..." comes before
            // "devforums...".
            Assert.Equal(new[] { "devforums.en-US.general", "answers.en-US.help" }.OrderBy(s => s), byLanguage.Items["en-US"].Keys);
        }

        [Fact]
        public void GroupLineWithoutDescriptionLoads()
        {
            File.WriteAllLines(Constants.AllNewsgroupsFile, new[] {
                "devforums.en-US.nodesc,11111111-0000-0000-0000-000000000004,2",
                "itpro.de-DE.netz,11111111-0000-0000-0000-000000000003,4,Netz" });
            Assert.True(MailServerAPI.LoadCache(true));
            // A record of only three fields loads with an empty description.
            Assert.Equal("", MailServerAPI.Forums["devforums.en-US.nodesc"].Description);
            Assert.Equal(2, MailServerAPI.TotalCache());

            // MimeConvert is given the file name by its constructor and then reads the same file
            // through its static LoadCache.
            new MimeConvert(Constants.AllNewsgroupsFile);
            Assert.True(MimeConvert.LoadCache());
            MimeConvert.TConfDesc cd = null;
            // The value 2 matches the group's line in this file, not its high number of 4.
            Assert.Equal(2, MimeConvert.FindNewsGroup("itpro.de-DE.netz", ref cd));
        }

        [Fact]
        public void GroupRecordsRoundTripThroughTheGroupFile()
        {
            // The description contains a comma and a non-ASCII letter, and the unique name
            // contains a dot.
            ForumNewsGroup ng = new ForumNewsGroup { ForumId = new Guid("11111111-0000-0000-0000-000000000002"), Language = "de-DE", UniqueName = "c.sharp", Description = "Fragen, Antworten: \u00fc", MaxNNTPMessageIndex = 9 };
            string record = NewsGroupLib.MakeAllNewsGroupsRecord("devforums", ng, created.ToBinary());
            string[] parts = record.Split(',');
            // The description is encoded, so its comma adds no field, and the record still has
            // six.
            Assert.Equal(6, parts.Length);
            // The group name is brand, language and unique name joined by dots, and the dot inside
            // "c.sharp" is dropped.
            Assert.Equal("devforums.de-DE.csharp", parts[0]);
            Assert.Equal(ng.Description, NewsGroupLib.DecodeDescription(parts[3]));
            // The record is read back as it would be from the cache file, including the create
            // time passed in.
            MailServerAPI.TConfDesc cd = MailServerAPI.CreateConfDesc(5, parts);
            Assert.Equal(created, cd.CreateTime);
            Assert.Equal("csharp", cd.UniqueName);
            Assert.Equal(9u, cd.HighNumber);
            Assert.Equal("", NewsGroupLib.EncodeDescription(""));

            // Page 0 starts the file again, later pages append.
            File.WriteAllText(Constants.AllNewsgroupsFile, "old.en-US.line,x,1,x\r\n");
            ForumNewsGroupsContainer page = new ForumNewsGroupsContainer { TotalRecords = 1, Results = new[] { ng } };
            // With one group per page, the calls return 1 and 3, one more than the page index
            // passed.
            Assert.Equal(1, NewsGroupLib.AppendGroups("devforums", page, 0));
            Assert.Equal(3, NewsGroupLib.AppendGroups("itpro", page, 2));
            string[] lines = File.ReadAllLines(Constants.AllNewsgroupsFile);
            // Page 0 replaced the old line and page 2 appended to it, which leaves two lines.
            Assert.Equal(2, lines.Length);
            // The description is written as a MIME encoded word in UTF-8 and Base64.
            Assert.StartsWith("itpro.de-DE.csharp,11111111-0000-0000-0000-000000000002,9,=?utf-8?B?", lines[1]);

            // Controls are made on the shared UI thread that ProgramRun keeps.
            TreeView tv = ProgramRun.OnUi(() => NewsGroupLib.ViewNewsGroupFile(new TreeView()));
            // The tree has brands at the top, then languages, then groups named by their unique
            // name.
            Assert.Equal(new[] { "devforums", "itpro" }, tv.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("de-DE", tv.Nodes[1].Nodes[0].Text);
            TreeNode group = tv.Nodes[1].Nodes[0].Nodes[0];
            Assert.Equal("csharp", group.Text);
            // Each group node's Tag carries the forum id.
            Assert.Equal("11111111-0000-0000-0000-000000000002", ((NewsGroupLib.TreeNodeTagData)group.Tag).ForumId);
            // The view by language turns the tree around, with languages at the top and brands
            // beneath them.
            tv = ProgramRun.OnUi(() => NewsGroupLib.ViewNewsGroupFileByLanguage(new TreeView()));
            Assert.Equal("de-DE", tv.Nodes[0].Text);
            Assert.Equal(new[] { "devforums", "itpro" }, tv.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void NewGroupsDatesParse()
        {
            // A "GMT" suffix gives a UTC time.
            DateTime dt = NewsGroupLib.GetNewGroupsDate("20250301 101500 GMT");
            Assert.Equal(new DateTime(2025, 3, 1, 10, 15, 0), dt);
            Assert.Equal(DateTimeKind.Utc, dt.Kind);
            // A six-digit date reads "25" as 2025 and takes the kind that is passed in.
            dt = NewsGroupLib.GetNewGroupsDate("250301 101500", DateTimeKind.Local);
            Assert.Equal(new DateTime(2025, 3, 1, 10, 15, 0), dt);
            Assert.Equal(DateTimeKind.Local, dt.Kind);
            // Without GMT and without a kind, the time is taken as local and converted to UTC.
            Assert.Equal(new DateTime(2025, 3, 1, 10, 15, 0, DateTimeKind.Local).ToUniversalTime(), NewsGroupLib.GetNewGroupsDate("20250301 101500"));
            // A two-digit "99" gives 1999, so two-digit years do not all fall in the 2000s.
            Assert.Equal(1999, NewsGroupLib.GetNewGroupsDate("991231 000000 GMT").Year);

            // Month 13 fails, and so do a seven-digit date, a four-digit time and a missing time.
            Assert.False(NewsGroupLib.GetNewGroupsDate("20251301 000000", out dt));
            Assert.False(NewsGroupLib.GetNewGroupsDate("2025031 000000", out dt));
            Assert.False(NewsGroupLib.GetNewGroupsDate("20250301 1015", out dt));
            Assert.False(NewsGroupLib.GetNewGroupsDate("20250301", out dt));
            // A failed parse leaves DateTime.MinValue in the out value.
            Assert.Equal(DateTime.MinValue, dt);
        }
    }
}
