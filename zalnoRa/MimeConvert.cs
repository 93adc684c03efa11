/*
 * Keeps a process-wide cache of newsgroup entries read from a comma-separated listing file, with
 * lookups on it, plus helpers that build and split message IDs and turn text into HTML. The
 * constructor and LoadCache share the static file name and dictionary, so any new instance
 * repoints and reloads the cache for every caller. Only GetForumIDByName falls back to rescanning
 * the file on a miss. Of the text converters, only ToHtml HTML-encodes its input.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace zalnoRa
{
    public class MimeConvert
    {

        /// <summary>
        /// Shared by all callers; keys are the full dotted names, compared case-sensitively by the
        /// default comparer.
        /// </summary>
        internal static Dictionary<string, TConfDesc> ForumCache = new Dictionary<string, TConfDesc>();
        internal static string CacheFileName = "All.newsgroups";
        /// <summary>
        /// One listing line: Number is its 1-based line in the file, LowNumber is set to 1 and
        /// HighNumber comes from the third field.
        /// </summary>
        public class TConfDesc
        {
            public uint Number = 0;
            public string Name = "";
            public string Description = "";
            public string ForumID = "";
            public string Language = "";
            public string UniqueName = "";
            public uint LowNumber = 0;
            public uint HighNumber = 0;
        } //end TConfDesc

        
        /// <summary>
        /// LoadCache's result is dropped, so a failed load still gives an instance, with an empty
        /// or partial cache.
        /// </summary>
        public MimeConvert(string _cacheFile)
        {
            CacheFileName = _cacheFile;
            LoadCache();
        }


        /// <summary>
        /// Clears the cache, then adds each line with at least three fields. Any exception, such as
        /// a missing file, a name under three dot parts or a non-numeric count, returns false and
        /// keeps the entries from earlier lines.
        /// </summary>
        public static bool LoadCache()
        {
            
            try
            {
                ForumCache.Clear();
                using (var stream = new StreamReader(CacheFileName, Encoding.UTF8))
                {

                    char[] DELIMITERS = new char[] { ',' };
                    string s;
                    uint nLine = 0;
                    while ((s = stream.ReadLine()) != null)
                    // each line: brand.language.group,forumid,maxindex,description
                    {
                        // Counted before the field check, so a blank first line makes the next
                        // entry's Number 2.
                        nLine++;
                        {
                            // A line with exactly three fields has no description.
                            string[] sL = s.Split(DELIMITERS, 4);

                            if (sL.Length > 2)
                            {
                                // Needs three dot parts or ss[2] throws; for "a.b.c.d" Name stays
                                // whole but UniqueName is "c".
                                string[] ss = sL[0].Split(new char[] { '.' });
                                TConfDesc cd = new TConfDesc();
                                string sLang = ss[1];
                                string sName = ss[2];
                                
                                cd.Name = sL[0];
                                cd.Number = nLine; 
                                cd.Description = sL.Length > 3 ? sL[3] : "";
                                cd.ForumID = sL[1]; 
                        
                                cd.Language = sLang;
                                cd.UniqueName = sName;
                                cd.LowNumber = 1;
                                cd.HighNumber = Convert.ToUInt32(sL[2]);
                                // A repeated name replaces the earlier entry rather than throwing
                                // as Add would.
                                ForumCache[cd.Name] = cd;

                            }


                        }

                    }


                }//end stream reader
                return true;

            }
            catch (Exception)
            {
            }
            return false;
        }



        /// <summary>
        /// An exact cache hit wins; otherwise the file is reread and names compared ignoring case,
        /// returning the first match's second field without caching it. A miss or any error gives
        /// the empty string, and a null name throws from ContainsKey outside the try.
        /// </summary>
        public static string GetForumIDByName(string name)
        {
            string result = "";
            if (ForumCache.ContainsKey(name))
                return ForumCache[name].ForumID;
            
            try
            {
                using (var stream = new StreamReader(CacheFileName, Encoding.UTF8))
                {

                    char[] DELIMITERS = new char[] { ',' };
                    string s;
                    while ((s = stream.ReadLine()) != null)
                    // each line: brand.language.group,forumid,maxindex,description
                    {
                        {
                            string[] sL = s.Split(DELIMITERS, 4);

                            if (sL.Length > 2)
                            {
                                string[] ss = sL[0].Split(new char[] { '.' });
                                string sLang = ss[1];
                                string sName0 = ss[2];
                                if (name.Equals(sL[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    return sL[1];
                                }
                            }


                        }

                    }


                }//end stream reader


            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Sets cd and returns its line number on an exact cache hit; a miss returns -1 and leaves
        /// cd as passed. The file is never read.
        /// </summary>
        public static int FindNewsGroup(string name, ref TConfDesc cd)
        {
            if (ForumCache.ContainsKey(name))
            {
                cd = ForumCache[name];
                return (int)cd.Number;
            }

            return -1;
        }


        public static string MakeGroupName(TConfDesc cd)
        {
            return cd.Name;
        }

        /// <summary>
        /// The default "D" format: 32 lowercase hex digits in hyphenated groups.
        /// </summary>
        public static string GuidToID(Guid guid)
        {
            return string.Format("{0}", guid);
        }

        /// <summary>
        /// "brand.en-us.group", 42 and "host" give "&lt;brand.en-us.group!42@host&gt;".
        /// </summary>
        public static string MakeMessageID(string fid, object mid, string dom)
        {
            return string.Format("<{0}!{1}@{2}>", new object[] { fid, mid, dom });
        }

        /// <summary>
        /// Drops empty pieces, so "&lt;g!42@host&gt;" gives "g", "42", "host"; a part containing
        /// one of the delimiters splits further. A null mid returns null through the catch.
        /// </summary>
        public static string[] ParseMessageID(string mid)
        {
            try
            {
                return mid.Split(new string[] { "!", "@", "<", ">" }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Lines split only on CRLF and are not encoded; a trailing CRLF adds an empty paragraph.
        /// </summary>
        public static string ToHtml0(string MsgBody)
        {
            string[] delimiters = new string[] { "\r\n" };
            string[] lines = MsgBody.Split(delimiters, StringSplitOptions.None);
            string html = "";
            foreach (string item in lines)
            {
                html += "<p>";
                html += item;
                html += "</p>";
                html += "\r\n";
            }
            return html;
        }

        public static string ToHtml1(string MsgBody)
        {
            return MsgBody.Replace("\r\n", "</br>\r\n");
        }

        /// <summary>
        /// Empty lines become &amp;nbsp; so their divs still render a blank line.
        /// </summary>
        public static string ToHtml2(string MsgBody)
        {
            string[] delimiters = new string[] { "\r\n" };
            string[] lines = MsgBody.Split(delimiters, StringSplitOptions.None);
            string html = "";
            foreach (string item in lines)
            {
                string editor = item;
                if (editor == "")
                    editor = "&nbsp;";
                html += "<div>";
                html += editor;
                html += "</div>";
                html += "\r\n";
            }
            return html;
        }
        /// <summary>
        /// Every chunk gets a leading space, so "a *b* c" becomes " a
        /// &lt;strong&gt;b&lt;/strong&gt; c"; runs of spaces survive because each empty chunk still
        /// adds one space.
        /// </summary>
        public static string ToHtml3(string MsgBody)
        {
            string[] delimiters = new string[] { "\r\n" };
            string[] lines = MsgBody.Split(delimiters, StringSplitOptions.None);
            string html = "";
            foreach (string item in lines)
            {
                string editor = item;
                if (editor == "")
                    editor = "&nbsp;";
                else
                {
                    //*asdf* and *aaaa* 
                    string[] chunks = item.Split(new char[] { ' ' });
                    editor = "";
                    foreach(string chunk in chunks)
                    {
                        // Without the "*" test a lone asterisk would reach Substring(1, -1) and
                        // throw; "**" gives an empty strong element.
                        if (chunk != "*" && chunk.StartsWith("*") && chunk.EndsWith("*"))
                        {
                            editor += " <strong>";
                            editor += chunk.Substring(1, chunk.Length - 2);
                            editor += "</strong>";
                        }
                        else
                            editor += " " + chunk;
                    }
                  
                }

                html += "<div>";
                html += editor;
                html += "</div>";
                html += "\r\n";
            }
            return html;
        }




        /// <summary>
        /// CRs go first so CRLF and LF both end as one &lt;br/&gt;; encoding precedes linking so
        /// the added anchor markup is not escaped, and trailing whitespace is trimmed so it adds no
        /// final &lt;br/&gt;.
        /// </summary>
        public static string ToHtml(string MsgBody)
        {
            MsgBody = MsgBody.Replace("\r", String.Empty);
            // WebUtility, as HttpUtility does on .NET; Mono's HttpUtility swaps in the web config
            // system, and the forum clients made at the next sign-in then find no endpoints.
            MsgBody = WebUtility.HtmlEncode(MsgBody);

            
                MsgBody = TextHttpToHttpLink(MsgBody);

            MsgBody = TextNewLinesToHtmlBr(MsgBody.TrimEnd());
            
            

            return MsgBody;
        }

        /// <summary>
        /// Matches ftp, http and https URLs. The &amp; and ; in the character class let the match
        /// run through encoded entities such as &amp;amp;.
        /// </summary>
        private static readonly Regex TextHttpToHttpLinkRegex = new Regex(@"(((f|ht){1}tps?://)[-a-zA-Z0-9@:%_\+.~#?&;//=]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Multiline);

        /// <summary>
        /// The matched text serves as both the href and the link text.
        /// </summary>
        private static string TextHttpToHttpLink(string text)
        {
            return TextHttpToHttpLinkRegex.Replace(text,
                m => String.Format("<a href=\"{0}\" target=_blank>{0}</a>", m.Value)
                );
        }

        private static string HtmlLineBreak = "<br/>";
        /// <summary>
        /// A bare LF suffices only because ToHtml removed every CR first.
        /// </summary>
        private static string TextLineBreak = "\n";

        private static string TextNewLinesToHtmlBr(string body)
        {
            return body.Replace(MimeConvert.TextLineBreak, MimeConvert.HtmlLineBreak);
        }


        /// <summary>
        /// Removes &lt;tt&gt; tags, skips CRLF lines starting with &lt;!DOCTYPE or &lt;BODY plus a
        /// space in any letter case, then removes the exact lowercase html, head and body tags;
        /// other spellings, attributed html or head tags, and attributed body tags not at a line
        /// start all stay.
        /// </summary>
        public static string CleanHtml(string MsgBody)
        {
            string[] delimiters = new string[] { "\r\n" };
            MsgBody = MsgBody.Replace("<tt>", String.Empty);
            MsgBody = MsgBody.Replace("</tt>", String.Empty);
            MsgBody = MsgBody.Trim();
            string[] lines = MsgBody.Split(delimiters, StringSplitOptions.None);
            string html = "";
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.ToUpper().StartsWith("<!DOCTYPE "))
                   continue;
                else if (line.ToUpper().StartsWith("<BODY "))
                    continue;
                else
                {
                    html += line + "\r\n";
                }
            }
            html = html.Replace("<html>", string.Empty);
            html = html.Replace("</html>", string.Empty);

            html = html.Replace("<head>", string.Empty);
            html = html.Replace("</head>", string.Empty);

            html = html.Replace("<body>", string.Empty);
            html = html.Replace("</body>", string.Empty);

            return html.Trim();
        }


        /// <summary>
        /// For "&lt;brand.en-us.group!42@host&gt;": GroupName "brand.en-us.group", MessageId "42",
        /// Domain "host", Brand "brand", LangCode "en-us", UniqueName "group".
        /// </summary>
        public class MessageIdent
        {
            public string RfcMid = "";
            public string GroupName = "";
            public string MessageId = "";
            public string Domain = "";
            public string Brand = "";
            public string LangCode = "";
            public string UniqueName = "";

            /// <summary>
            /// Null or empty input leaves every field empty; otherwise fewer than three ID parts or
            /// fewer than three group dot parts make indexing throw from the constructor.
            /// </summary>
            public MessageIdent(string rfc)
            {
                if (string.IsNullOrEmpty(rfc))
                    return;
                string[] ss = MimeConvert.ParseMessageID(rfc);
                RfcMid = rfc;
                GroupName = ss[0];
                MessageId = ss[1];
                Domain = ss[2];
                ss = GroupName.Split(new char[] { '.' });
                Brand = ss[0];
                LangCode = ss[1];
                UniqueName = ss[2];
                
            }
        }

    }
}
