/*
 * Process entry point that hands a MonitorServerService to ServiceBase.Run, which blocks until the
 * service stops.
 */
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using NLog;

namespace PriteTec.Server
{
    internal class MonitorServerApp
    {
        private static void Main(string[] args)
        {
            ServiceBase.Run(new MonitorServerService());
        }
    }
}
