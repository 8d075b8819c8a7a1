/*
 * A singleton that starts and stops the service's work: an HTTP API server held in a static field,
 * and the ScheduledReportTask timer. Start builds and starts the server only while that field is
 * null, then starts the report task. Stop halts the report task first and then the server. Both
 * methods log any exception and return false.
 */
using System;
using PriteTec.Server.Services.Tasks;
using Grapevine.Interfaces.Server;
using Grapevine.Server.Attributes;
using Grapevine.Server;
using Grapevine.Client;
using Grapevine.Shared;
using NLog;
using PriteTec.Common;
using PriteTec.Server.Configs;

namespace PriteTec.Server
{
    public class MonitorServerManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static MonitorServerManager instance = new MonitorServerManager();

        private static ApiRestServer apiServer;

        

        public static MonitorServerManager GetInstance()
        {
            return instance;
        }

        private MonitorServerManager()
        {

        }

        public bool Start()
        {
            RalneRo.Debug(logger, "MonitorServerManager.Start() is started");
            try
            {
                if (apiServer == null)
                {
                    apiServer = new ApiRestServer(new ServerSettings());
                    // Listens on port 8667 on every IPv4 interface, with both values fixed here.
                    apiServer.Port = "8667";
                    apiServer.Host = "0.0.0.0";
                    apiServer.Connections = 5;


                    apiServer.Start();
                }

                apiServer.PublicFolder.FolderPath = @"..........";



                RalneRo.Debug(logger, "MonitorServerManager.Start() is success");

                // Start ScheduledReportTask
                ScheduledReportTask.GetInstance().Start();

                return true;
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
            return false;
        }

        public bool Stop()
        {
            // none-interrupt stop
            ScheduledReportTask.GetInstance().Stop(false);

            // Reached after the report task stop, which can wait up to about ten seconds for a
            // running tick.
            try
            {
                if (apiServer != null)
                {
                    apiServer.Stop();
                }
                return true;
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
            return false;
        }

        public void RestartReportTask()
        {
            // Stopping and then starting makes the new timer pick up the current server interval
            // from ReportConfigManager.
            ScheduledReportTask.GetInstance().Stop(false);
            ScheduledReportTask.GetInstance().Start();
            
        }
    }
}
