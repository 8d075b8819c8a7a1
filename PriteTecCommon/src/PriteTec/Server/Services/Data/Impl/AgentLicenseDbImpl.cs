/*
 * Stores AgentLicenseRecord documents keyed by VSpaceServerId, built like the agent config store:
 * every call opens and disposes the base class's file while holding the instance lock. AddOrUpdate
 * merges into the stored record instead of replacing it. Only License and a fresh TimeStamp are
 * copied, so other stored fields and the Id survive for Update. New records are inserted exactly
 * as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using PriteTec.Common;
using PriteTec.Common.Db;
using PriteTec.Common.Db.Records;
using PriteTec.Common.Utils;
using NLog;

namespace PriteTec.Server.Services.Data.Impl
{
    public class AgentLicenseDbImpl : AbsDbImpl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Every instance has its own lock object, so separate instances on one file do not
        /// serialize against each other.
        /// </summary>
        public static AgentLicenseDbImpl NewInstance(string dbName, string tableName)
        {
            return new AgentLicenseDbImpl(dbName, tableName);
        }

        public AgentLicenseDbImpl(string dbName, string tableName) : base(dbName, tableName) { }

        /// <summary>
        /// Inserts a new record or updates the existing one
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool AddOrUpdate(AgentLicenseRecord record)
        {
            // Invalid input is logged and returns false before the lock or any database access.
            if (record == null || string.IsNullOrEmpty(record.VSpaceServerId))
            {
                RalneRo.Error(logger, "record or vid is null");
                return false;
            }
            lock (lockObject)
            {
                // Get and Update re-enter the lock already held here, so the lookup and write are
                // not interleaved with other callers on this instance.
                var findOneRecord = Get(record.VSpaceServerId);
                if (findOneRecord != null)
                {
                    findOneRecord.VSpaceServerId = record.VSpaceServerId;
                    findOneRecord.License = record.License;
                    // GetCurrentUnixTime gives milliseconds since 1970 measured against local
                    // time, and any TimeStamp on the incoming record is ignored on this path.
                    findOneRecord.TimeStamp = DateTimeConverter.GetCurrentUnixTime();
                    return Update(findOneRecord);
                }
                else
                {
                    // On insert the caller's TimeStamp is stored unchanged.
                    return Insert(record);
                }
            }
        }

        /// <summary>
        /// Searches the database by vid.
        /// </summary>
        /// <param name="vid"></param>
        /// <returns></returns>
        public AgentLicenseRecord Get(string vid)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Returns the first match or null; edits to the returned object persist only
                    // through Update or AddOrUpdate.
                    return GetCollection(db).FindOne(x => x.VSpaceServerId == vid);
                }
            }
        }

        /// <summary>
        /// Gets all records
        /// </summary>
        /// <returns></returns>
        public List<AgentLicenseRecord> GetAll()
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    var col = GetCollection(db);
                    // Count and ToList each enumerate the query, both while the database is still
                    // open.
                    var result = col.FindAll();
                    RalneRo.Debug(logger, "-----------------------------");
                    if (result != null)
                    {
                        RalneRo.Debug(logger, "RESULT : " + result.Count());
                    }
                    RalneRo.Debug(logger, "-----------------------------");
                    // An empty collection yields a new empty list, so callers never receive null.
                    if (result == null || result.Count() == 0)
                    {
                        return new List<AgentLicenseRecord>();
                    }
                    return result.ToList();
                }
            }
        }

        /// <summary>
        /// Updates by using vid
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool Update(AgentLicenseRecord record)
        {
            if (record == null || string.IsNullOrEmpty(record.VSpaceServerId))
            {
                RalneRo.Error(logger, "record or vid is null");
                return false;
            }

            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // LiteDB locates the document by the record's Id; if no stored document has
                    // that Id, nothing changes and false is returned.
                    return GetCollection(db).Update(record);
                }
            }
        }


        /// <summary>
        /// Deletes from records searching by vid.
        /// </summary>
        /// <param name="vid"></param>
        /// <returns></returns>
        public bool Delete(string vid)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Every document with that vid is removed; false means none matched.
                    if (GetCollection(db).DeleteMany(x => x.VSpaceServerId == vid) > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private ILiteCollection<AgentLicenseRecord> GetCollection(LiteDatabase db)
        {
            var col = db.GetCollection<AgentLicenseRecord>(dbTableName);
            // Called on each open; an existing index is left as it is.
            col.EnsureIndex(x => x.VSpaceServerId);
            return col;
        }

        private bool Insert(AgentLicenseRecord record)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // A returned value greater than zero is counted as a successful insert.
                    if (GetCollection(db).Insert(record) > 0)
                    {
                        return true;
                    }

                }
                return false;
            }
        }

        private bool IsExist(string vid)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Same lookup as Get, reduced to true when a match exists.
                    if (GetCollection(db).FindOne(x => x.VSpaceServerId == vid) != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
