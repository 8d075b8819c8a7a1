/*
 * Formats the running OS version from Environment.OSVersion in three ways: the full version
 * string, "Major.Minor", or "Major.Minor (bits) " with a trailing space, such as "10.0 (64) " on a
 * 64-bit system.
 */
using System;

namespace PriteTec.Common.Utils
{
    public class OsInfo
    {
        public static string GetVersionString()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetVersionNumber()
        {
            var os = Environment.OSVersion;
            return os.Version.Major + "." + os.Version.Minor;
        }

        public static string GetVersionNumberWithBit()
        {
            string bit = "32";
            if(Environment.Is64BitOperatingSystem)
            {
                bit = "64";
            }
            return GetVersionNumber()+" (" + bit + ") ";
        }
    }
}
