/*
 * A timer-driven uploader that drains the monitor history queue to the portal. Each tick is
 * guarded by a static running flag. It repeatedly reads up to 20 records, sends their values as
 * one batch through PortalProxyService, and deletes them only after a successful send. The loop
 * stops when the queue is empty or a send fails. Start and Stop rebuild and dispose the single
 * static timer, and Stop can wait for a running tick.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using PriteTec.Common;
using PriteTec.Common.Db.Records;
using PriteTec.Server.Configs;
using PriteTec.Server.Services.Data;
using NLog;
using System.Net.NetworkInformation;
using System.Threading;

namespace PriteTec.Server.Services.Tasks
{
    public class ScheduledReportTask
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The batch size per upload. A tick keeps sending batches until the queue is empty, so 45
        /// queued records go out as 20, 20 and 5.
        /// </summary>
        private static readonly int RequestMaxCount = 20;

        private static System.Timers.Timer timer;

        /// <summary>
        /// Set for the duration of a tick. Overlapping Elapsed events, which System.Timers.Timer
        /// raises on thread-pool threads, then return at once. Stop also polls this flag.
        /// </summary>
        private static bool running = false;

        private static ScheduledReportTask instance = new ScheduledReportTask();

        public static ScheduledReportTask GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Each call replaces the timer with a new one from the current server interval in
        /// milliseconds. For example, 300000 fires every five minutes.
        /// </summary>
        public void Start()
        {
            RalneRo.Debug(logger, "Start() called");

            if (timer != null)
            {
                timer.Dispose();
            }

            timer = new System.Timers.Timer();

            timer.Interval = ReportConfigManager.GetInstance().GetServerReportInterval();

            // The default AutoReset of true makes the timer fire repeatedly at this interval.
            timer.Elapsed += OnTick;

            timer.Start();

            RalneRo.Debug(logger, "Start() timer.interval : " + timer.Interval);

        }

        public void Stop(bool interrupt)
        {
            RalneRo.Debug(logger, "Stop called : " + interrupt);

            if (!interrupt) {
                // Wait 10 Seconds maximum

                for (int i = 5; i > 0; i--)
                {
                    if (!running)
                    {
                        break;
                    }
                    Thread.Sleep(2000);
                }
            }

            
            if (timer != null)
            {
                timer.Dispose();
            }
            // Cleared even if a tick is still in progress after the wait.
            running = false;
        }

        

        private void OnTick(object sender, ElapsedEventArgs args)
        {
            RalneRo.Debug(logger, "OnTick called");

            // The network check comes before the running check, so an offline tick returns without
            // touching the flag.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                RalneRo.Info(logger, "Network is offlined");
                return;
            }

            if (running)
            {
                return;
            }

            try
            {

                running = true;

                while (true)
                {
                    List<MonitorRecord> list = DataServiceFactory.CreateMonitorHistoryDataService().Records(RequestMaxCount);

                    if (list == null || list.Count == 0)
                    {
                        break;
                    }

                    List<string> datalist = new List<string>();


                    foreach (MonitorRecord record in list)
                    {
                        datalist.Add(record.MonitorValue);
                    }

                    if (!PortalProxyService.NewInstance().SendMonitorValues(datalist))
                    {
                        // A failed send leaves this batch in the queue for a later tick.
                        break;
                    }

                    foreach (MonitorRecord record in list)
                    {
                        // Each delete creates a fresh data service, all on the same table.
                        DataServiceFactory.CreateMonitorHistoryDataService().Delete(record);
                    }
                }

            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
            finally
            {
                running = false;
            }
        }
        
    }
}
