/*
 * Keeps one value per thread in a dictionary keyed by ManagedThreadId. SetValue and ClearValue
 * change it under SyncRoot. Value returns default(T) for a thread that has no entry. Enumeration
 * yields every thread's id and value.
 */
namespace System
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Threading;
	
	public class ThreadLocal<T> : IEnumerable<KeyValuePair<int, T>>
	{
		public ThreadLocal()
		{
			SyncRoot = new object();
		}
		public int Count
		{
			get { return _values.Count; }
		}
		public object SyncRoot { get; private set; }
		public T Value
		{
			get
			{
				T value;
				if (_values.TryGetValue(Thread.CurrentThread.ManagedThreadId, out value))
					return value;
				return default(T);
			}
		}
		public void ClearValue()
		{
			var managedThreadId = Thread.CurrentThread.ManagedThreadId;
			lock (SyncRoot)
				_values.TryRemove(managedThreadId);
		}
		/// <summary>
		/// Returns the dictionary's own enumerator, which throws if SetValue or ClearValue changes
		/// the dictionary during enumeration.
		/// </summary>
		public IEnumerator<KeyValuePair<int, T>> GetEnumerator()
		{
			return _values.GetEnumerator();
		}
		public void SetValue(T value)
		{
			var managedThreadId = Thread.CurrentThread.ManagedThreadId;
			lock (SyncRoot)
				_values.Override(managedThreadId, value);
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		private readonly Dictionary<int, T> _values = new Dictionary<int, T>();
	}
}
