/*
 * Base class for the table-specific data services. It stores a database file name and a table
 * name, and computes a cutoff seven days before the current time for pruning.
 */
using System;
using PriteTec.Common;
using PriteTec.Common.Utils;
using NLog;

namespace PriteTec.Server.Services.Data
{
    public class AbsDataService
    {
        /// <summary>
        /// These are millisecond counts: ONE_DAY is 86,400,000 and SEVEN_DAYS is 604,800,000.
        /// </summary>
        protected const Int64 ONE_DAY = 1000 * 60 * 60 * 24;
        protected const Int64 SEVEN_DAYS = ONE_DAY * 7;

        // curr unix timestamp - (1000 * 60 * 60 * 24 * 7)
        protected Int64 GetMinTimestamp()
        {
            return DateTimeConverter.GetCurrentUnixTime() - SEVEN_DAYS;
        }

        protected string dbName;
        protected string tableName;

        protected Logger logger = LogManager.GetCurrentClassLogger();

        public AbsDataService(string dbName, string tableName)
        {
            this.dbName = dbName;
            this.tableName = tableName;
        }
    }
}
