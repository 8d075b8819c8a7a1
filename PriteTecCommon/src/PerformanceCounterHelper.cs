/*
 * Helpers for Windows PerformanceCounter objects that close single counters, arrays and lists,
 * prime them, and read their values, with null input ignored in the close and prime overloads.
 * Rate counters such as processor time report zero on their first NextValue call. The PeformNext
 * overloads take that first sample ahead of time, and the GetNextValue overloads retry once after
 * a 500 ms sleep when the reading is zero. Errors while priming or reading a single counter are
 * logged, while the list reader lets them propagate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NLog;

namespace PriteTec.Common
{
    public class PerformanceCounterHelper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Milliseconds slept between a zero reading and the retry.
        /// </summary>
        private const int SLEEP_DURATION = 500;
        public static void Close(PerformanceCounter perfCounter)
        {
            if(perfCounter==null)
            {
                return;
            }
            perfCounter.Close();
        }

        public static void Close(PerformanceCounter[] perfCounters)
        {
            // Null or empty input does nothing, and null entries are skipped by the single-counter
            // overload.
            if(perfCounters==null ||perfCounters.Length==0)
            {
                return;
            }
            for(int i=0;i<perfCounters.Length;i++)
            {
                Close(perfCounters[i]);
            }
        }

        public static void Close(List<PerformanceCounter> perfCounters)
        {
            if (perfCounters == null || perfCounters.Count == 0)
            {
                return;
            }
            foreach (var perfCounter in perfCounters)
            {
                Close(perfCounter);
            }
        }

        public static string[] GetInstanceNames(string categoryName)
        {

            // A null or empty category falls back to "Network Adapter"; a category missing on the
            // machine throws from GetInstanceNames and is not caught here.
            PerformanceCounterCategory perfCategory = new PerformanceCounterCategory(string.IsNullOrEmpty(categoryName) ? "Network Adapter" : categoryName);
            return perfCategory.GetInstanceNames();
        }

        
        public static void PeformNext(PerformanceCounter perfCounter)
        {
            if(perfCounter==null)
            {
                return;
            }
            try
            {
                // The sample is discarded; this call only sets the baseline so the next read
                // yields a real rate.
                perfCounter.NextValue();
            }
            catch(Exception ex)
            {
                // Only the stack trace is logged, not the message.
                RalneRo.Error(logger, ex.StackTrace);
            }
        }

        public static void PeformNext(PerformanceCounter pc1,PerformanceCounter pc2, PerformanceCounter pc3)
        {
            PeformNext(pc1);
            PeformNext(pc2);
            PeformNext(pc3);
        }

        public static void PeformNext(List<PerformanceCounter> perfCounters)
        {
            if (perfCounters == null || perfCounters.Count == 0)
            {
                return;
            }
            foreach (var perfCounter in perfCounters)
            {
                PeformNext(perfCounter);
            }
        }

        public static void PeformNext(List<PerformanceCounter> perfCounters1, List<PerformanceCounter> perfCounters2, List<PerformanceCounter> perfCounters3)
        {
            PeformNext(perfCounters1);
            PeformNext(perfCounters2);
            PeformNext(perfCounters3);
        }

        /// <summary>
        /// Returns PerformanceCounter next value. If the value is zero, it sleeps for 500 milisec and
        /// then calls NextValue to return value.
        /// </summary>
        /// <param name="perfCounter"></param>
        /// <returns></returns>
        public static float GetNextValue(PerformanceCounter perfCounter)
        {
            float value = 0;
            try
            {
                // A null counter throws here; the exception is caught and logged, and 0 is
                // returned.
                value = perfCounter.NextValue();
                // For example, a CPU counter read for the first time returns 0, the thread sleeps
                // 500 ms, and the second read returns the rate over that interval, such as 12.5. A
                // counter that is truly idle returns 0 both times, at a cost of 500 ms.
                if (value == 0)
                {
                    Thread.Sleep(SLEEP_DURATION);
                    value += perfCounter.NextValue();
                }
            }
            catch(Exception ex)
            {
                RalneRo.Error(logger, ex.StackTrace);
            }
            return value;
        }

        /// <summary>
        /// Returns summary of performance counter nexts value. If the summary is zero, it sleeps for 500 miliesc and 
        /// then calls NextValue to return value.
        /// </summary>
        /// <param name="perfCounters"></param>
        /// <returns></returns>
        public static float GetNextValue(List<PerformanceCounter> perfCounters)
        {
            // Unlike the single overload, there is no null check or try here: a null list, a null
            // entry or a counter failure throws to the caller.
            float value = 0;
            foreach (var perfCounter in perfCounters)
            {
                value += perfCounter.NextValue();
            }
            // The retry happens only when the whole sum is zero. If one counter read 3 on the
            // first pass, the others are not read again even if they read 0.
            if (value == 0)
            {
                Thread.Sleep(SLEEP_DURATION);
                foreach (var perfCounter in perfCounters)
                {
                    value += perfCounter.NextValue();
                }
            }
            return value;
        }

    }
}
