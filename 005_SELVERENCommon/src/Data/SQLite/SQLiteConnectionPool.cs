/*
 * Hands each thread its own open SQLite connection, created on that thread's first request and
 * reused afterwards, with one lock guarding the shared connection map. A connection found closed
 * is reopened on the next request. The LoadExtensions hook runs after every open so a subclass can
 * prepare the connection. Dispose disposes every stored connection and marks the pool unusable,
 * after which Connection throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;

namespace SELVEREN.Common.Data.SQLite {
    public class SQLiteConnectionPool : IDisposable {
        /// <summary>
        /// Keyed by managed thread id, so it holds at most one connection per thread; set to null
        /// on dispose.
        /// </summary>
        private Dictionary<int, SQLiteConnection> _connections;
        private readonly object _connectionsPadlock = new object();

        public SQLiteConnectionPool(string connectionString) {
            _connections = new Dictionary<int, SQLiteConnection>();

            ConnectionString = connectionString;
        }

        public SQLiteConnection Connection {
            get {
                lock (_connectionsPadlock) {
                    if (IsDisposed) {
                        throw new ObjectDisposedException("The connection pool has been disposed.");
                    }

                    // Thread 5 always gets back the connection it created on its first call,
                    // because the managed thread id is the only key.
                    int currentThreadId = Thread.CurrentThread.ManagedThreadId;
                    SQLiteConnection connection;

                    if (_connections.ContainsKey(currentThreadId)) {
                        connection = _connections[currentThreadId];

                        if (connection.State != System.Data.ConnectionState.Open) {
                            connection.Trace += SqlTrace;
                            connection.Open();
                            LoadExtensions(connection);
                        }
                    } else {
                        connection = new SQLiteConnection(ConnectionString);
                        connection.Trace += SqlTrace;
                        connection.Open();
                        LoadExtensions(connection);

                        // Stored only after Open and LoadExtensions succeed; if either throws,
                        // nothing is kept and the next call on this thread tries again.
                        _connections.Add(currentThreadId, connection);
                    }

                    return connection;
                }
            }
        }

        private void SqlTrace(object sender, TraceEventArgs e) {
        }

        public string ConnectionString { get; private set; }

        public bool IsDisposed { get; private set; }

        public void Dispose() {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing) {
            lock (_connectionsPadlock) {
                if (disposing && IsDisposed == false) {
                    foreach (KeyValuePair<int, SQLiteConnection> kvp in _connections) {
                        if (kvp.Value != null) {
                            SQLiteConnection connection = kvp.Value;

                            connection.Trace -= SqlTrace;
                            connection.Dispose();
                        }
                    }

                    _connections = null;
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Empty by default; override to set up a freshly opened connection. It runs while the pool
        /// lock is held.
        /// </summary>
        protected virtual void LoadExtensions(SQLiteConnection connection) {
        }
    }
}
