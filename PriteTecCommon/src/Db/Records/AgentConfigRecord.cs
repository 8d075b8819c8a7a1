/*
 * Holds an agent's usage thresholds and the millisecond intervals for alerting, monitoring and
 * reporting. IsConfigValid checks that all four thresholds are set, and HasSameValues compares two
 * configurations setting by setting.
 */
using LiteDB;
using Newtonsoft.Json;

namespace PriteTec.Common.Db.Records
{
    public class AgentConfigRecord : AbsRecord
    {
        private string vSpaceServerId;
        /// <summary>
        /// The server id stays out of JSON and is not compared by HasSameValues.
        /// </summary>
        [JsonIgnoreAttribute]
        public string VSpaceServerId { get => vSpaceServerId; set => vSpaceServerId = value; }

        private int cpuUsage = 0;
        public int CpuUsage { get => cpuUsage; set => cpuUsage = value; }

        private int memoryUsage = 0;
        public int MemoryUsage { get => memoryUsage; set => memoryUsage = value; }

        private int diskUsage = 0;
        public int DiskUsage { get => diskUsage; set => diskUsage = value; }
				
		private int sessionCount = 0;
		public int SessionCount { get => sessionCount; set => sessionCount = value; }
				
		private long alertInterval = 120000; // 2min
		public long AlertInterval { get => alertInterval; set => alertInterval = value; }

		private long monitorInterval = 300000; // 5min
		public long MonitorInterval { get => monitorInterval; set => monitorInterval = value; }

		private long reportInterval = 300000; // 5min
        public long ReportInterval {
            get => reportInterval;
            set {
                // A value of one minute or less is ignored and the old value stays, so setting
                // 30000 leaves 300000 while setting 90000 stores 90000.
                if (value > 60000) // 1min
                {
                    reportInterval = value;
                }
            }
        }

        public bool IsConfigValid()
        {
            // Only the four thresholds are checked, and a zero in any of them marks the config
            // invalid; the intervals are never tested.
            if (cpuUsage == 0 ||  memoryUsage == 0 || diskUsage == 0 || sessionCount == 0)
            {
                return false;
            }
            return true;
        }

        public bool HasSameValues(AgentConfigRecord record)
        {
            if (record == null)
            {
                return false;
            }               
            // Only these seven settings are compared, so records whose Id, TimeStamp or
            // VSpaceServerId differ still count as the same.
            if (cpuUsage != record.CpuUsage || memoryUsage != record.MemoryUsage || diskUsage != record.DiskUsage || sessionCount != record.SessionCount)
            {
                return false;
            }
            if (alertInterval != record.AlertInterval || monitorInterval != record.MonitorInterval || reportInterval != record.ReportInterval)
            {
                return false;
            }
            return true;
        }
    }
}
