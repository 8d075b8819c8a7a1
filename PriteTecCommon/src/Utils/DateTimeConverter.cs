using System;
using System.Management;

namespace PriteTec.Common.Utils
{

    public class DateTimeConverter
    {
        /// <summary>
        /// Return the up time
        /// </summary>
        /// <returns></returns>
        public static TimeSpan GetUptime()
        {
            // Reads the operating system's WMI singleton, which needs Windows and
            // System.Management.
            var lastBootUp = new ManagementObject(@"\\.\root\cimv2:Win32_OperatingSystem=@");
            var uptime = ManagementDateTimeConverter.ToDateTime(lastBootUp["LastBootUpTime"].ToString());
            // Both sides are converted to UTC so that local offsets cancel out.
            return DateTime.Now.ToUniversalTime() - uptime.ToUniversalTime();
        }

        /// <summary>
        /// get current time as unix time by local timestamp
        /// </summary>
        /// <returns>unix time</returns>
        public static long GetCurrentUnixTime()
        {
            DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            // Gives milliseconds, not seconds, counted from the epoch in local time. It therefore
            // differs from UTC-based time by the local offset.
            return (long)((DateTime.Now - Jan1st1970).TotalMilliseconds);
        }

        /// <summary>
        /// get current time as unix time by UTC timestamp
        /// </summary>
        /// <returns></returns>
        public static long GetCurrentUTCTime()
        {
            DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Milliseconds since the Unix epoch in UTC.
            return (long)((DateTime.Now.ToUniversalTime() - Jan1st1970).TotalMilliseconds);
        }

        /// <summary>
        /// unix time to  DateTime (local kind)
        /// 
        /// </summary>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            long time = unixTime;
            // A 10-digit value is taken as seconds and scaled: 1700000000 becomes 1700000000000
            // ms. Any other length is used as milliseconds.
            if (unixTime.ToString().Length == 10)
            {
                time = unixTime * 1000;
            }
            DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            return Jan1st1970.AddMilliseconds(time);
        }

        /// <summary>
        ///  local DateTime to unix time  (local kind)
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long DateTimeToUnixTime(DateTime dateTime)
        {
            DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            // Matches UnixTimeToDateTime for millisecond input. Fractions of a millisecond are
            // truncated.
            return (long) (dateTime - Jan1st1970).TotalMilliseconds;
            
        }
    }
}
