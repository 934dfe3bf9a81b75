/*
 * Stand-in for SQL Server Compact's System.Data.SqlServerCe (not served): the members the code
 * calls, handing on to System.Data.SQLite, so a database file here is a SQLite file. The SQL CE
 * connection-string keys Data Source and File Mode are read (values may be quoted); the others
 * have no SQLite meaning and are ignored. SQLite failures surface as SqlCeException with the SQL
 * CE native error numbers.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SQLiteConnection _connection;

        public SqlCeConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var sqlite = new SQLiteConnectionStringBuilder
            {
                DataSource = DataSourceOf(builder),
                FailIfMissing = true,
                ForeignKeys = true,
                ReadOnly = builder.ContainsKey("File Mode") && Equals(builder["File Mode"], "Read Only")
            };
            _connection = new SQLiteConnection(sqlite.ConnectionString);
        }

        public ConnectionState State
        {
            get { return _connection.State; }
        }

        internal SQLiteConnection Inner
        {
            get { return _connection; }
        }

        public void Open()
        {
            SqlCeException.Run(() => _connection.Open());
        }

        public void Close()
        {
            _connection.Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(SqlCeException.Run(() => _connection.BeginTransaction()));
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        internal static string DataSourceOf(DbConnectionStringBuilder builder)
        {
            object dataSource;
            return builder.TryGetValue("Data Source", out dataSource) ? (string)dataSource : string.Empty;
        }
    }

    public sealed class SqlCeTransaction
    {
        private readonly SQLiteTransaction _transaction;

        internal SqlCeTransaction(SQLiteTransaction transaction)
        {
            _transaction = transaction;
        }

        public void Commit()
        {
            SqlCeException.Run(() => _transaction.Commit());
        }
    }

    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _dataSource;

        public SqlCeEngine(string connectionString)
        {
            _dataSource = SqlCeConnection.DataSourceOf(new DbConnectionStringBuilder { ConnectionString = connectionString });
        }

        /// <summary>
        /// Creates the empty database file; an existing file is SQL CE error 25114.
        /// </summary>
        public void CreateDatabase()
        {
            if (IO.File.Exists(_dataSource))
            {
                throw new SqlCeException("The database file already exists: " + _dataSource, 25114, 0, null);
            }

            SqlCeException.Run(() => SQLiteConnection.CreateFile(_dataSource));
        }

        public void Dispose()
        {
        }
    }
}
