using System;
using System.Collections.Generic;

namespace wcMimeLib
{
    /// <summary>
    /// One structured header value such as "text/plain; charset=us-ascii": the part before the
    /// first ';' gives cType and cTypeKind (split at '/'), the rest are name=value attributes.
    /// </summary>
    public class MimeHeader
    {
        public string cType = "";
        public string cTypeKind = "";
        // Names are lowercased; values keep any quotes, callers strip them where needed.
        public Dictionary<String, String> Attributes = new Dictionary<string, string>();

        public MimeHeader(string value)
        {
            string[] items = (value ?? "").Split(';');
            string[] type = items[0].Trim().Split(new char[] { '/' }, 2);
            cType = type[0].Trim();
            if (type.Length > 1)
                cTypeKind = type[1].Trim();
            for (int i = 1; i < items.Length; i++)
            {
                string[] attr = items[i].Split(new char[] { '=' }, 2);
                if (attr[0].Trim().Length > 0)
                    Attributes[attr[0].Trim().ToLower()] = (attr.Length > 1) ? attr[1].Trim() : "";
            }
        }
    }

    /// <summary>
    /// The Content-Type header of a message, with the transfer encoding and disposition that
    /// MimeMessage.Parse adds. A message with no Content-Type is text/plain; charset=us-ascii.
    /// </summary>
    public class MimeContentHeader : MimeHeader
    {
        public string cEncoding = "";
        public string cDisposition = "";
        public string cBoundary = "";
        public MimeHeader EncodingHeader;
        public MimeHeader DispositionHeader;

        public MimeContentHeader(string value)
            : base(String.IsNullOrEmpty(value) ? "text/plain; charset=us-ascii" : value)
        {
        }
    }
}
