/*
 * Process helpers backed by WMI and Windows performance counters, for finding a process's owning
 * account and measuring its CPU share. GetProcessUsage gets its counter through
 * GetProcessPerformanceCounter, which uses GetInstanceName. GetInstanceName maps a process id to a
 * counter instance name because same-named processes get suffixed instances like "#1". It does
 * this by checking the "ID Process" counter of every matching "Process" instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace PriteTec.Common
{
    public class ProcessManager
    {
        public static bool IsProcessByAccount(string accountName, int processId)
        {
            string owner = GetOwnerAccountName(processId);
            if(accountName == owner)
            {
                return true;
            }
            return false;
        }

        public static string GetOwnerAccountName(int processId)
        {
            var query = "Select * From Win32_Process Where ProcessID = " + processId;
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    using (mo)
                    {
                        var owner = new string[2] { string.Empty, string.Empty };
                        if (Convert.ToInt32(mo.InvokeMethod("GetOwner", owner)) == 0)
                            return owner[1] + "\\" + owner[0];
                    }
                }
            }
            // Also returned when no process has that id.
            return "NO OWNER";
        }


        public static float GetProcessUsage(int processId)
        {
            using (var counter = GetProcessPerformanceCounter(processId))
            {
                if(counter == null)
                {
                    return 0;
                }
                // The first sample primes the counter, and the second, taken 500 ms later, is the
                // rate over that gap. The raw rate covers all cores, so 200 on 8 cores gives 25.
                counter.NextValue();
                Thread.Sleep(500);
                return counter.NextValue() / Environment.ProcessorCount;
            }
        }

        public static PerformanceCounter GetProcessPerformanceCounter(int processId)
        {
            var instanceName = GetInstanceName(processId);
            if(string.IsNullOrEmpty(instanceName))
            {
                return null;
            }
            return new PerformanceCounter("Process", "% Processor Time", instanceName);
        }

        public static string GetInstanceName(int processId)
        {
            // Throws ArgumentException when no process has this id.
            var process = Process.GetProcessById(processId);

            string processName = Path.GetFileNameWithoutExtension(process.ProcessName);
            process.Dispose();

            //performance counter of a multiple process instances
            PerformanceCounterCategory performanceCounterCategory = new PerformanceCounterCategory("Process");
            
            // The prefix match can include other names such as "app2" for "app"; the id check
            // below filters them out.
            var instances = performanceCounterCategory.GetInstanceNames()
                .Where(inst => inst.StartsWith(processName))
                .ToList();
            
            if (instances == null || instances.Count==0)
            {
                return string.Empty;
            }

            foreach (string performanceCounterInstanceName in instances)
            {
                // A read-only counter whose RawValue is the id of the process behind this
                // instance.
                using (var performanceCounter = new PerformanceCounter("Process", "ID Process", performanceCounterInstanceName, true))
                {
                    if (processId == (int)performanceCounter.RawValue)
                    {
                        
                        return performanceCounterInstanceName;
                    }
                }
            }

            return string.Empty;
        }
    }
}
