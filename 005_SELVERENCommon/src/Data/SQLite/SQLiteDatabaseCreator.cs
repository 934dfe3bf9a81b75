/*
 * Creates SQLite database files, can run a list of schema statements against them, and can then
 * build a database object of a type the caller chooses. Every path creates the file first and
 * loads the schema second. The wrapper is built last, so it opens a file that already holds its
 * tables. Schema loading uses its own connection, which is closed before the wrapper is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SELVEREN.Common.Data.SQLite
{
    /// <summary>
    /// Used to create SQLite databases.
    /// </summary>
    public class SQLiteDatabaseCreator
    {
        /// <summary>
        /// Creates an empty database instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the generic type is the type of database that will be loaded.</typeparam>
        /// <param name="fileName">The name of the database file to create.</param>
        /// <returns>An newly created database based on the given SQLite file.</returns>
        public T CreateDatabase<T>(string fileName) where T : SQLiteDatabase
        {
            CreateDatabaseFile(fileName);

            // T must have a public constructor that takes a single string file name; otherwise
            // Activator.CreateInstance throws.
            T database = (T) Activator.CreateInstance(typeof (T), new object[] {fileName});

            return database;
        }

        /// <summary>
        /// Creates and loads the database with the given schema file.
        /// </summary>
        /// <typeparam name="T">The type of the generic type is the type of database that will be loaded.</typeparam>
        /// <param name="fileName">The name of the database file to load.</param>
        /// <param name="schemaSqlQueries">The schema file containing the SQL commands to create the database.</param>
        /// <returns>A database based on the given SQLite file.</returns>
        public T CreateDatabase<T>(string fileName, IList<string> schemaSqlQueries) where T : SQLiteDatabase
        {
            CreateDatabaseFile(fileName);

            LoadSchema(fileName, schemaSqlQueries);

            // Constructed only after every schema statement has run and the loading connection has
            // been disposed.
            T database = (T) Activator.CreateInstance(typeof (T), new object[] {fileName});

            return database;
        }

        /// <summary>
        /// Creates the database file and loads the specified schema into it.
        /// </summary>
        /// <param name="fileName">The name of the database file to load.</param>
        /// <param name="schemaSqlQueries">The schema file caontaining the SQL commands to create the database.</param>
        public void CreateDatabase(string fileName, IList<string> schemaSqlQueries)
        {
            CreateDatabaseFile(fileName);

            LoadSchema(fileName, schemaSqlQueries);
        }

        /// <summary>
        /// Virtual, so a subclass can change how or whether the file is made. The special name
        /// ":memory:" gets no file.
        /// </summary>
        protected virtual void CreateDatabaseFile(string fileName)
        {
            if (!Equals(fileName, ":memory:"))
            {
                SQLiteConnection.CreateFile(fileName);
            }
        }

        private static void LoadSchema(string fileName, IEnumerable<string> schemaSqlQueries)
        {
            // Foreign key enforcement is switched on for this connection while the schema
            // statements run.
            string connectionString = string.Format("Data Source = {0}; Pooling = True; ForeignKeys = True;", fileName);

            using (var sqliteConnection = new SQLiteConnection(connectionString))
            {
                sqliteConnection.Open();
                // Statements run one at a time, in list order, on one connection and outside any
                // transaction. A failing statement throws and leaves the earlier statements
                // applied.
                foreach (string sqlQuery in schemaSqlQueries)
                {
                    string trimmedSql = sqlQuery.Trim();
                    // Blank or whitespace-only entries are skipped. The trimmed text is only used
                    // for this test; the statement is sent with its original whitespace.
                    if (!string.IsNullOrEmpty(trimmedSql))
                    {
                        using (SQLiteCommand command = sqliteConnection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText = sqlQuery;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}
