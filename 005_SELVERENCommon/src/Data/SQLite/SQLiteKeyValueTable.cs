/*
 * Stores string values under string keys in one SQLite table, creating the table the first time
 * any operation runs and converting values to and from text through caller-supplied functions.
 * Every public operation follows the same order: validate arguments, run VerifyTable, then run
 * HasKey, which answers from the _existsMap cache or from a COUNT query. Only then does it run a
 * prepared command, built on first use and kept for reuse. The table flag, the key cache and the
 * prepared commands are shared state tied to the open connection. When the database raises Closed,
 * or on Dispose, Clean drops them all so they are rebuilt on the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SELVEREN.Common.Data.SQLite
{
    /// <summary>
    /// A simple key value store object that maps to a SQLite table.
    /// </summary>
    public class SQLiteKeyValueTable : IKeyValueStore, IDisposable
    {
        /// <summary>
        /// The create query.
        /// </summary>
        private const string CreateQueryStub =
            "CREATE TABLE {0} (Key TEXT PRIMARY KEY, Value TEXT);";

        /// <summary>
        /// The delete query.
        /// </summary>
        private const string DeleteQueryStub = "DELETE FROM {0} WHERE Key = @key;";

        /// <summary>
        /// The get value query.
        /// </summary>
        private const string GetValueQueryStub = "SELECT Value FROM {0} WHERE Key = @key";

        /// <summary>
        /// The insert query.
        /// </summary>
        private const string InsertQueryStub = "INSERT INTO {0} (Key, Value) VALUES (@key, @value);";

        /// <summary>
        /// The key exists query.
        /// </summary>
        private const string KeyExistsQueryStub = "SELECT COUNT(*) FROM {0} WHERE Key = @key;";

        /// <summary>
        /// The update query.
        /// </summary>
        private const string UpdateQueryStub = "UPDATE {0} SET Value = @value WHERE Key = @key;";

        /// <summary>
        /// The key value name.
        /// </summary>
        private const string KeyValueName = "@key";

        /// <summary>
        /// The value value name.
        /// </summary>
        private const string ValueValueName = "@value";

        /// <summary>
        /// The create query.
        /// </summary>
        private readonly string _createQuery;

        /// <summary>
        /// The database.
        /// </summary>
        private SQLiteDatabase _database;

        /// <summary>
        /// The delete query.
        /// </summary>
        private readonly string _deleteQuery;

        /// <summary>
        /// The get value query.
        /// </summary>
        private readonly string _getValueQuery;

        /// <summary>
        /// The exists map.
        /// </summary>
        private readonly Dictionary<string, bool> _existsMap = new Dictionary<string, bool>();

        /// <summary>
        /// The insert query.
        /// </summary>
        private readonly string _insertQuery;

        /// <summary>
        /// The key exists query.
        /// </summary>
        private readonly string _keyExistsQuery;

        /// <summary>
        /// Whether or not the table has been found.
        /// </summary>
        private bool _hasTable;

        /// <summary>
        /// The name of this table.
        /// </summary>
        private readonly string _tableName;

        /// <summary>
        /// The update query.
        /// </summary>
        private readonly string _updateQuery;

        /// <summary>
        /// The _update command.
        /// </summary>
        private SQLiteCommand _updateCommand;

        /// <summary>
        /// The _insert command.
        /// </summary>
        private SQLiteCommand _insertCommand;

        /// <summary>
        /// The _delete command.
        /// </summary>
        private SQLiteCommand _deleteCommand;

        /// <summary>
        /// The _get value command.
        /// </summary>
        private SQLiteCommand _getValueCommand;

        /// <summary>
        /// The _key exists command.
        /// </summary>
        private SQLiteCommand _keyExistsCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteKeyValueTable"/> class.
        /// </summary>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the database or table name are null.
        /// </exception>
        public SQLiteKeyValueTable(string tableName, SQLiteDatabase database)
        {
            // Both arguments are required, and the table name is also rejected when empty, since
            // it becomes part of every SQL statement built below.
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            _tableName = tableName;

            _database = database;

            // Subscribing here lets Clean discard the prepared commands and cached state whenever
            // the connection closes; Dispose removes this handler again.
            _database.Closed += WhenDatabaseCloses;

            // The name is wrapped in double quotes with each embedded quote doubled, so SQLite
            // reads it as one identifier: my"tbl becomes "my""tbl".
            var quotedTableName = "\"" + tableName.Replace("\"", "\"\"") + "\"";

            // All statements are built once with the quoted name; only the key and value stay as
            // @key and @value parameters, bound at run time.
            _createQuery = string.Format(CreateQueryStub, quotedTableName);

            _insertQuery = string.Format(InsertQueryStub, quotedTableName);

            _updateQuery = string.Format(UpdateQueryStub, quotedTableName);

            _keyExistsQuery = string.Format(KeyExistsQueryStub, quotedTableName);

            _getValueQuery = string.Format(GetValueQueryStub, quotedTableName);

            _deleteQuery = string.Format(DeleteQueryStub, quotedTableName);
        }

        /// <summary>
        /// Deletes a value.
        /// </summary>
        /// <param name="key">
        /// The value key.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the key parameter is null or empty.
        /// </exception>
        public virtual void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            // The table must exist before HasKey runs its COUNT query, which would fail against a
            // missing table.
            VerifyTable();

            // A key that is absent, by cache or by query, makes Remove a no-op with no DELETE
            // issued.
            if (HasKey(key))
            {
                // The DELETE command is built and prepared on first use and reused until Clean
                // disposes it.
                if (_deleteCommand == null)
                {
                    _deleteCommand = _database.GetTextCommand();

                    _deleteCommand.CommandText = _deleteQuery;

                    _deleteCommand.Parameters.Add(KeyValueName, DbType.String);

                    _deleteCommand.Prepare();
                }

                _deleteCommand.Parameters[KeyValueName].Value = key;

                _deleteCommand.ExecuteNonQuery();

                // Records the key as absent in _existsMap through Override, so a following TryGet
                // or Set sees false without querying.
                _existsMap.Override(key, false);
            }
        }

        /// <summary>
        /// Sets the value of a key-value pair.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value to set.
        /// </typeparam>
        /// <param name="key">
        /// The key of the value to set.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="valueConverter">
        /// A function to convert the value into a string.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the key value is null or empty.
        /// </exception>
        public virtual void Set<T>(string key, T value, Func<T, string> valueConverter)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            VerifyTable();

            // HasKey picks UPDATE for a known key and INSERT for a new one, because the primary
            // key on Key would reject a second INSERT of the same key.
            if (HasKey(key))
            {
                if (_updateCommand == null)
                {
                    _updateCommand = _database.GetTextCommand();

                    _updateCommand.CommandText = _updateQuery;

                    _updateCommand.Parameters.Add(KeyValueName, DbType.String);

                    _updateCommand.Parameters.Add(ValueValueName, DbType.String);

                    _updateCommand.Prepare();
                }

                _updateCommand.Parameters[KeyValueName].Value = key;

                // valueConverter turns the value into the text stored in the Value column; it runs
                // after the key has been bound.
                _updateCommand.Parameters[ValueValueName].Value = valueConverter(value);

                // _existsMap is left alone on this branch because the key is already recorded as
                // present.
                _updateCommand.ExecuteNonQuery();
            }
            else
            {
                if (_insertCommand == null)
                {
                    _insertCommand = _database.GetTextCommand();

                    _insertCommand.CommandText = _insertQuery;

                    _insertCommand.Parameters.Add(KeyValueName, DbType.String);

                    _insertCommand.Parameters.Add(ValueValueName, DbType.String);

                    _insertCommand.Prepare();
                }

                _insertCommand.Parameters[KeyValueName].Value = key;

                _insertCommand.Parameters[ValueValueName].Value = valueConverter(value);

                _insertCommand.ExecuteNonQuery();

                // Marks the new key as present so the next Set on it takes the UPDATE branch
                // without a COUNT query.
                _existsMap.Override(key, true);
            }
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value to retrieve.
        /// </typeparam>
        /// <param name="key">
        /// The value key.
        /// </param>
        /// <param name="converter">
        /// A function to convert the value string from the store to the value.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// True if the value was retrieved from the store, false otherwise.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the converter or the key are null
        /// or empty.
        /// </exception>
        public virtual bool TryGet<T>(string key, Func<string, T> converter, out T value)
        {
            // converter is checked before key, so a call with both a null converter and an empty
            // key reports converter.
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            VerifyTable();

            // Missing keys skip the SELECT entirely and fall through to the default result.
            if (HasKey(key))
            {
                if (_getValueCommand == null)
                {
                    _getValueCommand = _database.GetTextCommand();

                    _getValueCommand.CommandText = _getValueQuery;

                    _getValueCommand.Parameters.Add(KeyValueName, DbType.String);

                    _getValueCommand.Prepare();
                }

                _getValueCommand.Parameters[KeyValueName].Value = key;

                // The reader is disposed before returning, so the reused command is free to run
                // again on the next call.
                using (var reader = _getValueCommand.ExecuteReader())
                {
                    // If no row comes back although HasKey reported the key, control falls through
                    // and the method returns false with default(T).
                    if (reader.Read())
                    {
                        // Column 0 is the Value column; its text is read through
                        // DbDataHandler.GetString and then passed to converter.
                        value = converter(DbDataHandler.GetString(0, reader));

                        return true;
                    }
                }
            }

            // The out parameter must be assigned on every path; for a reference type T this is
            // null, for int it is 0.
            value = default(T);

            return false;
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">
        /// If true resources are released immediately, otherwise during garbage collection.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released, because everything held here is a managed
            // object.
            if (disposing)
            {
                if (_database != null)
                {
                    // Unhooking the handler stops the database from calling Clean on this instance
                    // after disposal and from holding a reference to it.
                    _database.Closed -= WhenDatabaseCloses;

                    _database = null;
                }

                // Clean runs even when the database was already detached, so a second Dispose
                // finds every command already null and only clears the empty cache again.
                Clean();
            }
        }

        /// <summary>
        /// Cleans up the database resources.
        /// </summary>
        private void Clean()
        {
            // Each command is disposed and set to null so that the null checks in Remove, Set,
            // TryGet and HasKey build and prepare it again on next use.
            if (_keyExistsCommand != null)
            {
                _keyExistsCommand.Dispose();

                _keyExistsCommand = null;
            }

            if (_updateCommand != null)
            {
                _updateCommand.Dispose();

                _updateCommand = null;
            }

            if (_getValueCommand != null)
            {
                _getValueCommand.Dispose();

                _getValueCommand = null;
            }

            if (_insertCommand != null)
            {
                _insertCommand.Dispose();

                _insertCommand = null;
            }

            if (_deleteCommand != null)
            {
                _deleteCommand.Dispose();

                _deleteCommand = null;
            }

            // The key cache and table flag are reset because they describe the closed connection;
            // the next call checks the table and queries keys again.
            _existsMap.Clear();

            _hasTable = false;
        }

        /// <summary>
        /// Event handler for database closing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The close event args.
        /// </param>
        private void WhenDatabaseCloses(object sender, EventArgs e)
        {
            // Commands prepared on the closed connection are discarded here and are prepared again
            // on the next call.
            Clean();
        }

        /// <summary>
        /// Ensures that the storage table exists.
        /// </summary>
        private void VerifyTable()
        {
            // After the first successful check, table existence is trusted until Clean resets the
            // flag, so HasTable is not asked on every call.
            if (_hasTable)
            {
                return;
            }

            // The created table declares Key as TEXT PRIMARY KEY, which keeps each key unique.
            if (!_database.HasTable(_tableName))
            {
                using (var command = _database.GetTextCommand())
                {
                    command.CommandText = _createQuery;

                    command.ExecuteNonQuery();
                }
            }

            // The flag is set only after the check or CREATE succeeds; if either throws, the next
            // call checks again.
            _hasTable = true;
        }

        /// <summary>
        /// Determines if the key has a value in the database.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// True if there is a value, false otherwise.
        /// </returns>
        private bool HasKey(string key)
        {
            // Only a key not yet in the cache reaches the database; later lookups of the same key
            // return the cached answer.
            if (!_existsMap.ContainsKey(key))
            {
                if (_keyExistsCommand == null)
                {
                    _keyExistsCommand = _database.GetTextCommand();

                    _keyExistsCommand.CommandText = _keyExistsQuery;

                    _keyExistsCommand.Parameters.Add(KeyValueName, DbType.String);

                    _keyExistsCommand.Prepare();
                }

                _keyExistsCommand.CommandText = _keyExistsQuery;

                _keyExistsCommand.Parameters[KeyValueName].Value = key;

                // Because Key is the primary key the count is only ever 0 or 1; ExecuteScalar
                // returns it boxed, and Convert.ToInt32 unwraps it before the comparison.
                var exists = Convert.ToInt32(_keyExistsCommand.ExecuteScalar()) > 0;

                // Add never meets a duplicate here, because this branch runs only when the key is
                // missing from the map.
                _existsMap.Add(key, exists);

                return exists;
            }

            return _existsMap[key];
        }
    }
}
