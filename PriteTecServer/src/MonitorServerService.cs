/*
 * A Windows service. OnStart registers a process-wide unhandled-exception handler and starts the
 * MonitorServerManager singleton, and OnStop removes the handler and stops the manager. If Start
 * reports failure, a background thread stops the service through the service controller, so the
 * failure ends the service instead of leaving it running with nothing to do.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using NLog;
using PriteTec.Common;

namespace PriteTec.Server
{
    public class MonitorServerService : ServiceBase
    {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        

        /// <summary>
        /// Created once and reused, so the same delegate instance can later be removed from
        /// AppDomain.CurrentDomain.UnhandledException.
        /// </summary>
        private static UnhandledExceptionEventHandler exHandler;
        private static MonitorServerManager monitorManager;

        private IContainer components;

        public MonitorServerService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            RalneRo.Debug(logger, "OnStart() : " + args);

            InitExceptionHandler();

            monitorManager = MonitorServerManager.GetInstance();
            bool res = monitorManager.Start();

            RalneRo.Debug(logger, "OnStart() Result : " + res);

            // The stop request runs on a separate thread so that OnStart can return first. That
            // thread receives ServiceName, which is set in InitializeComponent.
            if (!res)
            {
                // Stop the service in the background after 2 seconds

                new Thread(CloseService).Start(this.ServiceName);
            }
        }

        protected override void OnPause()
        {
            RalneRo.Debug(logger, "OnPause()");
        }

        protected override void OnStop()
        {
            RalneRo.Debug(logger, "OnStop() Started");

            CloseExceptionHandler();

            if (monitorManager != null)
            {

                monitorManager.Stop();

            }

            RalneRo.Debug(logger, "OnStop() Ended");
        }

        protected override void OnShutdown()
        {
            // Only logs; the manager is not stopped here.
            RalneRo.Debug(logger, "OnShutdown()");
        }




        private void InitExceptionHandler()
        {
            if (exHandler == null)
            {
                exHandler = new UnhandledExceptionEventHandler(PriteTecExceptionHandler.Handle_UnhandledException);
            }

            // Each OnStart adds the handler again, and each OnStop removes one subscription.
            AppDomain.CurrentDomain.UnhandledException += exHandler;
        }

        private void CloseExceptionHandler()
        {
            if (exHandler == null)
            {
                return;
            }

            AppDomain.CurrentDomain.UnhandledException -= exHandler;
        }

        private static void CloseService(object serviceNameObj)
        {
            ServiceController sc = new ServiceController(serviceNameObj.ToString());
            try
            {
                // After the two-second pause it requests a stop and waits up to 10 seconds for the
                // Stopped status. A timeout or a controller error is only logged.
                Thread.Sleep(2000);
                TimeSpan timeout = TimeSpan.FromMilliseconds(10000);
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "PriteTecManager";
        }
    }
}
