/*
 * A process-wide singleton that holds the agent and server report intervals in milliseconds. Both
 * start at five minutes, and the setters clamp the value and return what was stored.
 */
namespace PriteTec.Server.Configs
{
    public class ReportConfigManager
    {
        public const long THIRTY_SECONDS = 30000;
        public const long FIVE_MINUTES = 300000;

        private static ReportConfigManager instance = new ReportConfigManager();

        public static ReportConfigManager GetInstance()
        {
            return instance;
        }


        private long agentReportInterval = FIVE_MINUTES;
        private long serverReportInterval = FIVE_MINUTES;

        private ReportConfigManager()
        {

        }

        public long GetAgentReportInterval()
        {
            return agentReportInterval;
        }

        public long SetAgentReportInterval(long interval)
        {
            // Values at or below 30000 are replaced by the default rather than rejected. For
            // example, 30000 stores 300000, while 45000 stores 45000.
            if (interval <= THIRTY_SECONDS)
            {
                agentReportInterval = FIVE_MINUTES;
            }
            else
            {
                agentReportInterval = interval;
            }

            return agentReportInterval;
        }

        public long GetServerReportInterval()
        {
            return serverReportInterval;
        }

        public long SetServerReportInterval(long interval)
        {
            // Applies the same clamp as the agent setter. ScheduledReportTask reads this value
            // each time it builds its timer.
            if (interval <= THIRTY_SECONDS)
            {
                serverReportInterval = FIVE_MINUTES;
            }
            else
            {
                serverReportInterval = interval;
            }

            return serverReportInterval;
        }
    }
}
