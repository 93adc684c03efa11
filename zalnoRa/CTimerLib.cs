/*
 * Measures wall-clock milliseconds since construction or the last Start call, rounded to an int.
 */
using System;

namespace zalnoRa
{
    class CTimerLib
    {
        public DateTime dtStart = DateTime.Now;
        public void Start()
        {
            dtStart = DateTime.Now;
        }

        public int Elapsed()
        {
            return Convert.ToInt32(DateTime.Now.Subtract(dtStart).TotalMilliseconds);
        }
    }
}
