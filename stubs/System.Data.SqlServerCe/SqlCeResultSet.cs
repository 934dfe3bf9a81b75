/*
 * Stand-in (see SqlCeConnection.cs): a row of named values (SqlCeUpdatableRecord) and a table's rows
 * read in order (SqlCeResultSet). The setters change the row in memory; Insert adds a record to the
 * table and Update writes the current row back, both through parameterised SQL.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace System.Data.SqlServerCe
{
    public class SqlCeUpdatableRecord : IDataRecord
    {
        internal SqlCeUpdatableRecord(string[] names)
        {
            Names = names;
            Values = Enumerable.Repeat((object)DBNull.Value, names.Length).ToArray();
        }

        internal string[] Names { get; private set; }

        internal object[] Values { get; set; }

        public int FieldCount { get { return Names.Length; } }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public string GetName(int i) { return Names[i]; }
        public string GetDataTypeName(int i) { return GetFieldType(i).Name; }
        /// <summary>
        /// The type is read from the value now held, so an unset or null field reports
        /// System.DBNull, unlike SQL CE, which gives the column's declared type.
        /// </summary>
        public Type GetFieldType(int i) { return Values[i].GetType(); }
        public object GetValue(int i) { return Values[i]; }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, Values.Length);
            Array.Copy(Values, values, count);
            return count;
        }

        public int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
            {
                throw new IndexOutOfRangeException(name);
            }

            return ordinal;
        }

        public bool GetBoolean(int i) { return Convert.ToBoolean(Values[i]); }
        public byte GetByte(int i) { return Convert.ToByte(Values[i]); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return Copy((byte[])Values[i], fieldOffset, buffer, bufferoffset, length); }
        public char GetChar(int i) { return Convert.ToChar(Values[i]); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return Copy(GetString(i).ToCharArray(), fieldoffset, buffer, bufferoffset, length); }
        public Guid GetGuid(int i) { return Values[i] is Guid ? (Guid)Values[i] : new Guid(Values[i].ToString()); }
        public short GetInt16(int i) { return Convert.ToInt16(Values[i]); }
        public int GetInt32(int i) { return Convert.ToInt32(Values[i]); }
        public long GetInt64(int i) { return Convert.ToInt64(Values[i]); }
        public float GetFloat(int i) { return Convert.ToSingle(Values[i]); }
        public double GetDouble(int i) { return Convert.ToDouble(Values[i]); }
        public string GetString(int i) { return Convert.ToString(Values[i]); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(Values[i]); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(Values[i]); }
        public IDataReader GetData(int i) { throw new NotSupportedException(); }
        public bool IsDBNull(int i) { return Values[i] == null || Values[i] is DBNull; }

        public void SetBoolean(int ordinal, bool value) { SetValue(ordinal, value); }
        public void SetByte(int ordinal, byte value) { SetValue(ordinal, value); }
        public void SetChar(int ordinal, char value) { SetValue(ordinal, value); }
        public void SetDateTime(int ordinal, DateTime value) { SetValue(ordinal, value); }
        public void SetDecimal(int ordinal, decimal value) { SetValue(ordinal, value); }
        public void SetDouble(int ordinal, double value) { SetValue(ordinal, value); }
        public void SetFloat(int ordinal, float value) { SetValue(ordinal, value); }
        public void SetGuid(int ordinal, Guid value) { SetValue(ordinal, value); }
        public void SetInt16(int ordinal, short value) { SetValue(ordinal, value); }
        public void SetInt32(int ordinal, int value) { SetValue(ordinal, value); }
        public void SetInt64(int ordinal, long value) { SetValue(ordinal, value); }
        public void SetString(int ordinal, string value) { SetValue(ordinal, value); }
        /// <summary>
        /// Stores DBNull, unlike SQL CE, where SetDefault gives the column its default value.
        /// </summary>
        public void SetDefault(int ordinal) { SetValue(ordinal, DBNull.Value); }
        public void SetValue(int ordinal, object value) { Values[ordinal] = value ?? DBNull.Value; }

        public void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            var bytes = IsDBNull(ordinal) ? new byte[0] : (byte[])Values[ordinal];
            Array.Resize(ref bytes, Math.Max(bytes.Length, (int)dataIndex + length));
            Array.Copy(buffer, bufferIndex, bytes, dataIndex, length);
            Values[ordinal] = bytes;
        }

        public void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            var chars = (IsDBNull(ordinal) ? string.Empty : GetString(ordinal)).ToCharArray();
            Array.Resize(ref chars, Math.Max(chars.Length, (int)dataIndex + length));
            Array.Copy(buffer, bufferIndex, chars, dataIndex, length);
            Values[ordinal] = new string(chars);
        }

        public int SetValues(object[] values)
        {
            int count = Math.Min(values.Length, Values.Length);
            for (int i = 0; i < count; i++)
            {
                SetValue(i, values[i]);
            }

            return count;
        }

        private static long Copy<T>(T[] source, long offset, T[] buffer, int bufferOffset, int length)
        {
            if (buffer == null)
            {
                return source.Length;
            }

            int count = (int)Math.Max(0, Math.Min(length, source.Length - offset));
            Array.Copy(source, offset, buffer, bufferOffset, count);
            return count;
        }
    }

    /// <summary>
    /// Derives from SqlCeUpdatableRecord, whereas SQL CE's SqlCeResultSet derives from
    /// SqlCeDataReader; Read here only steps forward through the copied rows.
    /// </summary>
    public sealed class SqlCeResultSet : SqlCeUpdatableRecord
    {
        private readonly SQLiteConnection _connection;
        private readonly string _table;
        private readonly List<object[]> _rows;
        private readonly List<long> _rowIds;
        private int _current = -1;

        /// <summary>
        /// The options argument is ignored and the whole table is copied into memory once, so rows
        /// added or changed later, even by this set's own Insert, never appear in Read, unlike SQL
        /// CE, which can show them when the options include Sensitive.
        /// </summary>
        internal SqlCeResultSet(SQLiteConnection connection, string table, ResultSetOptions options)
            : base(ReadTable(connection, table, out var rows, out var rowIds))
        {
            _connection = connection;
            _table = table;
            _rows = rows;
            _rowIds = rowIds;
        }

        public bool Read()
        {
            if (_current + 1 >= _rows.Count)
            {
                return false;
            }

            Values = _rows[++_current];
            return true;
        }

        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(Names);
        }

        public void Insert(SqlCeUpdatableRecord record)
        {
            Execute("INSERT INTO \"" + _table + "\" (" + string.Join(", ", Names.Select(n => "\"" + n + "\"")) +
                    ") VALUES (" + string.Join(", ", Names.Select((n, i) => "@p" + i)) + ");", record.Values, null);
        }

        /// <summary>
        /// Writes the current row, as the setters left it, back to the table.
        /// </summary>
        public void Update()
        {
            Execute("UPDATE \"" + _table + "\" SET " + string.Join(", ", Names.Select((n, i) => "\"" + n + "\" = @p" + i)) +
                    " WHERE rowid = @rowid;", Values, _rowIds[_current]);
        }

        private void Execute(string sql, object[] values, long? rowId)
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }

                if (rowId.HasValue)
                {
                    command.Parameters.AddWithValue("@rowid", rowId.Value);
                }

                SqlCeException.Run(() => command.ExecuteNonQuery());
            }
        }

        private static string[] ReadTable(SQLiteConnection connection, string table, out List<object[]> rows, out List<long> rowIds)
        {
            rows = new List<object[]>();
            rowIds = new List<long>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT rowid, * FROM \"" + table.Replace("\"", "\"\"") + "\";";
                using (var reader = SqlCeException.Run(() => command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount - 1];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.GetValue(i + 1);
                        }

                        rowIds.Add(reader.GetInt64(0));
                        rows.Add(row);
                    }

                    return Enumerable.Range(1, reader.FieldCount - 1).Select(reader.GetName).ToArray();
                }
            }
        }
    }
}
