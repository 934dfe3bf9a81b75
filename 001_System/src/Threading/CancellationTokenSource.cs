/*
 * Tracks cancellation and disposal as two interlocked integer flags and exposes a lazily created
 * manual-reset event. The event is signalled on cancel or on dispose. Cancellation comes from
 * Cancel or, when a delay is given, from a one-shot timer; both set the flag, stop the timer and
 * signal the event if it exists. A shared lock guards event creation and signalling, so an event
 * created while cancellation is under way starts signalled instead of missing the set. The
 * internal constructor binds to an existing token and is either already cancelled or never
 * cancellable.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
namespace System.Threading
{
    public class CancellationTokenSource : IDisposable
    {
        private const Int32 CancellationRequested = 1;
        private const Int32 Disposed = 1;

        private readonly Object     _handleLock     = new object();
        private readonly Timer      _timer;
        private readonly Lazy<ManualResetEvent> _waitHandle;
        private          Int32      _cancelled;
        private          Int32      _disposed;

        public CancellationTokenSource()
        {
            Token           = new CancellationToken(this);
            CanBeCancelled  = true;
            _waitHandle     = new Lazy<ManualResetEvent>(() =>
            {
                lock (_handleLock)
                {
                    // Created under the lock, already signalled if cancellation or disposal
                    // happened first, so a waiter never misses an earlier set.
                    return new ManualResetEvent(IsCancellationRequested || IsDisposed);
                }
            });
        }

        public CancellationTokenSource(TimeSpan cancelDelay) 
            : this()
        {
            // A period of -1 ms turns off repeating, so the timer fires once after cancelDelay.
            _timer = new Timer(WhenCancelTimerTicks, null, cancelDelay, new TimeSpan(0, 0, 0, 0, -1));
        }

        public CancellationTokenSource(Int32 cancelDelay) 
            : this(TimeSpan.FromMilliseconds(cancelDelay))
        {
        }

        internal CancellationTokenSource(CancellationToken token, Boolean cancelled)
        {
            Token = token;
            if (cancelled)
            {
                CanBeCancelled = true;
                // The flag is set at construction, so the event starts signalled whenever it is
                // first created.
                Interlocked.Exchange(ref _cancelled, CancellationRequested);
            }
            else
            {
                // A source that cannot be cancelled ignores Cancel and timer ticks.
                CanBeCancelled = false;
            }
            _waitHandle = new Lazy<ManualResetEvent>(() =>
            {
                lock (_handleLock)
                {
                    return new ManualResetEvent(IsCancellationRequested || IsDisposed);
                }
            });
        }

        public Boolean IsCancellationRequested
        {
            // CompareExchange with equal value and comparand reads the flag atomically without
            // changing it.
            get { return Interlocked.CompareExchange(ref _cancelled, CancellationRequested, CancellationRequested) == CancellationRequested; }
        }

        public CancellationToken Token { get; private set; }
        internal Boolean CanBeCancelled { get; private set; }

        internal Boolean IsDisposed
        {
            get { return Interlocked.CompareExchange(ref _disposed, Disposed, Disposed) == Disposed; }
        }

        internal WaitHandle WaitHandle
        {
            get
            {
                // Holding the lock here orders lazy creation against Dispose and
                // RequestCancellation, which test IsValueCreated under the same lock.
                lock (_handleLock)
                {
                    return _waitHandle.Value;
                }
            }
        }

        public void Cancel()
        {
            RequestCancellation();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Nothing is released when disposing is false.
            if (disposing)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                lock (_handleLock)
                {
                    // Only an event that already exists is signalled and closed; reading Value
                    // otherwise would create one.
                    if (_waitHandle.IsValueCreated)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        _waitHandle.Value.Set();
                        _waitHandle.Value.Close();
                    }
                    // The disposed flag is set inside the lock, so an event created afterwards
                    // starts signalled.
                    Interlocked.Exchange(ref _disposed, Disposed);
                }
            }
        }

        private void RequestCancellation()
        {
            if (CanBeCancelled && !IsCancellationRequested)
            {
                Interlocked.Exchange(ref _cancelled, CancellationRequested);
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                lock (_handleLock)
                {
                    // A disposed event is already closed, so it is not set again.
                    if (_waitHandle.IsValueCreated && !IsDisposed)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        _waitHandle.Value.Set();
                    }
                }
            }
        }

        private void WhenCancelTimerTicks(Object state)
        {
            // Timer callback; it takes the same path as Cancel.
            RequestCancellation();
        }
    }
}
