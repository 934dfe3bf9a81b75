/*
 * Runs queued tasks on one thread that the constructor creates and starts. QueueTask adds a task
 * under the lock and sets a manual-reset event. The thread waits on that event, then takes tasks
 * one at a time until the queue is empty. Dispose sets a stop flag, wakes the thread, clears the
 * queue and joins it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.CFX {
    public class DedicatedTaskScheduler : TaskScheduler {
        /// <summary>
        /// Set whenever the queue holds work; it is reset only inside the lock after an empty
        /// check, so an Enqueue followed by Set cannot be missed.
        /// </summary>
        private readonly ManualResetEvent _taskEvent = new ManualResetEvent(false);
        private readonly Queue<Task> _tasks = new Queue<Task>();
        private readonly object _tasksLock = new object();
        private bool _disposed;
        private bool _stop;
        private Thread _thread;

        public DedicatedTaskScheduler(ThreadPriority threadPriority, bool background, string threadName) {
            _thread = new Thread(() => {
                while (!_stop) {
                    _taskEvent.WaitOne();
                    // Dispose sets the event to wake this wait, so the flag is checked again
                    // before the queue is read.
                    if (_stop) return;
                    Task task;
                    lock (_tasksLock) {
                        if (_tasks.Count > 0) {
                            task = _tasks.Dequeue();
                        } else {
                            task = null;
                            _taskEvent.Reset();
                        }
                    }
                    // Drains the queue without waiting on the event between tasks; the stop flag
                    // is checked after each task, so Dispose takes effect once the running task
                    // returns.
                    while (task != null && !_stop) {
                        TryExecuteTask(task);
                        lock (_tasksLock) {
                            if (_tasks.Count > 0) {
                                task = _tasks.Dequeue();
                            } else {
                                task = null;
                                _taskEvent.Reset();
                            }
                        }
                    }
                }
            }){Name = threadName, IsBackground = background, Priority = threadPriority};
            _thread.Start();
        }

        public DedicatedTaskScheduler() : this(ThreadPriority.Normal, true, string.Empty) {
        }
        public override int MaximumConcurrencyLevel { get { return 1; } }
        /// <summary>
        /// Returns zero once Dispose has cleared the thread.
        /// </summary>
        public int ThreadId { get { return _thread != null ? _thread.ManagedThreadId : 0; } }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (!_disposed) {
                    if (_thread != null) {
                        _stop = true;
                        lock (_tasksLock) {
                            _taskEvent.Set();
                            _tasks.Clear();
                        }
                        // Waits until the loop sees the stop flag and exits.
                        _thread.Join();
                        _thread = null;
                    }
                    _taskEvent.Close();
                    _disposed = true;
                }
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks() {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            return _tasks.ToArray();
        }

        protected override void QueueTask(Task task) {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            lock (_tasksLock) {
                _tasks.Enqueue(task);
                _taskEvent.Set();
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            // Refuses to run a task inline on any other thread, so every task runs on the
            // dedicated thread.
            if (Thread.CurrentThread != _thread) return false;
            return TryExecuteTask(task);
        }
    }
}
