/*
 * Builds a fresh data service on each call. All services share one database file, and each is
 * bound to its own table. Callers such as ScheduledReportTask and PortalProxyService create a
 * service whenever they need one instead of keeping an instance.
 */
using NLog;

namespace PriteTec.Server.Services.Data
{
    public class DataServiceFactory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by every service created here. The table constants are public so other code can
        /// refer to the same names.
        /// </summary>
        private const string DB_NAME = "pritetec_server_data.db";

        public const string TABLE_NAME_AGENT_CONFIG = "TBL_AGENT_CONFIG";
        public const string TABLE_NAME_AGENT_LICENSE = "TBL_AGENT_LICENSE";
        public const string TABLE_NAME_ALERT_HISTORY = "TBL_ALERT_HISTORY";
        public const string TABLE_NAME_MONITOR_HISTORY = "TBL_MONITOR_HISTORY";

        public static AgentConfigDataService CreateAgentConfigDataService()
        {
            return new AgentConfigDataService(DB_NAME, TABLE_NAME_AGENT_CONFIG);
        }

        public static AgentLicenseService CreateAgentLicenseService()
        {
            return new AgentLicenseService(DB_NAME, TABLE_NAME_AGENT_LICENSE);
        }

        public static MonitorHistoryDataService CreateMonitorHistoryDataService()
        {
            return new MonitorHistoryDataService(DB_NAME, TABLE_NAME_MONITOR_HISTORY);
        }

        public static AlertHistoryDataService CreateAlertHistoryDataService()
        {
            return new AlertHistoryDataService(DB_NAME, TABLE_NAME_ALERT_HISTORY);
        }

    }
}
