/*
 * Holds the LiteDB file path and collection name for the record stores. The path is the given or
 * default file name placed in the executing assembly's folder. lockObject is what subclasses lock
 * on, one per instance.
 */
using LiteDB;
using NLog;
using System.IO;
using System.Reflection;

namespace PriteTec.Common.Db
{
    public abstract class AbsDbImpl
    {

        protected string dbName = "PriteTecData.db";
        protected string dbTableName = "Table";

        protected object lockObject = new object();

        public AbsDbImpl(string dbName, string tableName)
        {
            FileInfo file = new FileInfo(Assembly.GetExecutingAssembly().Location);
            if(!string.IsNullOrEmpty(dbName))
            {
                this.dbName = dbName;
            }
            if(!string.IsNullOrEmpty(tableName))
            {
                this.dbTableName = tableName;
            }

            this.dbName = file.DirectoryName + Path.DirectorySeparatorChar + this.dbName;
        }
     
    }
}
