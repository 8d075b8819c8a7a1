/*
 * Stores alert messages in the alert history table and reads them back in batches. Every read
 * first prunes rows against the seven-day cutoff from AbsDataService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriteTec.Common;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;

namespace PriteTec.Server.Services.Data
{
    public class AlertHistoryDataService : AbsDataService
    {
        private AlertHistoryDbImpl dbImpl;

        public AlertHistoryDataService(string dbName, string tableName)
            : base(dbName, tableName)
        {
            dbImpl = AlertHistoryDbImpl.NewInstance(dbName, tableName);
        }

        public bool Add(string vSpaceServerId, string data)
        {
            if (string.IsNullOrEmpty(vSpaceServerId) || string.IsNullOrEmpty(data))
            {
                return false;
            }


            // Both arguments must be non-empty to get here. The record is built from data and
            // handed to dbImpl.Add.
            AlertRecord record = new AlertRecord();
            record.AlertValue = data;

            return dbImpl.Add(record);
        }

        public List<AlertRecord> GetRecords(int count)
        {
            // Clear runs with the cutoff before every read, so each GetRecords call also deletes
            // by age. The count Clear returns is only logged.
            int removedRows = dbImpl.Clear(GetMinTimestamp());
            RalneRo.Debug(logger, "Cleared records count : " + removedRows);

            List<AlertRecord> list = dbImpl.GetRecords(count);
            // Callers always get a list, because a null from the database layer becomes an empty
            // one.
            if (list == null)
            {
                return new List<AlertRecord>();
            }

            RalneRo.Debug(logger, "Handle records count : " + list.Count);

            return list;
        }

        public bool Remove(AlertRecord record)
        {
            if (record == null)
            {
                RalneRo.Debug(logger, "record or record.DataId is null");
                return false;
            }

            // Deletion uses record.Id alone.
            return dbImpl.Delete(record.Id);
        }

    }
}
