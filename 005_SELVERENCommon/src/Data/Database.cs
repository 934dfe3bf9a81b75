/*
 * Defines the lifecycle and schema-upgrade flow that concrete databases share. Open and Close wrap
 * the engine-specific steps and raise events, and Update walks an upgrade path chosen from the
 * current schema version. Each step loads its SQL, runs an optional finalizer against this
 * database, then records the new version, stopping once a requested maximum is reached. Any
 * failure during an upgrade disposes the database and is rethrown as SqlCeSchemaUpdateException.
 * Disposal releases the key-value store if it is disposable, then closes the database.
 */
using System;
using System.Collections.Generic;

using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SqlCe;
using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data
{
    public abstract class Database : Disposable
    {
        public virtual IKeyValueStore KeyValueStore
        {
            get; 
            
            
            protected set;
        }

        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler Opened = delegate { };
        public event EventHandler Closed = delegate { };

        public event EventHandler<EventArgs> RecordDeleted = delegate { };
        public event EventHandler<EventArgs> RecordUpdated = delegate { };
        public event EventHandler<EventArgs> UpgradeCompleted = delegate { };

        public bool CanUpdate()
        {
            // True when at least one upgrade step applies to the current schema version.
            return GetUpdatePath().Count > 0;
        }

        public virtual void Close()
        {
            CloseDatabase();
            RaiseClosed();
        }

        public ProjectVersionInfo GetProjectVersionInfo()
        {
            return new ProjectVersionInfo { ProjectVersion = GetSchemaVersion(), ProvisionedVersion = GetProvisionedSchemaVersion() };
        }

        public void Open()
        {
            OpenDatabase();
            RaiseOpened();
        }

        public void Update(SchemaVersion maxVersionToUpdateTo)
        {
            UpdateSchema(maxVersionToUpdateTo);
        }

        public void Update()
        {
            UpdateSchema(null);
        }

        public abstract void Compact();
        public abstract void ExecuteInTransaction(Action action);
        public abstract SchemaVersion GetProvisionedSchemaVersion();
        public abstract SchemaVersion GetSchemaVersion();
        public abstract bool HasTable(string tableName);
        public abstract void LoadSchema(IList<string> schemaSqlQueries);
        public abstract void SetProvisionedSchemaVersion(SchemaVersion schemaVersion);
        protected abstract void CloseDatabase();
        protected abstract SchemaUpdateList GetAvailableUpdates();
        protected abstract void OpenDatabase();
        protected abstract void SetSchemaVersion(SchemaVersion schemaVersion);

        protected virtual void RaiseRecordDeleted()
        {
            RecordDeleted(this, EventArgs.Empty);
        }

        protected virtual void RaiseRecordUpdated()
        {
            RecordUpdated(this, EventArgs.Empty);
        }

        protected virtual void RaiseUpgradeCompleted()
        {
            UpgradeCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// The key-value store is disposed before the database is closed, and Close also raises
        /// Closed.
        /// </summary>
        protected override void DisposeManagedFields()
        {
            (KeyValueStore as IDisposable)?.Dispose();

            Close();

            base.DisposeManagedFields();
        }

        private IList<SchemaUpdate> GetUpdatePath()
        {
            // A database that reports no schema version is treated as version 1.0 when the path is
            // chosen.
            SchemaVersion currentVersion = GetSchemaVersion() ?? new SchemaVersion(1, 0);
            SchemaUpdateList availableUpdates = GetAvailableUpdates();

            // With no upgrade list the path is empty, so CanUpdate returns false.
            if (availableUpdates == null)
            {
                return new List<SchemaUpdate>();
            }

            var updatePath = availableUpdates.GetUpdatePath(currentVersion);

            return updatePath;
        }

        private void RaiseClosed()
        {
            Closed(this, EventArgs.Empty);
        }

        private void RaiseOpened()
        {
            Opened(this, EventArgs.Empty);
        }

        private void UpdateSchema(SchemaVersion maxVersionToUpdateTo)
        {
            IList<SchemaUpdate> updatePath = GetUpdatePath();

            // With no limit, the target is the last step's version. An empty path leaves no
            // target, and no step runs.
            if (maxVersionToUpdateTo == null && updatePath.Count > 0)
            {
                maxVersionToUpdateTo = updatePath[updatePath.Count - 1].PostUpdateVersion;
            }

            try
            {
                foreach (SchemaUpdate update in updatePath)
                {
                    IList<string> schema = update.GetSchema();
                    LoadSchema(schema);

                    IPostSchemaUpdateFinalizer finalizer = update.GetPostSchemaUpdateFinalizer();
                    finalizer?.FinalizeSchemaUpdate(this);

                    // The version is recorded only after the schema and the finalizer succeed, so
                    // a failing step leaves the previous version in place.
                    SetSchemaVersion(update.PostUpdateVersion);

                    // Steps after the one that reaches the requested version are not applied; if
                    // no step matches, the whole path runs.
                    if (update.PostUpdateVersion == maxVersionToUpdateTo)
                    {
                        break;
                    }
                }

                // Raised directly rather than through RaiseUpgradeCompleted, so an override of
                // that method does not run here.
                UpgradeCompleted(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // On failure this database is disposed, which releases the key-value store and
                // closes it, before the error is wrapped.
                Dispose();

                throw new SqlCeSchemaUpdateException("The update failed.", exception);
            }
        }
    }
}
