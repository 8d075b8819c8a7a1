/*
 * A thin layer over AgentConfigDbImpl for agent configuration rows keyed by a server id. It
 * rejects null records, empty ids and short intervals before touching the database. Otherwise it
 * returns the database layer's result.
 */
using PriteTec.Common;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;
using PriteTec.Server.Configs;

namespace PriteTec.Server.Services.Data
{
    public class AgentConfigDataService : AbsDataService
    {
        private AgentConfigDbImpl dbImpl;

        public AgentConfigDataService(string dbName, string tableName)
            : base(dbName, tableName)
        {
            // Each service instance creates its own database layer for the given file and table.
            dbImpl = new AgentConfigDbImpl(dbName, tableName);
        }

        public bool Add(AgentConfigRecord record)
        {
            if (record == null)
            {
                return false;
            }

            return dbImpl.AddOrUpdate(record);
        }

        public AgentConfigRecord Get(string vSpaceServerId)
        {
            if (string.IsNullOrEmpty(vSpaceServerId))
            {
                return null;
            }

            return dbImpl.Get(vSpaceServerId);
        }

        public bool UpdateAgentReportInterval(long interval)
        {
            // Unlike ReportConfigManager, which clamps, this method rejects. For example, 30000
            // returns false and nothing is written, while 30001 goes on to
            // UpdateAllAgentReportInterval.
            if (interval <= ReportConfigManager.THIRTY_SECONDS)
            {
                return false;
            }
            return dbImpl.UpdateAllAgentReportInterval(interval);
        }

        public bool Delete(string vSpaceServerId)
        {
            if (string.IsNullOrEmpty(vSpaceServerId))
            {
                return false;
            }

            return dbImpl.Delete(vSpaceServerId);
        }
    }
}
