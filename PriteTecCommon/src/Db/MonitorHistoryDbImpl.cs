/*
 * Keeps monitoring records in a LiteDB collection, with the file and collection names taken from
 * the base class. Each public operation holds lockObject while it opens the database file, queries
 * or changes the collection, and disposes the database, so calls that share the lock never
 * overlap. Add rejects null and then inserts the record. GetAll reads with an unbounded limit.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using PriteTec.Common.Db.Records;
using NLog;

namespace PriteTec.Common.Db
{
    public class MonitorHistoryDbImpl : AbsDbImpl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static MonitorHistoryDbImpl NewInstance(string dbName, string tableName)
        {
            return new MonitorHistoryDbImpl(dbName, tableName);
        }

        public MonitorHistoryDbImpl(string dbName, string tableName) : base(dbName, tableName)
        {

        }

        public bool Add(MonitorRecord record)
        {
            if (record == null)
            {
                RalneRo.Error(logger, "record is null");
                return false;
            }
            return Insert(record);
        }

        public List<MonitorRecord> GetAll()
        {
            // Passing int.MaxValue as the limit returns every stored monitor record.
            return GetRecords(int.MaxValue);
        }

        public List<MonitorRecord> GetRecords(int count)
        {
            // A non-positive count returns an empty list without opening the database.
            if (count <= 0)
            {
                return new List<MonitorRecord>();
            }
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Query.Descending sorts by document id from highest to lowest, and skip 0
                    // with limit count keeps at most count records, for example the five highest
                    // ids when count is 5.
                    var ret = db.GetCollection<MonitorRecord>(dbTableName).Find(Query.All(Query.Descending), 0, count);
                    RalneRo.Debug(logger, "-----------------------------");
                    if (ret != null)
                    {
                        RalneRo.Debug(logger, "RESULT : " + ret.Count());
                    }
                    RalneRo.Debug(logger, "-----------------------------");
                    // The query result is turned into a list while the database is still open, and
                    // an empty result becomes a new empty list rather than null.
                    return (ret == null || ret.Count() == 0) ? new List<MonitorRecord>() : ret.ToList();
                }
            }
        }

        public bool Delete(int id)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Matches on the document id, which is unique, and reports true only if a
                    // document was deleted.
                    int deleteCount = db.GetCollection<MonitorRecord>(dbTableName).DeleteMany(x => x.Id == id);

                    if (deleteCount > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int Clear(long timeStamp)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // Removes records whose TimeStamp is strictly below the argument and returns
                    // the number deleted.
                    return db.GetCollection<MonitorRecord>(dbTableName).DeleteMany(x => x.TimeStamp < timeStamp);
                }
            }
        }

        private bool Insert(MonitorRecord record)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    // The returned value is the stored document id; a record whose Id is zero
                    // receives an automatically assigned positive id.
                    if (db.GetCollection<MonitorRecord>(dbTableName).Insert(record) > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private bool IsExist(int id)
        {
            lock (lockObject)
            {
                using (var db = new LiteDatabase(dbName))
                {
                    var result = db.GetCollection<MonitorRecord>(dbTableName).FindOne(x => x.Id == id);
                    if (result != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
