/*
 * Parses a raw MIME message string into a header dictionary and a body, and for multipart content
 * cuts the body at the declared boundary and parses each piece recursively into child MimeMessage
 * objects held in Parts. Parse is the entry point: it resets Header and Parts, falls back to the
 * Text property when given no input, and then builds a MimeContentHeader from the Content-Type,
 * Content-Transfer-Encoding and Content-Disposition headers. Header names are stored lowercased,
 * so GetHeader lowercases its key before lookup. An exception during parsing makes Parse return
 * false instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace wcMimeLib
{
    public class MimeMessage
    {
        private enum eContentTypes
        {
            Unknown = 0,
            Application = 1,
            Audio = 2,
            Image = 3,
            Message = 4,
            Multipart = 5,
            Text = 6,
            Video = 7
        };

        private enum eEncodingMethod
        {
            emUnknown = 0,
            em7bit = 1,
            emQuotedPrintable = 2,
            emBase64 = 3,
            em8bit = 4,
            emBinary = 5
        };

        /// <summary>
        /// Keys are lowercased header names; a repeated header replaces the earlier value, because
        /// Parse resets the entry to an empty string before storing.
        /// </summary>
        public Dictionary<String, String> Header = new Dictionary<string, string>();
        public LinkedList<MimeMessage> Parts = new LinkedList<MimeMessage>();

        /// <summary>
        /// Holds at most two elements: the header block and everything after the first blank line.
        /// </summary>
        public string[] HeaderBody;
        public MimeContentHeader ContentHeader;
        string[] sHeaders;

        private string m_text = String.Empty;
        private string m_body = String.Empty;

        public MimeMessage()
        {
        }
        public MimeMessage(string msg)
        {
            Parse(msg);
        }
        ~MimeMessage()
        {
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public string Body { get { return m_body; } set { m_body = value; } }

        /// <summary>
        /// Lowercasing v matches the keys Parse stores, so GetHeader("Subject") reads the key
        /// "subject"; def is returned when the header is absent.
        /// </summary>
        public string GetHeader(string v, string def = "")
        {
            v = v.ToLower();
            if (Header.ContainsKey(v))
                return Header[v];
            return def;
        }

        /// <summary>
        /// With NoMime false, the body is returned exactly as Parse stored it.
        /// </summary>
        public string GetText(bool NoMime = true)
        {
            if (!NoMime)
                return m_body;

            string[] aSplit = m_body.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            return "";
        }

        public Boolean Parse(String useThis = null)
        {
            try
            {
                Header.Clear();
                Parts.Clear();
                // Calling Parse with no argument therefore needs Text to be set first.
                if (string.IsNullOrEmpty(useThis))
                    useThis = m_text;
                // The limit of 2 keeps any later blank lines inside the body.
                HeaderBody = useThis.Split(new string[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
                //split headers
                sHeaders = HeaderBody[0].Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // Without a blank-line separator, or when the first line is empty, the whole input
                // becomes the body and Header stays empty.
                if ((HeaderBody.Length > 1) && (sHeaders[0] != ""))
                {
                    m_body = HeaderBody[1];
                    char[] cSplit = ":".ToCharArray();
                    String sHeaderName = "";
                    foreach (String s in sHeaders)
                    {
                        // A line starting with a space or tab folds onto the previous header with
                        // one space, so "Subject: a" then " b" gives "a b".
                        if ((s[0] == ' ') || (s[0] == '\t'))
                        {
                            if (!Header.ContainsKey(sHeaderName))
                                Header[sHeaderName] = "";
                            Header[sHeaderName] = Header[sHeaderName] + " " + s.Trim();
                        }
                        else
                        {
                            // Only the first colon splits, so "Date: 12:30" keeps "12:30"; a line
                            // with no colon becomes a header with an empty value.
                            string[] aSplit = s.Split(cSplit, 2);
                            sHeaderName = aSplit[0].ToLower();
                            Header[sHeaderName] = "";
                            if (aSplit.Length > 1)
                                Header[sHeaderName] = aSplit[1].Trim();
                        }
                    }
                }
                else
                    m_body = useThis;

                ContentHeader = new MimeContentHeader(GetHeader("Content-Type", ""));
                ContentHeader.cEncoding = GetHeader("Content-Transfer-Encoding", "");
                ContentHeader.cDisposition = GetHeader("Content-Disposition", "");

                // The transfer encoding and disposition are kept both as raw strings above and as
                // MimeHeader objects here.
                ContentHeader.EncodingHeader = new MimeHeader(GetHeader("Content-Transfer-Encoding", ""));
                ContentHeader.DispositionHeader = new MimeHeader(GetHeader("Content-Disposition", ""));

                if (ContentHeader.cType.ToLower() == "text")
                {
                    if (ContentHeader.cTypeKind.ToLower() == "plain")
                    {
                    }
                    if (ContentHeader.cTypeKind.ToLower() == "html")
                    {
                    }
                }
                if (ContentHeader.cType.ToLower() == "multipart")
                {
                    if (ContentHeader.Attributes.ContainsKey("boundary"))
                    {
                        // Quotes are stripped, so boundary="abc" yields abc.
                        ContentHeader.cBoundary = ContentHeader.Attributes["boundary"].Replace("\"", "");
                        string sEndBoundary = "\r\n--" + ContentHeader.cBoundary + "--";
                        // With boundary "b", the body ends at "\r\n--b--" and is cut at each
                        // "\r\n--b\r\n"; a CRLF put in front lets a first boundary at the very
                        // start match too. The first piece is the preamble; each later non-empty
                        // piece is then parsed recursively as its own message.
                        string[] splitMessage = ("\r\n" + m_body).Split(new string[] { sEndBoundary }, 2, StringSplitOptions.None)[0].Split(new string[] { "\r\n--" + ContentHeader.cBoundary + "\r\n" }, StringSplitOptions.None);
                        // Index 0 is the preamble and is skipped; empty pieces, such as from two
                        // adjacent boundaries, are dropped.
                        for (int i = 1; i < splitMessage.Length; i++)
                        {
                            string s = splitMessage[i];
                            if (s.Length > 0)
                            {
                                // The constructor calls Parse, so nested multiparts are parsed to
                                // any depth.
                                MimeMessage mimesub = new MimeMessage(s);
                                Parts.AddLast(mimesub);
                            }

                        }
                    }
                    if (ContentHeader.cTypeKind.ToLower() == "mixed")
                    {
                    }
                    if (ContentHeader.cTypeKind.ToLower() == "alternative")
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Whatever Header, Parts and ContentHeader held before the failure is left in
                // place.
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is the same list instance as the public Parts field, so changes through either are
        /// seen by both.
        /// </summary>
        public LinkedList<MimeMessage> GetParts()
        {
            return this.Parts;
        }

    }
}
