/*
 * Value-type token that reads its cancellation state from an optional CancellationTokenSource. A
 * token with no source, such as default or None, reports that it can't be cancelled and is not
 * cancelled, so ThrowIfCancellationRequested passes.
 */
namespace System.Threading
{
    public struct CancellationToken : IDisposable
    {
        private CancellationTokenSource _source;

        public CancellationToken(bool cancelled)
            : this()
        {
            _source = new CancellationTokenSource(this, cancelled);
        }

        internal CancellationToken(CancellationTokenSource source)
        {
            _source = source;
        }

        public static CancellationToken None
        {
            get { return new CancellationToken(); }
        }

        public bool CanBeCancelled
        {
            get { return _source != null && _source.CanBeCancelled; }
        }

        public bool IsCancellationRequested
        {
            get { return _source != null && _source.IsCancellationRequested; }
        }

        public WaitHandle WaitHandle
        {
            get
            {
                // Without a source, one is created on demand here from the current cancelled
                // state. That state is false at this point, since a missing source reports not
                // cancelled.
                if (_source == null)
                {
                    _source = new CancellationTokenSource(this, IsCancellationRequested);
                }

                return _source.WaitHandle;
            }
        }

        public void ThrowIfCancellationRequested()
        {
            if (IsCancellationRequested)
            {
                throw new OperationCanceledException(this);
            }
        }

        public void Dispose()
        {
            if (_source != null)
                _source.Dispose();
        }
    }
}
