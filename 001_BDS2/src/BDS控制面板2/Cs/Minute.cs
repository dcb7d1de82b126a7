/*
 * Formats a second count as hours, minutes and seconds. Hours are not capped at 24, so 90061 gives
 * "25h 1m 1s".
 */
using System;

namespace BDS控制面板2.Cs
{
    class Minute
    {
        public static string SecondToTime(int second)
        {
            TimeSpan timeSpan = new TimeSpan(0, 0, second);
            return ((int)timeSpan.TotalHours).ToString() + "h " + timeSpan.Minutes.ToString() + "m " + timeSpan.Seconds.ToString() + "s";
        }
    }
}
