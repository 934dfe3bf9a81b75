/*
 * Keeps a lock-guarded list of IObserver<T> objects and sends OnNext, OnError and, on disposal,
 * OnCompleted to all of them. Adding and removing take the lock. Each broadcast first copies the
 * list under the lock and then calls the observers outside it, so a callback can add or remove
 * observers without disturbing the loop, and a slow observer does not hold up registration.
 * Subclasses share the same lock through ListLock and must hold it when they touch Observers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace System
{
    /// <summary>Tracks a list of <see cref="IObserver{T}"/> observers, with support for broadcasting state updates to all observers.</summary>
    /// <typeparam name="T">Specifies the type of observed value.</typeparam>
    public class ObserverList<T> : IDisposable
    {
        /// <summary>
        /// Set after the first disposing call, so OnCompleted is sent only once however often
        /// Dispose is called.
        /// </summary>
        private bool _disposed;
        private readonly object _lock = new object();

        /// <summary>The list of observers to be updated with data and notifications.</summary>
        public ObserverList ()
        {
            Observers = new List<IObserver<T>> ();
        }

        /// <summary>Gets the <see cref="System.Threading.Monitor"/> lock.</summary>
        /// <value>The <see cref="System.Threading.Monitor"/> lock.</value>
        protected object ListLock
        {
            get
            {
                return _lock;
            }
        }

        /// <summary>Gets the collection of observers.</summary>
        /// <value>The collection of observers.</value>
        protected List<IObserver<T>> Observers { get; set; }

        #region IObserver<T> Members

        /// <summary>Registers an observer.</summary>
        /// <param name="observer">Notified of data updates and notifications.</param>
        /// <returns>An <see cref="Unsubscriber">object</see> used to unregister <paramref name="observer"/>.</returns>
        public virtual IDisposable AddObserver ( IObserver<T> observer )
        {
            if (observer == null)
            {
                throw new ArgumentNullException ( "observer" );
            }

            lock (ListLock)
            {
                // Nothing checks for duplicates, so an observer added twice is notified twice per
                // broadcast.
                Observers.Add ( observer );
            }
            return new Unsubscriber<T> ( this, observer );
        }

        /// <summary>Informs all observer objects that an exception has occurred in the provider.</summary>
        /// <param name="error">The error that occurred.</param>
        public virtual void OnError ( Exception error )
        {
            // If one observer throws, the loop stops and the rest of the snapshot is not notified.
            var observers = GetListSnapshot ();
            foreach (var observer in observers)
            {
                observer.OnError ( error );
            }
        }

        /// <summary>Informs all registered observer objects of a new value, <paramref name="value"/>.</summary>
        /// <param name="value">The new data.</param>
        public virtual void OnNext ( T value )
        {
            var observers = GetListSnapshot ();
            foreach (var observer in observers)
            {
                observer.OnNext ( value );
            }
        }

        /// <summary>Unregisters an observer.</summary>
        /// <param name="observer">An object implementing <see cref="IObserver{T}"/> to unregister.</param>
        public virtual void RemoveObserver ( IObserver<T> observer )
        {
            if (observer == null)
            {
                throw new ArgumentNullException ( "observer" );
            }

            lock (ListLock)
            {
                // Runs under the same lock as Add and the snapshot copy, so a removal never
                // interleaves with copying the list.
                Observers.TryRemove ( observer );
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>Releases all held resources.</summary>
        public void Dispose ()
        {
            Dispose ( true );
            GC.SuppressFinalize ( this );
        }

        /// <summary>Releases all held resources.</summary>
        /// <param name="disposing">
        /// True if invoked through <see cref="Dispose()"/>; false if invoked by the finalizer thread.
        /// </param>
        protected virtual void Dispose ( bool disposing )
        {
            // Only the explicit Dispose path notifies observers; with disposing false nothing
            // happens.
            if (disposing && !_disposed)
            {
                OnCompleted ();
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Informs all observer objects that the provider has finished sending push-based notifications.
        /// </summary>
        protected virtual void OnCompleted ()
        {
            var observers = GetListSnapshot ();
            foreach (var observer in observers)
            {
                observer.OnCompleted ();
            }
        }

        /// <summary>
        /// The copy is taken under the lock and returned as a new list, so Add or Remove calls made
        /// during a running broadcast do not change it. An observer removed mid-broadcast may still
        /// receive that one call.
        /// </summary>
        private IEnumerable<IObserver<T>> GetListSnapshot ()
        {
            List<IObserver<T>> Observers;
            lock (ListLock)
            {
                Observers = new List<IObserver<T>>(this.Observers);
            }
            return Observers;
        }
    }
}
