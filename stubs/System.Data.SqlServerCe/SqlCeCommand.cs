/*
 * Stand-in (see SqlCeConnection.cs): a SQL command on a SqlCeConnection. ExecuteResultSet opens the
 * table named by CommandText (the TableDirect use) as a SqlCeResultSet.
 */
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 2
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection _connection;
        private readonly SQLiteCommand _command;

        internal SqlCeCommand(SqlCeConnection connection)
        {
            _connection = connection;
            _command = connection.Inner.CreateCommand();
        }

        public CommandType CommandType { get; set; }

        public string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            return SqlCeException.Run(() => _command.ExecuteNonQuery());
        }

        /// <summary>
        /// CommandType is ignored: CommandText is always opened as a table, while SQL Server
        /// Compact runs it as a query under CommandType.Text.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(_connection.Inner, CommandText, options);
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
