/*
 * A queue of monitor values waiting for upload. Add stamps each value with the current time and
 * stores it. Records prunes entries against the seven-day cutoff and returns up to count of the
 * rest. Delete removes one row by Id after ScheduledReportTask has sent it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriteTec.Common;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;
using PriteTec.Common.Utils;

namespace PriteTec.Server.Services.Data
{
    public class MonitorHistoryDataService : AbsDataService
    {
        private MonitorHistoryDbImpl dbImpl;

        public MonitorHistoryDataService(string dbName, string tableName) 
            : base(dbName, tableName)
        {
            dbImpl = new MonitorHistoryDbImpl(dbName, tableName);
        }

        public bool Add(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            try
            {
                MonitorRecord record = new MonitorRecord();
                record.TimeStamp = DateTimeConverter.GetCurrentUnixTime();
                record.MonitorValue = value;

                // Any exception from building or storing the record is logged and turns into
                // false.
                return dbImpl.Add(record);
            }
            catch (Exception e)
            {
                RalneRo.Error(logger, e.StackTrace);
            }
            return false;
        }

        public List<MonitorRecord> Records(int count)
        {
            dbImpl.Clear(GetMinTimestamp());

            List<MonitorRecord> list = dbImpl.GetRecords(count);
            // Both null and empty results become a fresh empty list, which ScheduledReportTask
            // takes as the end of its upload loop.
            if (list == null || list.Count == 0)
            {
                return new List<MonitorRecord>();
            }

            RalneRo.Debug(logger, "Data count : " + list.Count);

            return list;
        }

        public bool Delete(MonitorRecord record)
        {
            if (record == null)
            {
                RalneRo.Debug(logger, "record or record.DataId is null");
                return false;
            }

            return dbImpl.Delete(record.Id);
        }
    }
}
