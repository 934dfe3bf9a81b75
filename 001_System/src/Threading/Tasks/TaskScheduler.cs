/*
 * Base for schedulers: subclasses choose between running a task inline and queueing it, and call
 * TryExecuteTask when they run it. ExecuteOrQueueTask is the entry Task.Start uses. It records the
 * scheduler on the task before anything runs. TryExecuteTask marks the task as current on the
 * executing thread, runs it, settles its final status and exception, completes it and disposes it,
 * then restores the thread's previous current task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public abstract class TaskScheduler
    {
        /// <summary>
        /// A single shared thread-pool scheduler used by Start, Run and Delay.
        /// </summary>
        public static readonly TaskScheduler Default = new ThreadPoolTaskScheduler();

        private static int _idCounter = 0;
        public abstract int MaximumConcurrencyLevel { get; }

        /// <summary>
        /// Returns the scheduler of the task executing on this thread, or Default when none is.
        /// </summary>
        public static TaskScheduler Current
        {
            get
            {
                Task task = Task.Current;
                if (task == null)
                {
                    return Default;
                }

                return task.Scheduler;
            }
        }

        private int _id;

        public int Id
        {
            get {
                // The Id is assigned lazily from a global counter, skipping 0 because 0 means
                // unassigned. The compare-exchange makes concurrent first reads agree.
                if (_id == 0)
                {
                    int newId;
                    do
                    {
                        newId = System.Threading.Interlocked.Increment(ref _idCounter);
                    } while (newId == 0);
                    Interlocked.CompareExchange(ref _id, newId, 0);
                }
                return _id;
            }
        }

        public static TaskScheduler FromCurrentSynchronizationContext()
        {
            return new SynchronizationContextTaskScheduler();
        }

        internal void ExecuteOrQueueTask(Task task)
        {
            // Set before any inline attempt, so inline checks and continuations can see the
            // scheduler.
            task.Scheduler = this;
            if (!TryExecuteTaskInline(task, false))
            {
                QueueTask(task);
            }
        }

        protected bool TryExecuteTask(Task task)
        {
            bool result = false;
            Exception ex = null;
            var previous = Task.Current;
            try
            {
                // While the task runs, Task.Current, child attachment and TaskScheduler.Current
                // see this task. The previous entry is restored afterwards, which supports nested
                // inline runs.
                lock (Task.InternalCurrentTasks)
                    Task.InternalCurrentTasks.Override(Thread.CurrentThread.ManagedThreadId, task);
                result = task.Execute();
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // A false return without an exception means another path already ran or claimed
                // the task, so it is left alone.
                if (result || ex != null)
                {
                    if (ex != null)
                    {
                        task.AddException(ex);
                        if (task.Parent != null)
                        {
                            task.Parent.AddException(ex);
                        }
                    }
                    if (task._exception != null && task.Status != TaskStatus.Faulted)
                    {
                        task.Status = TaskStatus.Faulted;
                    }
                    // This covers a normal run. A status that was already changed, such as by
                    // cancellation, is kept.
                    if (task.Status == TaskStatus.Running)
                    {
                        task.Status = TaskStatus.RanToCompletion;
                    }
                    task.TryCompleteTask();
                    task.Dispose();
                }
                lock (Task.InternalCurrentTasks)
                    if (previous != null)
                        Task.InternalCurrentTasks.Override(Thread.CurrentThread.ManagedThreadId, previous);
                    else
                        Task.InternalCurrentTasks.TryRemove(Thread.CurrentThread.ManagedThreadId);
            }
            return result;
        }

        protected abstract void QueueTask(Task task);
        protected abstract IEnumerable<Task> GetScheduledTasks();
        protected abstract bool TryExecuteTaskInline(Task task, bool taskWasPreviuslyQueued);
    }
}
