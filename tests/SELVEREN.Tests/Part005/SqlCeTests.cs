/*
 * Exercises the SQL CE API over a local file: creating a database from a schema script, writing
 * and reading records through a mapper and an updatable table-direct result set, building
 * connection strings, turning engine errors into typed exceptions, and saving and repairing
 * project version info. Each test instance gets its own file, which Dispose deletes.
 */
extern alias lib;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using lib::SELVEREN.Common.Data;
using lib::SELVEREN.Common.Data.Schema;
using lib::SELVEREN.Common.Data.SqlCe;
using lib::SELVEREN.Common.Data.SqlCe.Exceptions;
using lib::SELVEREN.Common.Serialization;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 4: the SQL CE branch on its stand-in over SQLite.
    public sealed class SqlCeTests : System.IDisposable
    {
        /// <summary>
        /// The single table has an integer key, a nullable text column and a nullable link id.
        /// </summary>
        private static readonly string[] Schema = { "CREATE TABLE [StringData] ([Id] integer PRIMARY KEY, [Data] nvarchar(200) NULL, [NextId] integer NULL);" };
        private readonly string _file = Path.Combine(Path.GetTempPath(), "p005-" + Path.GetRandomFileName() + ".sdf");

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// The pool connects with a string that holds only the data source.
        /// </summary>
        private SqlCeConnectionPool NewPool() =>
            new SqlCeConnectionPool(SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters { DataSource = _file }));

        /// <summary>
        /// Opens the mapper's table directly, without a query, as an updatable result set.
        /// </summary>
        private static SqlCeResultSet Open(SqlCeConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandType = CommandType.TableDirect;
            command.CommandText = StringDataTableMapper.TableName;
            return command.ExecuteResultSet(ResultSetOptions.Updatable);
        }

        [Fact]
        public void CreatesLoadsAndWritesRecordsInATransaction()
        {
            new SqlCeDatabaseCreator().CreateDatabase(_file, Schema);
            var mapper = new StringDataTableMapper();

            using (var pool = NewPool())
            {
                pool.BeginTransaction();
                var resultSet = Open(pool.Connection);
                var record = resultSet.CreateRecord();
                // The null argument leaves NextId unset.
                mapper.FillRecord(record.ToSettableRecord(), "first", null);
                resultSet.Insert(record);
                // Committing makes the insert visible to the fresh result set opened next.
                pool.CommitTransaction();

                resultSet = Open(pool.Connection);
                Assert.True(resultSet.Read());
                Assert.Equal("first", mapper.GetStringData(resultSet));
                Assert.Equal(1, mapper.GetId(resultSet));
                var settable = resultSet.ToSettableRecord();
                Assert.True(settable.TrySetString("Data", "changed"));
                // Setting a column that does not exist returns false instead of throwing.
                Assert.False(settable.TrySetString("Missing", "x"));
                // Update writes the edited current row back, which the next fresh read confirms.
                // NextId, at ordinal 2, is still null.
                resultSet.Update();

                resultSet = Open(pool.Connection);
                resultSet.Read();
                Assert.Equal("changed", mapper.GetStringData(resultSet));
                Assert.True(resultSet.IsDBNull(2));
            }
        }

        [Fact]
        public void ConnectionStringsCarryOnlyChangedSettings()
        {
            // Only settings that differ from their defaults appear, each as a quoted Key = "value"
            // pair ending in a semicolon.
            Assert.Equal("Data Source = \"a.sdf\";File Mode = \"Exclusive\";", SqlCeConnectionStringFactory.GetSqlCeConnectionString(
                new SqlCeConnectionParameters { DataSource = "a.sdf", FileMode = SqlCeFileMode.Exclusive }));
            Assert.Equal("Data Source = \"a.sdf\";", SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters { DataSource = "a.sdf" }));
            var creation = SqlCeConnectionStringFactory.GetSqlCeCreationString(new SqlCeCreationParameters { DataSource = "a.sdf", CaseSensitive = true });
            // Each key appears once in the creation string, so its first and last index match.
            Assert.Equal(creation.IndexOf("Data Source"), creation.LastIndexOf("Data Source"));
            Assert.Equal(creation.IndexOf("Case Sensitive"), creation.LastIndexOf("Case Sensitive"));
        }

        [Fact]
        public void EngineErrorsBecomeTypedDatabaseExceptions()
        {
            // The file does not exist yet, so reading Connection fails as soon as the pool tries
            // to open it.
            Assert.Throws<DatabaseFileNotFoundException>(() => NewPool().Connection);
            new SqlCeDatabaseCreator().CreateDatabase(_file, Schema);
            Assert.Throws<DatabaseFileAlreadyExistsException>(() => new SqlCeDatabaseCreator().CreateDatabase(_file, Schema));
            // Loading the schema a second time fails on the existing table, and the typed cause is
            // kept as the inner exception of the schema update error.
            var failed = Assert.Throws<SqlCeSchemaUpdateException>(() => new SqlCeDatabaseCreator().LoadSchema(_file, Schema));
            Assert.IsType<DatabaseTableAlreadyExistsException>(failed.InnerException);

            // The handler maps raw engine exceptions to typed ones: a repeated key becomes a
            // duplicate-record error, and an unknown table becomes a missing-table error.
            var handler = new SqlCeErrorHandler();
            using (var pool = NewPool())
            {
                var command = pool.Connection.CreateCommand();
                command.CommandText = "INSERT INTO StringData (Id) VALUES (1);";
                command.ExecuteNonQuery();
                var duplicate = Assert.Throws<SqlCeException>(() => command.ExecuteNonQuery());
                Assert.IsType<DuplicateRecordException>(handler.GetDatabaseException(duplicate));

                command.CommandText = "DELETE FROM Missing;";
                var missing = Assert.Throws<SqlCeException>(() => command.ExecuteNonQuery());
                Assert.IsType<DatabaseTableDoesNotExistException>(handler.GetDatabaseException(missing));
            }
        }

        [Fact]
        public void ProjectVersionInfoSavesAndSanitizes()
        {
            var info = new ProjectVersionInfo { ProjectVersion = new SchemaVersion(2, 3), ProvisionedVersion = new SchemaVersion(1, 0) };
            var serializer = new XmlSerializer<ProjectVersionInfo>();
            info.Serialize(serializer, _file);
            // The saved namespace is swapped for an older, upper-cased one. Sanitize must then
            // rewrite the file so that it deserializes to the same values.
            File.WriteAllText(_file, File.ReadAllText(_file).Replace("http://schemas.fieldsoft.example/schema/projectversioninfo", "http://old.example/PROJECTVERSIONINFO"));

            ProjectVersionInfo.Sanitize(_file);

            Assert.Equal(info, serializer.Deserialize(_file));
        }
    }
}
