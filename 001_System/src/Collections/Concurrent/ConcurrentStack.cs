/*
 * Thread-safe last-in-first-out stack that wraps a Stack<T> and takes a lock on SyncRoot, a
 * private object made per instance, around every access. Reads such as ToArray and GetEnumerator
 * return snapshots, so callers iterate without holding the lock. Items are removed only through
 * the explicit IProducerConsumerCollection<T>.TryTake, so a caller needs that interface view to
 * pop.
 */
using System.Collections.Generic;

namespace System.Collections.Concurrent
{
    public class ConcurrentStack<T> : IProducerConsumerCollection<T>
    {
        private readonly Stack<T> _stack;

        #region IProducerConsumer<T> Members

        public ConcurrentStack()
        {
            _stack = new Stack<T>();
            SyncRoot = new object();
        }

        public ConcurrentStack(int capacity)
        {
            _stack = new Stack<T>(capacity);
            SyncRoot = new object();
        }

        public ConcurrentStack(IEnumerable<T> collection)
        {
            // Stack<T> pushes the collection in order, so its last element ends up on top.
            _stack = new Stack<T>(collection);
            SyncRoot = new object();
        }

        public int Count
        {
            get 
            {
                int result;
                lock (SyncRoot)
                    result = _stack.Count;
                return result;
            }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot { get; private set; }

        public void CopyTo(Array array, int index)
        {
            T[] toCopy;
            lock (SyncRoot)
            {
                toCopy = _stack.ToArray();
                Array.Copy(toCopy, 0, array, index, toCopy.Length);
            }
        }

        public void CopyTo(T[] array, int index)
        {
            lock (SyncRoot)
                _stack.CopyTo(array, index);
        }

        public void Push(T item)
        {
            lock (SyncRoot)
                _stack.Push(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerator<T> result;
            lock (SyncRoot) 
            {
                // The snapshot keeps the stack's own top-first order, as ToArray and CopyTo do:
                // after pushing 1, 2 and 3, the enumerator returns 3, 2, 1.
                var enumerable = new List<T>(_stack);
                result = enumerable.GetEnumerator();
            }
            return result;
        }

        public T[] ToArray()
        {
            T[] result;
            lock (SyncRoot)
                result = _stack.ToArray();
            return result;
        }

        public bool TryPeek(out T result)
        {
            bool success;
            lock (SyncRoot) 
            {
                if (_stack.Count == 0)
                {
                    // An empty stack yields default(T) and false, where Peek would throw.
                    result = default(T);
                    success = false;
                }
                else
                {
                    result = _stack.Peek();
                    success = true;
                }
            }
            return success;
        }

        #endregion IProducerConsumer<T> Members

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members

        /// <summary>
        /// Pushing can't fail, so TryAdd always reports true.
        /// </summary>
        bool IProducerConsumerCollection<T>.TryAdd(T item)
        {
            bool success;
            lock (SyncRoot)
            {
                _stack.Push(item);
                success = true;
            }
            return success;
        }

        bool IProducerConsumerCollection<T>.TryTake(out T item)
        {
            bool success;
            lock (SyncRoot) 
            {
                if (_stack.Count == 0)
                {
                    item = default(T);
                    success = false;
                }
                else
                {
                    item = _stack.Pop();
                    success = true;
                }
            }
            return success;
        }
    }
}
