/*
 * A Database kept in one SQL CE file, reached through a per-thread SqlCeConnectionPool built from
 * the file name when the database opens. Subclasses supply the schema and version members.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe
{
    public abstract class SqlCeDatabase : Database
    {
        protected SqlCeDatabase(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;
        }

        public string FileName { get; protected set; }

        protected SqlCeConnectionPool ConnectionPool { get; private set; }

        public override void ExecuteInTransaction(Action action)
        {
            ConnectionPool.BeginTransaction();
            action();
            ConnectionPool.CommitTransaction();
        }

        protected override void OpenDatabase()
        {
            if (ConnectionPool == null)
            {
                ConnectionPool = new SqlCeConnectionPool(SqlCeConnectionStringFactory.GetSqlCeConnectionString(
                    new SqlCeConnectionParameters { DataSource = FileName }));
            }
        }

        protected override void CloseDatabase()
        {
            if (ConnectionPool != null)
            {
                ConnectionPool.Dispose();
                ConnectionPool = null;
            }
        }
    }
}
