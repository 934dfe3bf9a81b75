/*
 * A Database kept in one SQLite file. Open builds a per-thread connection pool from the current
 * FileName (so a renamed file opens under its new name) and sets up the key-value store in the
 * table KeyValue. Close disposes the pool and with it every connection; closing twice is harmless.
 * Subclasses supply the schema versions and the upgrade list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SELVEREN.Common.Data.SQLite
{
    public abstract class SQLiteDatabase : Database
    {
        private const string KeyValueTableName = "KeyValue";

        private SQLiteConnectionPool _pool;

        protected SQLiteDatabase(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;
            KeyValueStore = new SQLiteKeyValueTable(KeyValueTableName, this);
        }

        public string FileName { get; protected set; }

        /// <summary>
        /// A text command on the calling thread's connection; the caller disposes it.
        /// </summary>
        public SQLiteCommand GetTextCommand()
        {
            if (_pool == null)
            {
                throw new DatabaseConnectionNotOpenException("The database " + FileName + " is not open.");
            }

            SQLiteCommand command = _pool.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            return command;
        }

        public override void ExecuteInTransaction(Action action)
        {
            ExecuteInTransaction(transaction => action());
        }

        /// <summary>
        /// Runs the action in a transaction on the calling thread's connection: committed when the
        /// action returns, rolled back when it throws.
        /// </summary>
        public void ExecuteInTransaction(Action<SQLiteTransaction> action)
        {
            using (SQLiteCommand command = GetTextCommand())
            using (SQLiteTransaction transaction = command.Connection.BeginTransaction())
            {
                action(transaction);
                transaction.Commit();
            }
        }

        public override bool HasTable(string tableName)
        {
            using (SQLiteCommand command = GetTextCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name;";
                command.Parameters.AddWithValue("@name", tableName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        public override void LoadSchema(IList<string> schemaSqlQueries)
        {
            foreach (string sqlQuery in schemaSqlQueries)
            {
                if (string.IsNullOrEmpty(sqlQuery.Trim()))
                {
                    continue;
                }

                using (SQLiteCommand command = GetTextCommand())
                {
                    command.CommandText = sqlQuery;
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Compact()
        {
            using (SQLiteCommand command = GetTextCommand())
            {
                command.CommandText = "VACUUM;";
                command.ExecuteNonQuery();
            }
        }

        protected override void OpenDatabase()
        {
            if (_pool == null)
            {
                _pool = new SQLiteConnectionPool(string.Format("Data Source = {0}; Pooling = False; ForeignKeys = True;", FileName));
            }
        }

        protected override void CloseDatabase()
        {
            if (_pool != null)
            {
                _pool.Dispose();
                _pool = null;
            }
        }
    }
}
