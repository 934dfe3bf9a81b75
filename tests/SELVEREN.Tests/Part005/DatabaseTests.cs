/*
 * Exercises SQLite databases built through a creator: schema scripts run on creation, stepwise
 * schema updates between versions, reopening a file to read its stored version, transactions, an
 * XML form of the update list, a persistent key-value store and null-tolerant reads of result
 * columns. Updates returns a fresh 1.0 to 1.1 to 1.2 chain whose second script can be swapped, so
 * one test can make the last step fail. Each database is opened before use and disposed or deleted
 * at the end.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.IO;
using lib::SELVEREN.Common;
using lib::SELVEREN.Common.Data;
using lib::SELVEREN.Common.Data.Schema;
using lib::SELVEREN.Common.Data.SQLite;
using lib::SELVEREN.Common.Data.SqlCe.Exceptions;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Jobs 2 and 3: SQLite databases, their schema upgrades and their key-value store.
    public class DatabaseTests
    {
        /// <summary>
        /// The first script ends with a GO line, so the update runner must accept batch separators.
        /// </summary>
        private static SchemaUpdateList Updates(string secondScript = "CREATE TABLE c (z TEXT);") => new SchemaUpdateList
        {
            SchemaUpdates = new List<SchemaUpdate>
            {
                new SchemaUpdate(new SchemaVersion(1, 0), new SchemaVersion(1, 1), "CREATE TABLE b (y TEXT);\nGO\n"),
                new SchemaUpdate(new SchemaVersion(1, 1), new SchemaVersion(1, 2), secondScript),
            }
        };

        [Fact]
        public void CreatesOpensUpdatesAndReopens()
        {
            string file = TestDatabase.NewFile();
            try
            {
                // The whitespace-only entry checks that blank schema scripts are skipped instead
                // of failing.
                var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(file, new[] { "CREATE TABLE a (x INTEGER);", "  " });
                db.Updates = Updates();
                db.Open();
                Assert.True(db.HasTable("a"));
                // A freshly created database sits at 1.0, below the last update target, so an
                // update is available.
                Assert.True(db.CanUpdate());

                int completed = 0;
                db.UpgradeCompleted += (s, e) => completed++;
                // Updating to 1.1 runs only the first step. The completed event fires once for the
                // call, and table c does not exist yet.
                db.Update(new SchemaVersion(1, 1));
                Assert.Equal(1, completed);
                Assert.True(db.HasTable("b"));
                Assert.False(db.HasTable("c"));
                db.Close();
                // Closing a second time must not throw.
                db.Close();

                var reopened = new TestDatabase(file) { Updates = Updates() };
                reopened.Open();
                // The version reached is stored in the file itself, so a new instance reads 1.1.
                // Update with no target then runs the remaining step to 1.2.
                Assert.Equal(new SchemaVersion(1, 1), reopened.GetSchemaVersion());
                reopened.Update();
                Assert.True(reopened.HasTable("c"));
                Assert.False(reopened.CanUpdate());
                Assert.Equal("1.2", reopened.GetProjectVersionInfo().ProjectVersion.ToString());
                reopened.Dispose();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FailedUpdateKeepsTheLastGoodVersionAndDisposes()
        {
            string file = TestDatabase.NewFile();
            try
            {
                var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(file);
                db.Updates = Updates("CREATE TABLE broken (");
                db.Open();
                // The second step fails, and the failure leaves the database closed, so asking for
                // a command afterwards reports that no connection is open.
                Assert.Throws<SqlCeSchemaUpdateException>(() => db.Update());
                Assert.Throws<DatabaseConnectionNotOpenException>(() => db.GetTextCommand());

                var reopened = new TestDatabase(file);
                reopened.Open();
                // The first step was kept, so each step is committed on its own and the failure
                // undoes only the broken one.
                Assert.Equal(new SchemaVersion(1, 1), reopened.GetSchemaVersion());
                reopened.Dispose();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            // An in-memory database lives only while this connection stays open.
            var db = new TestDatabase(":memory:");
            db.Open();
            db.LoadSchema(new[] { "CREATE TABLE t (v INTEGER);" });
            Action<int> insert = v => { using (var c = db.GetTextCommand()) { c.CommandText = "INSERT INTO t VALUES (" + v + ");"; c.ExecuteNonQuery(); } };

            db.ExecuteInTransaction(() => insert(1));
            // The failing action's exception reaches the caller unchanged after its insert is
            // rolled back, so the sum counts only the committed 1. SQLite returns integer sums as
            // a long.
            Assert.Throws<InvalidOperationException>(() => db.ExecuteInTransaction(() => { insert(2); throw new InvalidOperationException(); }));

            using (var c = db.GetTextCommand())
            {
                c.CommandText = "SELECT SUM(v) FROM t;";
                Assert.Equal(1L, c.ExecuteScalar());
            }

            db.Dispose();
        }

        [Fact]
        public void SchemaUpdateListRoundTripsThroughXml()
        {
            var stream = new MemoryStream();
            SchemaUpdateList.Serialize(stream, Updates());
            stream.Position = 0;

            // The path from 1.0 lists the steps in order, so their end versions run 1.1 and then
            // 1.2.
            var path = SchemaUpdateList.Deserialize(stream).GetUpdatePath(new SchemaVersion(1, 0));

            Assert.Equal(new[] { new SchemaVersion(1, 1), new SchemaVersion(1, 2) }, new[] { path[0].PostUpdateVersion, path[1].PostUpdateVersion });
        }

        [Fact]
        public void KeyValueStoreKeepsValuesAcrossReopen()
        {
            string file = TestDatabase.NewFile();
            try
            {
                var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(file);
                db.Open();
                var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                db.KeyValueStore.Set("name", "Track 1", KeyValueStubs.StringIn);
                // A second Set on the same key replaces the value.
                db.KeyValueStore.Set("name", "Track 2", KeyValueStubs.StringIn);
                db.KeyValueStore.Set("when", when, KeyValueStubs.DateTimeIn);
                db.KeyValueStore.Set("elapsed", TimeSpan.FromMinutes(90), KeyValueStubs.TimeSpanIn);
                db.KeyValueStore.Set("gone", (double?)1.5, KeyValueStubs.NullableDoubleIn);
                // The removed key is gone after reopening, so its TryGet below returns false.
                db.KeyValueStore.Remove("gone");
                db.Close();
                db.Open();

                string name;
                DateTime read;
                TimeSpan elapsed;
                double? gone;
                Assert.True(db.KeyValueStore.TryGet("name", KeyValueStubs.StringOut, out name));
                Assert.Equal("Track 2", name);
                Assert.True(db.KeyValueStore.TryGet("when", KeyValueStubs.DateTimeOut, out read));
                // The read value is converted to UTC before the comparison, since the store may
                // return it as local time.
                Assert.Equal(when, read.ToUniversalTime());
                Assert.True(db.KeyValueStore.TryGet("elapsed", KeyValueStubs.TimeSpanOut, out elapsed));
                Assert.Equal(TimeSpan.FromMinutes(90), elapsed);
                Assert.False(db.KeyValueStore.TryGet("gone", KeyValueStubs.NullableDoubleOut, out gone));
                // An empty key is rejected with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => db.KeyValueStore.Set("", 1, KeyValueStubs.IntIn));
                db.Dispose();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RecordsReadNullSafely()
        {
            var db = new TestDatabase(":memory:");
            db.Open();
            using (var c = db.GetTextCommand())
            {
                c.CommandText = "SELECT NULL AS n, 5 AS i, 'x' AS s, 2.5 AS d;";
                using (var reader = c.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Column 0 is NULL, so the nullable and string getters give null while
                    // GetDouble falls back to 0.
                    Assert.Null(DbDataHandler.GetNullableDouble(0, reader));
                    Assert.Equal(0d, DbDataHandler.GetDouble(0, reader));
                    Assert.Null(DbDataHandler.GetString(0, reader));
                    Assert.Equal(2.5, DbDataHandler.GetNullableDouble(3, reader));
                    Assert.Equal("x", DbDataHandler.TryGetString("s", reader));
                    // Looking up a column by a missing name gives null instead of throwing, and
                    // TryGetOrdinal returns false with an ordinal of -1.
                    Assert.Null(DbDataHandler.TryGetString("missing", reader));
                    int ordinal;
                    Assert.False(reader.TryGetOrdinal("missing", out ordinal));
                    Assert.Equal(-1, ordinal);
                }
            }

            // UnwrapNullable passes null through and yields the value otherwise.
            Assert.Null(((double?)null).UnwrapNullable());
            Assert.Equal(3, ((int?)3).UnwrapNullable());
            db.Dispose();
        }
    }
}
