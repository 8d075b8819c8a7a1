/*
 * A thin layer over AgentLicenseDbImpl for license rows keyed by a server id. Add, Get and Delete
 * return false or null for a null record or an empty id. Otherwise they pass the database layer's
 * result straight through.
 */
using PriteTec.Common;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;
using PriteTec.Server.Services.Data.Impl;

namespace PriteTec.Server.Services.Data
{
    public class AgentLicenseService : AbsDataService
    {
        private AgentLicenseDbImpl dbImpl;

        public AgentLicenseService(string dbName, string tableName)
            : base(dbName, tableName)
        {
            // Built once per service instance, for the file and table that DataServiceFactory
            // hands in.
            dbImpl = new AgentLicenseDbImpl(dbName, tableName);
        }

        public bool Add(AgentLicenseRecord record)
        {
            if (record == null)
            {
                return false;
            }

            return dbImpl.AddOrUpdate(record);
        }

        public AgentLicenseRecord Get(string vSpaceServerId)
        {
            if (string.IsNullOrEmpty(vSpaceServerId))
            {
                return null;
            }

            return dbImpl.Get(vSpaceServerId);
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
