/*
 * A SQLite database for tests that keeps its schema version as two integers, "Major" and "Minor",
 * in the key-value store. It hands back whatever update list a test assigns to Updates. The
 * provisioned version is fixed at 1.0, and setting it does nothing. NewFile builds a random
 * database path under the temp folder.
 */
extern alias lib;
using System.IO;
using lib::SELVEREN.Common.Data;
using lib::SELVEREN.Common.Data.Schema;
using lib::SELVEREN.Common.Data.SQLite;

namespace SELVEREN.Tests.Part005
{
    // A SQLite database as a program derives one: it keeps its schema version in its key-value store.
    public class TestDatabase : SQLiteDatabase
    {
        public TestDatabase(string fileName) : base(fileName) { }

        public SchemaUpdateList Updates { get; set; }

        public static string NewFile() => Path.Combine(Path.GetTempPath(), "p005-" + Path.GetRandomFileName() + ".db");

        public override SchemaVersion GetSchemaVersion()
        {
            int major, minor;
            // The && short-circuits, so Minor is read only after Major was found. If either read
            // fails, the result is null instead of a partial version.
            return KeyValueStore.TryGet("Major", KeyValueStubs.IntOut, out major) && KeyValueStore.TryGet("Minor", KeyValueStubs.IntOut, out minor)
                ? new SchemaVersion(major, minor)
                : null;
        }

        protected override void SetSchemaVersion(SchemaVersion schemaVersion)
        {
            KeyValueStore.Set("Major", schemaVersion.Major, KeyValueStubs.IntIn);
            KeyValueStore.Set("Minor", schemaVersion.Minor, KeyValueStubs.IntIn);
        }

        public override SchemaVersion GetProvisionedSchemaVersion() => new SchemaVersion(1, 0);

        public override void SetProvisionedSchemaVersion(SchemaVersion schemaVersion) { }

        /// <summary>
        /// This is null until a test assigns Updates.
        /// </summary>
        protected override SchemaUpdateList GetAvailableUpdates() => Updates;
    }
}
