/*
 * Creates SQL Server Compact database files, can run a list of schema statements against them, and
 * can wrap the new file in a typed database object. Each public creation path first builds an
 * empty file through SqlCeEngine. When statements are given, it then opens an exclusive connection
 * and runs them one by one, in list order. SqlCe errors from the engine or the connection go to
 * the shared error handler. A failing schema statement is instead wrapped in a
 * SqlCeSchemaUpdateException that names the statement.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeDatabaseCreator
    {
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();

        public T CreateDatabase<T>(string fileName) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);

            // Activator passes fileName to a constructor of T, so T needs a public constructor
            // taking a single string. Without one, this throws MissingMethodException, and the
            // file has already been created by then.
            var sqlCeDatabase = (T)Activator.CreateInstance(typeof(T), fileName);

            return sqlCeDatabase;
        }

        public T CreateDatabase<T>(string fileName, IList<string> schemaSqlQueries) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);

            // The schema is loaded before the typed object is built, so the object is constructed
            // on a file that already has the statements applied.
            LoadSchema(fileName, schemaSqlQueries);

            var sqlCeDatabase = (T)Activator.CreateInstance(typeof(T), fileName);

            return sqlCeDatabase;
        }

        public void CreateDatabase(string fileName, IList<string> schemaSqlQueries)
        {
            CreateDatabaseFile(fileName);

            LoadSchema(fileName, schemaSqlQueries);
        }

        private void CreateDatabaseFile(string fileName)
        {
            var sqlCeCreationParameters = new SqlCeCreationParameters
            {
                DataSource = fileName
            };

            var connectionString = SqlCeConnectionStringFactory.GetSqlCeCreationString(sqlCeCreationParameters);

            try
            {
                using (var engine = new SqlCeEngine(connectionString))
                {
                    engine.CreateDatabase();
                }
            }
            catch (SqlCeException ex)
            {
                _errorHandler.ThrowDatabaseException(ex);
            }
        }

        public void LoadSchema(string fileName, IEnumerable<string> schemaSqlQueries)
        {
            // Exclusive file mode keeps other connections off the file while the schema statements
            // run.
            var sqlCeConnectionParameters = new SqlCeConnectionParameters
            {
                DataSource = fileName,
                FileMode = SqlCeFileMode.Exclusive
            };

            var connectionString = SqlCeConnectionStringFactory.GetSqlCeConnectionString(sqlCeConnectionParameters);

            try
            {
                using (var sqlConnection = new SqlCeConnection(connectionString))
                {
                    sqlConnection.Open();

                    foreach (var line in schemaSqlQueries)
                    {
                        // The trimmed text is used to skip blank or whitespace-only entries and to
                        // name the statement in an error message; the untrimmed line is what gets
                        // executed.
                        var command = line.Trim();
                        if (!string.IsNullOrEmpty(command))
                        {
                            try
                            {
                                using (var tsqlCommand = sqlConnection.CreateCommand())
                                {
                                    tsqlCommand.CommandType = System.Data.CommandType.Text;
                                    tsqlCommand.CommandText = line;
                                    tsqlCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlCeException ex)
                            {
                                // Each statement runs in its own try, so the first failure stops
                                // the loop, and the exception message names the statement that
                                // failed.
                                var databaseException = _errorHandler.GetDatabaseException(ex);

                                throw new SqlCeSchemaUpdateException(
                                    string.Format("Unable to update schema. Error occurred with the following query: {0}", command), databaseException);
                            }
                        }
                    }
                }
            }
            catch (SqlCeException ex)
            {
                _errorHandler.ThrowDatabaseException(ex);
            }
        }
    }
}
