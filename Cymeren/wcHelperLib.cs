using System;
using System.Threading;
using System.IO;

namespace Cymeren
{
    public class CTimerLib
    {
        public DateTime dtStart = DateTime.Now;

        public void Start()
        {
            dtStart = System.DateTime.Now;
        }
        public int Elapsed()
        {
            // Convert.ToInt32 rounds, and throws OverflowException after about 24.8 days
            // (int.MaxValue ms).
            return Convert.ToInt32(System.DateTime.Now.Subtract(dtStart).TotalMilliseconds);
        }
    }
    public static class wcHelperLib
    {

        public static DateTime FromBinaryToDateTime(this string s)
        {
            // Parse errors and null both return DateTime.MinValue, so callers cannot tell a bad
            // value from a real minimum.
            DateTime dt = DateTime.MinValue;
            try
            {
                 // The string must hold a signed 64-bit value as written by DateTime.ToBinary; the
                 // Kind is restored with it.
                 dt = DateTime.FromBinary(Convert.ToInt64(s));
            }
            catch (Exception)
            {
            }

            return dt;
           
        }
        public static bool DeleteFile(string s)
        {

            try
            {
                
                File.Delete(s);
                return true;
            }
            catch 
            {
            }

            // Any exception, such as access denied or an invalid path, gives false. A missing file
            // does not throw, so it returns true.
            return false;
        }
        public static int GetCurrentThreadId()
        {
            return System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
        public static int indexOf(string w, string[] sList)
        {
            if (sList == null) { return -1; }
            for (int i = 0; i < sList.Length; i++)
            {
                // w must not be null, or this throws. A null entry in sList just does not match.
                if (w.Equals(sList[i], StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;

        }


        public static bool FileMaskMatch(string src, string wild)
        {
            // An empty pattern matches everything, even an empty source.
            if (wild.Length == 0)
            {
                return true;
            }
            if (src.Length == 0)
            {
                return false;
            }
            // convert the 'src' and 'wild' to lower cases
            // this function does case insens. comparison
            src = src.ToLower() + '\0';
            // Both strings get a trailing '\0' sentinel, so the loops can stop on it instead of
            // checking the length. This relies on real input never containing '\0'.
            wild = wild.ToLower() + '\0';
            int i = 0,
            j = 0; // indices to map out chars in 'src' and 'wild'
            while (wild[i] != '*' && src[j] != 0)
            {
                // check for pattern to be contained in the 'src'
                if (wild[i] != src[j] && wild[i] != '?')
                {
                    return false;
                }
                ++i;
                ++j;
            }
            string wild_tmp = "";
            string src_tmp = "";
            // loop thru' 'src' & 'wild'
            // to find a match
            while (src[j] != 0)
            {
                if (wild[i] == '*')
                {  // does 'wild' have '*' ?...
                    if (wild[++i] == '\0')
                    {
                        // 'wild' ended with '*', accept all the rest
                        return true;
                    }
                    // Backtrack point: the text after '*' and the source one past the current
                    // char. A later mismatch restarts from here, so '*' absorbs one more char each
                    // retry.
                    wild_tmp = wild.Substring(i);
                    src_tmp = src.Substring(j + 1);
                }
                else
                {
                    if (wild[i] == src[j] || wild[i] == '?')
                    {
                        // check for 'src' & 'wild' case...
                        // OR ..'?'(any 1-char wildcard) case
                        ++i;
                        ++j;
                        // The sentinels make both strings end together on a match, so this break
                        // only fires past the terminators.
                        if ((i >= wild.Length) || (j >= src.Length))
                        {
                            break;
                        }
                    }
                    else
                    {  // try new combination w/
                        // different wild & src
                        wild = wild_tmp;
                        i = 0;
                        src = src_tmp;
                        // Advance the saved source by one for the next retry. Once only '\0' is
                        // left, a further mismatch makes Substring(1) return "", and indexing it
                        // throws.
                        src_tmp = src_tmp.Substring(1);
                        j = 0;
                    }
                }
            }
            // check whether chars in 'wild' are over...
            while (wild[i] == '*')
            {
                // if wild=*g and src="star wars",...
                // chk should pass OK
                ++i;
            }
            return (wild[i] == '\0'); // in case of presence of '*' extra
                                      // to chars in 'wild', 'i' would
                                      // reach EOS
        }
    }

}
