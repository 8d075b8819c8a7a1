// Stand-in for the WMI classes of System.Management that PriteTecCommon calls (ProcessManager,
// DateTimeConverter); Mono's own throws NotImplementedException for them. It answers the two
// queries from /proc and /etc/passwd instead of WMI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs "Select * From Win32_Process Where ProcessID = N": one object for a running process.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public List<ManagementObject> Get()
        {
            var result = new List<ManagementObject>();
            Match match = Regex.Match(query, @"Win32_Process\s+Where\s+ProcessID\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            if (match.Success && Directory.Exists("/proc/" + match.Groups[1].Value))
            {
                result.Add(new ManagementObject(@"\\.\root\cimv2:Win32_Process.Handle=""" + match.Groups[1].Value + @""""));
            }
            return result;
        }

        /// <summary>
        /// Holds nothing to release here; WMI's searcher frees its COM objects.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A Win32_Process object (GetOwner) or the Win32_OperatingSystem object (LastBootUpTime).
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "LastBootUpTime" || !path.Contains("Win32_OperatingSystem"))
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }
                // btime in /proc/stat is the boot time in seconds since the epoch.
                string btime = File.ReadAllLines("/proc/stat").First(line => line.StartsWith("btime ")).Substring(6);
                DateTime boot = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(btime));
                return boot.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
            }
        }

        /// <summary>
        /// GetOwner fills args[0] with the account name and args[1] with the machine name, and
        /// returns 0; a process that is gone gives 9, WMI's "path not found".
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            Match match = Regex.Match(path, @"Win32_Process\.Handle=""(\d+)""");
            if (methodName != "GetOwner" || !match.Success)
            {
                throw new ArgumentException("Not supported: " + methodName);
            }
            string status = "/proc/" + match.Groups[1].Value + "/status";
            if (!File.Exists(status))
            {
                return 9u;
            }
            // The first number of the Uid line is the real user id.
            string uid = File.ReadAllLines(status).First(line => line.StartsWith("Uid:")).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            string account = File.ReadAllLines("/etc/passwd").Select(line => line.Split(':'))
                .Where(fields => fields.Length > 2 && fields[2] == uid).Select(fields => fields[0]).FirstOrDefault();
            args[0] = account ?? uid;
            args[1] = Environment.MachineName;
            return 0u;
        }

        public void Dispose()
        {
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// Reads WMI's date text, yyyyMMddHHmmss.ffffff followed by the offset from UTC in
        /// minutes (+540, -300), as a local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offsetMinutes = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(time.AddMinutes(-offsetMinutes), DateTimeKind.Utc).ToLocalTime();
        }
    }
}
