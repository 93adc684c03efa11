using System;
using System.IO;
using System.Linq;
using System.Threading;


namespace zalnoRa
{
    class wcHelperLib
    {
        /// <summary>
        /// Deletes a file and swallows every error, so a missing or locked file is silently left as
        /// it is.
        /// </summary>
        public static void DeleteFile(string s)
        {
            try
            {
                System.IO.File.Delete(s);
            }
            catch
            {
            }
        }
        public static int GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Case-insensitive ordinal lookup; returns -1 when the list is null or has no match.
        /// </summary>
        public static int indexOf(string w, string[] sList)
        {
            if (sList == null)
            {
                return -1;
            }

            for (int i = 0; i < sList.Length; i++)
            {
                if (w.Equals(sList[i], StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Case-insensitive wildcard match where * matches any run, including empty, and ? matches
        /// one char. An empty mask matches anything; an empty source matches only an empty mask.
        /// </summary>
        public static bool FileMaskMatch(string src, string wild)
        {
            // Walks both the source and the wildcard mask, handling * and ? mask characters.
            int iSrc = 0;         //the index of the current source char
            int iMask = 0;           // the index of the current test pattern/mask/wildcard
            string sMsrc = "";        // the source position to retry from when the pattern after a * fails

            if (wild.Length == 0)
            {
                return true;
            }

            if (src.Length == 0)
            {
                return false;
            }

            // Appending a NUL sentinel lets the loops test for the end without bounds checks, so
            // the inputs must not themselves contain NUL.
            src = src.ToLower() + "\0";
            wild = wild.ToLower() + "\0";
            iMask = 0;
            iSrc = 0;

            // Matches the literal prefix up to the first *; any mismatch there is final, because
            // there is no earlier * to retry from.
            while (src[iSrc] != '\0' && wild[iMask] != '*')
            {

                if (((wild[iMask] != src[iSrc]) && (wild[iMask] != '?')))
                {
                    return false;
                }
                iMask++;
                iSrc++;
            }
            string sMask = "";
            while ((src[iSrc] != '\0'))
            {
                if (wild[iMask] == '*')
                {
                    iMask++;
                    if (wild[iMask] == '\0')
                    {
                        return true;
                    }
                    sMask = wild.Substring(iMask);      //record the pattern after the * for a later retry
                    sMsrc = src.Substring(iSrc + 1);    //record the next char after the current one
                    continue;
                }
                if ((wild[iMask] == src[iSrc]) || (wild[iMask] == '?'))
                {
                    iMask++;
                    iSrc++;
                    if (iMask >= wild.Length)           //the pattern is used up
                    {
                        break;
                    }
                    else if (iSrc >= src.Length)         //the source is used up
                    {
                        break;
                    }
                    continue;
                }
                else //this pattern does not match the src, retry the pattern from the next candidate char
                {
                    // Backtracks by restarting the saved tail pattern one source char further on.
                    // Example: "abcbd" against "*bd" first tries "bcbd", then "cbd", then "bd".
                    wild = sMask;
                    src = sMsrc;
                    iMask = 0;
                    sMsrc = sMsrc.Substring(1);
                    iSrc = 0;
                }
            }

            // Trailing stars can match an empty remainder, so they are skipped before checking
            // that the mask is fully used.
            while ((wild[iMask] == '*'))
            {
                iMask++;
            }

            return (wild[iMask] == '\0');
        }
    }
}
