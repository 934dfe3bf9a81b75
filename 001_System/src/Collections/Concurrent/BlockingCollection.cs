using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using JetBrains.Annotations;

namespace System.Collections.Concurrent
{
    /// <summary>Provides a blocking collection for producer-consumer scenarios.</summary>
    /// <typeparam name="T">Specifies the type of data contained in the collection.</typeparam>
    /// <remarks>Supports only up to <see cref="int.MaxValue"/> items.</remarks>
    [PublicAPI]
    public class BlockingCollection<T> : IEnumerable<T>, ICollection, IDisposable
    {
        private readonly int _boundedCapacity;
        private readonly IProducerConsumerCollection<T> _collection;
        private readonly object _addLock = new object();
        private readonly object _consumingEventLock = new object();
        private readonly List<AutoResetEvent> _consumingEvents = new List<AutoResetEvent>();
        private readonly ManualResetEvent _completedAddingEvent = new ManualResetEvent(false);
        private int _completeAdding;
        private int _disposed;

        /// <summary>Constructs a BlockingCollection with internal default queue.</summary>
        public BlockingCollection()
        {
            _collection = new ConcurrentQueue<T>();
        }

        /// <summary>Constructs a BlockingCollection with internal default queue.</summary>
        /// <param name="boundedCapacity">The bounded size of the collection.</param>
        public BlockingCollection(int boundedCapacity)
        {
            _boundedCapacity = boundedCapacity;
            _collection = new ConcurrentQueue<T>();
        }

        /// <summary>
        ///     Constructs a BlockingCollection with an external data collection as the underlying data storage.
        /// </summary>
        /// <param name="collection">
        ///     An external data collection specified as an IProducerConsumerCollection.
        /// </param>
        public BlockingCollection([NotNull] IProducerConsumerCollection<T> collection)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            Contract.EndContractBlock();

            _collection = collection;
        }

        /// <summary>
        ///     Constructs a BlockingCollection with an external data collection as the underlying data storage.
        /// </summary>
        /// <param name="collection">
        ///     An external data collection specified as an IProducerConsumerCollection.
        /// </param>
        /// <param name="boundedCapacity">The bounded size of the collection.</param>
        public BlockingCollection([NotNull] IProducerConsumerCollection<T> collection, int boundedCapacity)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            Contract.EndContractBlock();

            _collection = collection;
            _boundedCapacity = boundedCapacity;
        }

        /// <summary>
        ///     Gets the number of items contained in the BlockingCollection.
        /// </summary>
        public int Count
        {
            get { return _collection.Count; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is synchronized (thread-safe).
        /// </summary>
        public bool IsSynchronized
        {
            get { return _collection.IsSynchronized; }
        }

        /// <summary>
        ///     Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        public object SyncRoot
        {
            get { return _collection.SyncRoot; }
        }

        /// <summary>Adds the item to the <see cref="BlockingCollection[T]"/>.</summary>
        /// <param name="item">The item to be added to the collection. The value can be null.</param>
        public void Add(T item)
        {
            var done = false;
            while (!done)
            {
                ThrowIfDisposed();
                ThrowIfCompleteAdding();

                Monitor.Enter(_addLock);
                try
                {
                    if (_boundedCapacity == 0)
                        done = _collection.TryAdd(item);
                    else if (_collection.Count < _boundedCapacity)
                        done = _collection.TryAdd(item);
                }
                finally
                {
                    Monitor.Exit(_addLock);
                }

                if (!done)
                    Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            NotifyConsumingEvents();
        }

        /// <summary>Adds the item to the <see cref="BlockingCollection[T]"/>.</summary>
        /// <param name="item">The item to be added to the collection. The value can be null.</param>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        public void Add(T item, CancellationToken cancellationToken)
        {
            var done = false;
            while (!done && !cancellationToken.IsCancellationRequested)
            {
                ThrowIfDisposed();
                ThrowIfCompleteAdding();

                Monitor.Enter(_addLock);
                try
                {
                    if (_boundedCapacity == 0)
                        done = _collection.TryAdd(item);
                    else if (_collection.Count < _boundedCapacity)
                        done = _collection.TryAdd(item);
                }
                finally
                {
                    Monitor.Exit(_addLock);
                }

                if (!done)
                    Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            cancellationToken.ThrowIfCancellationRequested();
            NotifyConsumingEvents();
        }

        /// <summary>
        ///     Marks the <see cref="BlockingCollection[T]"/> instance as not accepting any more additions.
        /// </summary>
        public void CompleteAdding()
        {
            int originalAdding = Interlocked.Exchange(ref _completeAdding, 1);
            if (originalAdding == 0)
                _completedAddingEvent.Set();
        }

        /// <summary>
        ///     Copies the elements of the <see cref="BlockingCollection[T]"/> to an
        ///     <see cref="T:System.Array"/>, starting at a particular
        ///     <see cref="T:System.Array"/> index.
        /// </summary>
        /// <param name="array">
        ///     The one-dimensional <see cref="T:System.Array">Array</see> that is the
        ///     destination of the elements copied from the
        ///     <see cref="BlockingCollection[T]"/>. The <see cref="T:System.Array">Array</see> must
        ///     have zero-based indexing.
        /// </param>
        /// <param name="index">
        ///     The zero-based index in <i>array</i> at which copying begins.
        /// </param>
        public void CopyTo([NotNull] Array array, int index)
        {
            _collection.CopyTo(array, index);
        }

        /// <summary>Releases resources used by the <see cref="BlockingCollection[T]"/>.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Returns an enumerable that represents a consuming collection.
        /// </summary>
        /// <returns>
        ///     An enumerable that represents a consuming collection.  
        /// </returns>
        public IEnumerable<T> GetConsumingEnumerable()
        {
            return GetConsumingEnumerable(CancellationToken.None);
        }

        /// <summary>
        ///     Returns an enumerable that represents a consuming collection.
        /// </summary>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        /// <returns>
        ///     An enumerable that represents a consuming collection.
        /// </returns>
        [NotNull]
        public IEnumerable<T> GetConsumingEnumerable(CancellationToken cancellationToken)
        {
            var waitEvents = new WaitHandle[3];
            var consumingEvent = GetConsumingEvent();
            waitEvents[0] = consumingEvent;
            waitEvents[1] = _completedAddingEvent;
            waitEvents[2] = cancellationToken.WaitHandle;

            try
            {
                while (true)
                {
                    if (!_collection.TryTake(out var item))
                    {
                        if (IsCompleteAddingAndEmpty()) break;

                        WaitHandleEx.WaitAny(waitEvents);
                        ThrowIfDisposed();
                        cancellationToken.ThrowIfCancellationRequested();
                        continue;
                    }

                    ThrowIfDisposed();
                    cancellationToken.ThrowIfCancellationRequested();

                    yield return item;
                }
            }
            finally
            {
                RemoveConsumingEvent(consumingEvent);
            }
        }

        /// <summary>
        ///     Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        ///     An enumerator that iterates through the collection.
        /// </returns>
        [NotNull]
        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        ///     Removes an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <returns>
        ///     The item removed from the <see cref="BlockingCollection[T]"/>.
        /// </returns>
        public T Take()
        {
            T item;
            while (!_collection.TryTake(out item))
            {
                ThrowIfDisposed();
                if (IsCompleteAddingAndEmpty())
                    throw new InvalidOperationException("The collection is empty and has been marked as complete with regards to additions.");
                Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            return item;
        }

        /// <summary>
        ///     Removes an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        /// <returns>
        ///     The item removed from the <see cref="BlockingCollection[T]"/>.
        /// </returns>
        public T Take(CancellationToken cancellationToken)
        {
            var item = default(T);
            while (!cancellationToken.IsCancellationRequested && !_collection.TryTake(out item))
            {
                ThrowIfDisposed();
                if (IsCompleteAddingAndEmpty())
                    throw new InvalidOperationException("The collection is empty and has been marked as complete with regards to additions.");
                Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return item;
        }

        /// <summary>
        ///     Attempts to add the specified item to the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item to be added to the collection.</param>
        /// <returns>
        ///     True if the item could be added, otherwise false.
        /// </returns>
        public bool TryAdd([NotNull] T item)
        {
            ThrowIfDisposed();
            ThrowIfCompleteAdding();

            var done = false;
            Monitor.Enter(_addLock);
            try
            {
                if (_boundedCapacity == 0)
                    done = _collection.TryAdd(item);
                else if (_collection.Count < _boundedCapacity)
                    done = _collection.TryAdd(item);
            }
            finally
            {
                Monitor.Exit(_addLock);
            }

            if (done) NotifyConsumingEvents();
            return done;
        }

        /// <summary>
        ///     Attempts to add the specified item to the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item to be added to the collection.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <returns>
        ///     True if the item could be added, otherwise false.
        /// </returns>
        public bool TryAdd([NotNull] T item, int timeout)
        {
            var done = false;
            for (var spun = 0; !done && (spun == 0 || spun < timeout || timeout == Timeout.Infinite); spun += 20)
            {
                ThrowIfDisposed();
                ThrowIfCompleteAdding();

                Monitor.Enter(_addLock);
                try
                {
                    if (_boundedCapacity == 0) done = _collection.TryAdd(item);
                    if (_collection.Count < _boundedCapacity) done = _collection.TryAdd(item);
                }
                finally
                {
                    Monitor.Exit(_addLock);
                }

                Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            if (done) NotifyConsumingEvents();
            return done;
        }

        /// <summary>
        ///     Attempts to add the specified item to the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item to be added to the collection.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <returns>
        ///     True if the item could be added, otherwise false.
        /// </returns>
        public bool TryAdd([NotNull] T item, TimeSpan timeout)
        {
            return TryAdd(item, (int) Math.Ceiling(timeout.TotalMilliseconds));
        }

        /// <summary>
        ///     Attempts to add the specified item to the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item to be added to the <see cref="BlockingCollection[T]"/>.</param>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        /// <returns>
        ///     True if the item could be added, otherwise false.
        /// </returns>
        public bool TryAdd([NotNull] T item, CancellationToken cancellationToken)
        {
            var done = false;
            while (!done && !cancellationToken.IsCancellationRequested)
            {
                ThrowIfDisposed();
                ThrowIfCompleteAdding();

                Monitor.Enter(_addLock);
                try
                {
                    if (_boundedCapacity == 0)
                        done = _collection.TryAdd(item);
                    else if (_collection.Count < _boundedCapacity)
                        done = _collection.TryAdd(item);
                }
                finally
                {
                    Monitor.Exit(_addLock);
                }

                if (done) NotifyConsumingEvents();
            }

            cancellationToken.ThrowIfCancellationRequested();
            return done;
        }

        /// <summary>
        ///     Attempts to add the specified item to the BlockingCollection.
        /// </summary>
        /// <param name="item">The item to be added to the <see cref="BlockingCollection[T]"/>.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        /// <returns>
        ///     True if the item could be added, otherwise false.
        /// </returns>
        public bool TryAdd([NotNull] T item, int timeout, CancellationToken cancellationToken)
        {
            var done = false;
            for (var spun = 0; !cancellationToken.IsCancellationRequested && !done && (spun == 0 || spun < timeout || timeout == Timeout.Infinite); spun += 20)
            {
                ThrowIfDisposed();
                ThrowIfCompleteAdding();

                Monitor.Enter(_addLock);
                try
                {
                    if (_boundedCapacity == 0)
                        done = _collection.TryAdd(item);
                    else if (_collection.Count < _boundedCapacity)
                        done = _collection.TryAdd(item);
                }
                finally
                {
                    Monitor.Exit(_addLock);
                }

                if (done) NotifyConsumingEvents();
                else Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return done;
        }

        /// <summary>
        ///     Attempts to remove an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item removed from the <see cref="BlockingCollection[T]"/>.</param>
        /// <returns>
        ///     True if an item could be removed, otherwise false.
        /// </returns>
        public bool TryTake([NotNull] out T item)
        {
            return _collection.TryTake(out item);
        }

        /// <summary>
        ///     Attempts to remove an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item removed from the <see cref="BlockingCollection[T]"/>.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <returns>
        ///     True if an item could be removed, otherwise false.
        /// </returns>
        public bool TryTake([NotNull] out T item, int timeout)
        {
            var spun = 0;
            bool taken;
            while (!(taken = _collection.TryTake(out item)) && (spun < timeout || timeout == Timeout.Infinite))
            {
                ThrowIfDisposed();
                if (IsCompleteAddingAndEmpty())
                    break;
                Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
                spun += 20;
            }

            return taken;
        }

        /// <summary>
        ///     Attempts to remove an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item removed from the <see cref="BlockingCollection[T]"/>.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <returns>
        ///     True if an item could be removed, otherwise false.
        /// </returns>
        public bool TryTake([NotNull] out T item, TimeSpan timeout)
        {
            return TryTake(out item, (int) Math.Ceiling(timeout.TotalMilliseconds));
        }

        /// <summary>
        ///     Attempts to remove an item from the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="item">The item removed from the <see cref="BlockingCollection[T]"/>.</param>
        /// <param name="timeout">
        ///     A <see cref="TimeSpan"/> that represents the number of milliseconds to wait, or a
        ///     TimeSpan that represents -1 milliseconds to wait indefinitely.
        /// </param>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken"/> to observe.
        /// </param>
        /// <returns>
        ///     True if an item could be removed, otherwise false.
        /// </returns>
        public bool TryTake([NotNull] out T item, int timeout, CancellationToken cancellationToken)
        {
            item = default(T);
            var taken = false;
            var spun = 0;
            while (!cancellationToken.IsCancellationRequested && !(taken = _collection.TryTake(out item)) && (spun < timeout || timeout == Timeout.Infinite))
            {
                ThrowIfDisposed();
                if (IsCompleteAddingAndEmpty())
                    break;
                Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(20));
                spun += 20;
            }

            cancellationToken.ThrowIfCancellationRequested();
            return taken;
        }

        /// <summary>
        ///     Releases resources used by the <see cref="BlockingCollection[T]"/>.
        /// </summary>
        /// <param name="disposing">
        ///     True if managed resources should be disposed; otherwise, false.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            var originalDisposed = Interlocked.Exchange(ref _disposed, 1);
            if (disposing && originalDisposed == 0)
            {
                lock (_consumingEventLock)
                {
                    foreach (var autoResetEvent in _consumingEvents)
                        autoResetEvent.Set();
                }

                if (_completedAddingEvent != null)
                {
                    CompleteAdding();
                    _completedAddingEvent.Close();
                }
            }
        }

        private AutoResetEvent GetConsumingEvent()
        {
            lock (_consumingEventLock)
            {
                var autoResetEvent = new AutoResetEvent(true);
                _consumingEvents.Add(autoResetEvent);
                return autoResetEvent;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void NotifyConsumingEvents()
        {
            lock (_consumingEventLock)
            {
                foreach (var autoResetEvent in _consumingEvents)
                    autoResetEvent.Set();
            }
        }

        private void RemoveConsumingEvent([NotNull] AutoResetEvent handle)
        {
            lock (_consumingEventLock)
            {
                _consumingEvents.TryRemove(handle);
                handle.Close();
            }
        }

        private void ThrowIfCompleteAdding()
        {
            var originalCompleteAdding = Interlocked.CompareExchange(ref _completeAdding, 1, 1);
            if (originalCompleteAdding == 1)
                throw new InvalidOperationException("The collection has been marked as complete with regards to additions.");
        }

        private bool IsCompleteAddingAndEmpty()
        {
            // Read after the flag, an empty count stays empty: no item can be added any more.
            return Interlocked.CompareExchange(ref _completeAdding, 1, 1) == 1 && _collection.Count == 0;
        }

        private void ThrowIfDisposed()
        {
            var originalDisposed = Interlocked.CompareExchange(ref _disposed, 1, 1) == 1;
            if (originalDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
