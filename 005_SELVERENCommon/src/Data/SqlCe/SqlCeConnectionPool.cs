/*
 * Gives each thread its own SqlCeConnection, opened on first request and reopened if found closed,
 * with one lock over the shared connection and transaction maps. Open failures are mapped to typed
 * DatabaseExceptions. A file-sharing failure makes the pool close every open connection it holds
 * and retry the open; any other mapped error is thrown. BeginTransaction and CommitTransaction
 * track at most one transaction per thread on that thread's connection, so the commit must come
 * from the thread that began it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data.SqlCe {
    public class SqlCeConnectionPool : IDisposable {
        private readonly object _connectionsPadlock = new object();
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();
        private Dictionary<int, SqlCeConnection> _connections;
        /// <summary>
        /// Holds at most one pending transaction per thread id; an entry lives from
        /// BeginTransaction until CommitTransaction removes it.
        /// </summary>
        private Dictionary<int, SqlCeTransaction> _transactions;

        public SqlCeConnectionPool(string connectionString) {
            _connections = new Dictionary<int, SqlCeConnection>();
            _transactions = new Dictionary<int, SqlCeTransaction>();

            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public bool IsDisposed { get; private set; }

        public SqlCeConnection Connection {
            get {
                lock (_connectionsPadlock) {
                    if (IsDisposed) {
                        throw new InvalidOperationException("The connection pool has been disposed");
                    }

                    int currentThreadId = Thread.CurrentThread.ManagedThreadId;
                    SqlCeConnection connection;

                    if (_connections.ContainsKey(currentThreadId)) {
                        connection = _connections[currentThreadId];

                        if (connection.State != ConnectionState.Open) {
                            try {
                                connection.Open();
                            } catch (SqlCeException ex) {
                                // Mapping the SqlCeException to a DatabaseException lets the
                                // file-sharing case be told apart from every other failure, which
                                // is rethrown as the mapped type.
                                DatabaseException databaseException = _errorHandler.GetDatabaseException(ex);

                                if (databaseException is DatabaseFileSharingException) {
                                    OpenExclusiveConnection(connection);
                                } else {
                                    throw databaseException;
                                }
                            }
                        }
                    } else {
                        connection = new SqlCeConnection(ConnectionString);

                        try {
                            connection.Open();
                        } catch (SqlCeException ex) {
                            DatabaseException databaseException = _errorHandler.GetDatabaseException(ex);

                            if (databaseException is DatabaseFileSharingException) {
                                OpenExclusiveConnection(connection);
                            } else {
                                connection.Dispose();
                                throw databaseException;
                            }
                        }

                        // Added only once the connection is open; a failed open leaves no entry,
                        // so the next call on this thread starts over with a new connection.
                        _connections.Add(currentThreadId, connection);
                    }

                    return connection;
                }
            }
        }

        /// <summary>
        /// Closes every open connection in the pool, those of other threads included, then opens
        /// the given one. It runs under the lock taken by Connection. The closed connections stay
        /// in the map and are reopened by the next Connection call on their own thread.
        /// </summary>
        private void OpenExclusiveConnection(SqlCeConnection connection) {
            foreach (KeyValuePair<int, SqlCeConnection> kvp in _connections) {
                if (kvp.Value.State == ConnectionState.Open) {
                    kvp.Value.Close();
                }
            }

            connection.Open();
        }

        public void BeginTransaction() {
            lock (_connectionsPadlock) {
                // A second BeginTransaction on the same thread is ignored, so calls do not nest:
                // the first commit ends the only transaction.
                if (_transactions.ContainsKey(Thread.CurrentThread.ManagedThreadId)) {
                    return;
                }

                // Connection takes the same lock again, which a Monitor allows on the owning
                // thread, and opens the connection first if needed.
                SqlCeTransaction transaction = Connection.BeginTransaction();
                _transactions.Add(Thread.CurrentThread.ManagedThreadId, transaction);
            }
        }

        public void CommitTransaction() {
            SqlCeTransaction transaction;

            lock (_connectionsPadlock) {
                if (!_transactions.ContainsKey(Thread.CurrentThread.ManagedThreadId)) {
                    return;
                }

                transaction = _transactions[Thread.CurrentThread.ManagedThreadId];
                // The entry is removed under the lock and committed outside it, so a slow commit
                // does not hold up other threads; with no entry the call does nothing.
                _transactions.Remove(Thread.CurrentThread.ManagedThreadId);
            }

            transaction.Commit();
        }

        public void Dispose() {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing) {
            lock (_connectionsPadlock) {
                if (disposing && IsDisposed == false) {
                    foreach (KeyValuePair<int, SqlCeConnection> kvp in _connections) {
                        if (kvp.Value != null) {
                            SqlCeConnection connection = kvp.Value;
                            connection.Dispose();
                        }
                    }

                    _connections = null;
                    IsDisposed = true;
                }
            }
        }
    }
}
