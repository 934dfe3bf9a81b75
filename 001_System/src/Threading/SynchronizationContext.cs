/*
 * Lets each thread register its own context in a shared map keyed by managed thread id, with a
 * shared Default returned for threads that have none. Post and Send both wrap the callback so that
 * it marks the context busy, reports any exception through SynchronizationFailure, and rethrows
 * unless a handler set Handled. Post then queues the wrapper on the thread pool, while Send runs
 * it on the calling thread. Derived contexts change where callbacks run by overriding InternalPost
 * and InternalSend.
 */
using System.Collections.Generic;

namespace System.Threading
{
    public class SynchronizationContext
    {
        internal static SynchronizationContext Default = new SynchronizationContext();

        private static readonly object ContextLock = new object();

        private static readonly Dictionary<Int32, SynchronizationContext> ThreadContexts =
            new Dictionary<Int32, SynchronizationContext>();

        /// <summary>
        /// Records the thread that constructed the instance, which need not be the thread it is
        /// later registered for.
        /// </summary>
        internal readonly int ThreadId;


        public SynchronizationContext()
        {
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }


        internal event EventHandler<DispatcherUnhandledExceptionEventArgs> SynchronizationFailure;


        private void RaiseInvokeFailed(DispatcherUnhandledExceptionEventArgs args)
        {
            var handler = SynchronizationFailure;

            if (handler != null)
                handler(this, args);
        }


        public static SynchronizationContext Current
        {
            get
            {
                Int32 threadId;
                SynchronizationContext ctx;

                lock (ContextLock)
                {
                    threadId = Thread.CurrentThread.ManagedThreadId;

                    ThreadContexts.TryGetValue(threadId, out ctx);

                    // A thread with no entry, or with a null entry, gets the shared Default
                    // instance.
                    return ctx ?? Default;
                }
            }
        }

        /// <summary>
        /// Is this context instance currently running a callback?
        /// </summary>
        public Boolean Syncronizing
        {
            get { return Interlocked.CompareExchange(ref operationCount, 0, 0) > 0; }
        }

        private int operationCount;

        public static void SetSynchronizationContext(SynchronizationContext context)
        {
            Int32 threadId;

            lock (ContextLock)
            {
                threadId = Thread.CurrentThread.ManagedThreadId;

                ThreadContexts.Override(threadId, context);
            }
        }
 
        public virtual void OperationCompleted()
        {
            Interlocked.Decrement(ref operationCount);
        }

        public virtual void OperationStarted()
        {
            Interlocked.Increment(ref operationCount);
        }

        public void Post(SendOrPostCallback callback, Object state)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            InternalPost(GetWrapper(callback), state);
        }

        private SendOrPostCallback GetWrapper(SendOrPostCallback callback)
        {
            SendOrPostCallback wrapper = s =>
            {
                try
                {
                    OperationStarted();

                    callback(s);
                }
                catch (Exception ex)
                {
                    DispatcherUnhandledExceptionEventArgs args = new DispatcherUnhandledExceptionEventArgs(null, ex);

                    RaiseInvokeFailed(args);

                    // A bare throw keeps the original stack trace. With Post, this rethrow happens
                    // on the thread-pool thread, not on the thread that posted.
                    if (!args.Handled)
                        throw;
                }
                finally
                {
                    // Runs on success and failure alike, so this callback's share of Syncronizing
                    // is released even when the callback throws or the rethrow escapes.
                    OperationCompleted();
                }
            };

            return wrapper;
        }

        protected virtual void InternalPost(SendOrPostCallback callback, Object state)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(callback), state);
        }


        public void Send(SendOrPostCallback callback, Object state)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            InternalSend(GetWrapper(callback), state);
        }

        protected virtual void InternalSend(SendOrPostCallback callback, Object state)
        {
            callback(state);
        }
    }
}
