/*
 * Stores AgentConfigRecord documents in a LiteDB collection indexed on VSpaceServerId, and opens
 * and disposes the database file on every call. Each public operation locks the instance's
 * lockObject. AddOrUpdate holds that lock while it calls Get and then Update or Insert, which
 * works because C# locks re-enter on the same thread. Invalid input is logged and reported as
 * false rather than thrown.
 */
using LiteDB;
using PriteTec.Common.Db.Records;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriteTec.Common.Db
{
    public class AgentConfigDbImpl : AbsDbImpl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each call builds a separate instance with its own lock object, so two instances on the
        /// same file do not serialize against each other.
        /// </summary>
        public static AgentConfigDbImpl NewInstance(string dbName, string tableName)
        {
            return new AgentConfigDbImpl(dbName, tableName);
        }

        public AgentConfigDbImpl(string dbName, string tableName) : base(dbName, tableName) { }

        /// <summary>
        /// Inserts a new record or updates the existing one
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool AddOrUpdate(AgentConfigRecord record)
        {
            // A null record or an empty VSpaceServerId is logged and rejected before any database
            // access.
            if(record == null || string.IsNullOrEmpty(record.VSpaceServerId))
            {
                RalneRo.Error(logger, "record or vid is null");
                return false;
            }
            lock (lockObject)
            {
                // Lookup and write share one lock, so no other caller on this instance can insert
                // the same VSpaceServerId in between.
                var findOneRecord = Get(record.VSpaceServerId);
                if(findOneRecord !=null)
                {
                    // LiteDB's Update finds the document by Id, so the stored Id is copied onto
                    // the incoming record, whose other fields then replace the stored ones.
                    record.Id = findOneRecord.Id;
                    return Update(record);
                }else
                {
                    return Insert(record);
                }
            }
        }

        /// <summary>
        /// Update report interval for all agent monitor
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool UpdateAllAgentReportInterval(long value)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    var col = GetCollection(db);
                    // FindAll is enumerated twice, once by Count and once by the loop, both inside
                    // the same open database.
                    var result = col.FindAll();
                    // The method returns false only when the collection is empty; once records
                    // exist it returns true whatever each Update returns.
                    if (result == null || result.Count() == 0)
                    {
                        return false;
                    }
                    foreach (var agentConfigRecord in result)
                    {
                        agentConfigRecord.ReportInterval = value;
                        col.Update(agentConfigRecord);
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Searches the database by vSpaceServerId.
        /// </summary>
        /// <param name="vSpaceServerId"></param>
        /// <returns></returns>
        public AgentConfigRecord Get(string vSpaceServerId)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Returns the first match or null; the record is a plain object, so changes to
                    // it are stored only by passing it to Update.
                    return GetCollection(db).FindOne(x => x.VSpaceServerId == vSpaceServerId);
                }
            }
        }

        /// <summary>
        /// Gets all records
        /// </summary>
        /// <returns></returns>
        public List<AgentConfigRecord> GetAll()
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    var col = GetCollection(db);
                    var result = col.FindAll();
                    RalneRo.Debug(logger, "-----------------------------");
                    if (result != null)
                    {
                        RalneRo.Debug(logger, "RESULT : " + result.Count());
                    }
                    RalneRo.Debug(logger, "-----------------------------");
                    // Callers always get a list, empty when nothing is stored, never null.
                    if (result == null || result.Count() == 0)
                    {
                        return new List<AgentConfigRecord>();
                    }
                    return result.ToList();
                }
            }
        }

        /// <summary>
        /// Updates by using vSpaceServerId
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool Update(AgentConfigRecord record)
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
                    // Matching is by the record's Id, not VSpaceServerId, so a record whose Id
                    // matches no stored document is not updated and false comes back.
                    return GetCollection(db).Update(record);                    
                }
            }
        }


        /// <summary>
        /// Deletes from records searching by vSpaceServerId.
        /// </summary>
        /// <param name="vSpaceServerId"></param>
        /// <returns></returns>
        public bool Delete(string vSpaceServerId)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Removes every document with that VSpaceServerId; true means at least one was
                    // removed.
                    if (GetCollection(db).DeleteMany(x => x.VSpaceServerId == vSpaceServerId) > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        private ILiteCollection<AgentConfigRecord> GetCollection(LiteDatabase db)
        {
            var col = db.GetCollection<AgentConfigRecord>(dbTableName);
            // Runs on every open; when the index already exists the call returns without
            // rebuilding it.
            col.EnsureIndex(x => x.VSpaceServerId);
            return col;
        }

        private bool Insert(AgentConfigRecord record)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Success is judged by the value Insert returns being greater than zero.
                    if (GetCollection(db).Insert(record) > 0)
                    {
                        return true;
                    }

                }
                return false;
            }
        }
        
        private bool IsExist(string vSpaceServerId)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // The same query as Get, reduced to a yes or no.
                    if (GetCollection(db).FindOne(x => x.VSpaceServerId == vSpaceServerId) != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

    }
}
