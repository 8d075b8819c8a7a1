/*
 * Calls the Common library's process, uptime, performance-counter, encryption, Unix-time, OS,
 * network, file-version, app-name and number helpers one after another, and prints each result to
 * the console as a quick check on the current machine. Every step only reads and prints, except
 * AddOrUpdate, which changes the app-name map that the Get after it reads.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PriteTec.Common;
using PriteTec.Common.Utils;

namespace PriteTec.Examples
{
    /// <summary>
    /// Calls the helpers of the Common library that the host agents use and the server does not
    /// reach, and prints what each gives on this machine.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            int pid = Process.GetCurrentProcess().Id;
            Console.WriteLine("Owner of process " + pid + " : " + ProcessManager.GetOwnerAccountName(pid));
            Console.WriteLine("Uptime : " + DateTimeConverter.GetUptime());

            using (var counter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                Console.WriteLine("Processor instances : " + string.Join(", ", PerformanceCounterHelper.GetInstanceNames("Processor")));
                Console.WriteLine("% Processor Time (_Total) : " + PerformanceCounterHelper.GetNextValue(counter));
            }

            string secret = EncDecryptor.Encrypt("host agent secret", "password");
            Console.WriteLine("Encrypted : " + secret + " , decrypted : " + EncDecryptor.Decrypt(secret, "password"));

            long now = DateTimeConverter.GetCurrentUnixTime();
            DateTime time = DateTimeConverter.UnixTimeToDateTime(now);
            Console.WriteLine("Unix time " + now + " is " + time.ToString("o") + " and back " + DateTimeConverter.DateTimeToUnixTime(time));

            Console.WriteLine("OS : " + OsInfo.GetVersionString() + " , " + OsInfo.GetVersionNumberWithBit());
            Console.WriteLine("localhost : " + new NetworkUtil().GetHostToIp("localhost"));

            string exe = Assembly.GetExecutingAssembly().Location;
            // Fully qualified because System.Diagnostics, imported above, also has a
            // FileVersionInfo class.
            var nameAndVersion = PriteTec.Common.Utils.FileVersionInfo.GetAppNameAndVersion(exe);
            Console.WriteLine("This exe : " + nameAndVersion.Item1 + " , " + nameAndVersion.Item2 + " , " + nameAndVersion.Item3);
            // Read before AddOrUpdate so that the two lines show the unmapped and the mapped name
            // for the same path.
            Console.WriteLine("App name unmapped : " + AppNameManager.Get(exe));
            AppNameManager.AddOrUpdate(exe, "Common example");
            Console.WriteLine("App name mapped : " + AppNameManager.Get(exe));

            Console.WriteLine("\"12.5\" is numeric : " + "12.5".IsNumeric() + " , \"abc\" is numeric : " + "abc".IsNumeric());
        }
    }
}
