using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Caching
{
	public class ConcurrentLruCache<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _cache;
		private readonly int _maxItems;
		private readonly List<TKey> _lruList;
		private readonly Func<TKey, TValue> _valueCreateFunc;
		private readonly object _cacheLock = new object();

		public ConcurrentLruCache(Func<TKey, TValue> valueCreateFunc, int maxItems)
		{
			if (valueCreateFunc == null)
				throw new ArgumentNullException("valueCreateFunc");
			if (maxItems < 1)
                throw new ArgumentException("The max items must be greater than 0.");
        
			_valueCreateFunc = valueCreateFunc;
			_maxItems = maxItems;
			_cache = new Dictionary<TKey, TValue>(maxItems);
			_lruList = new List<TKey>(maxItems);
		}

		public TValue Get(TKey key)
		{
			lock (_cacheLock)
			{
                bool newItem = false;
				TValue value;
				if (!InternalTryGetValueFromCache(key, out value))
                {
					value = _valueCreateFunc(key);
				    newItem = true;
				}

				UpdateCache(key, value, newItem);
				
				return value;
			}
		}

		/// <summary>
		/// Allows setting a specific value in the cache. If the value exists, the value is updated and if the value does not exist, it is added. 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Override(TKey key, TValue value)
		{
			lock (_cacheLock)
				UpdateCache(key, value, !_cache.ContainsKey(key));
		}

		public void Invalidate(TKey key)
		{
			lock (_cacheLock)
				RemoveKeyFromCache(key);
		}

		public void Invalidate(Func<TKey,bool> keyPredicate)
		{
			lock(_cacheLock)
			{
				var expired = _cache.Keys.Where(keyPredicate).ToList();
				foreach(var key in expired)
				{
					RemoveKeyFromCache(key);
				}
			}
		}

		public void InvalidateAll()
		{
			lock (_cacheLock)
			{
				_cache.Clear();
				_lruList.Clear();
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			bool result;
			lock (_cacheLock)
				result = InternalTryGetValueFromCache(key, out value);
			return result;
        }

		private bool InternalTryGetValueFromCache(TKey key, out TValue value)
		{
			if (_cache.ContainsKey(key))
			{
				value = _cache[key];
				return true;
			}
			value = default(TValue);
			return false;
		}

		private void PromoteKey(TKey key)
		{
			// Remove all occurances of the key in the list and push it to the back. 
			_lruList.RemoveAll(item=>Equals(item,key));
			_lruList.Add(key);
		}

		private void RemoveKeyFromCache(TKey key)
		{
			_cache.Remove(key);
			_lruList.RemoveAll(item=>Equals(item,key));
		}

		private void TrimCacheIfNeeded()
		{
			if (_cache.Count >= _maxItems)
			{
				while (_cache.Count >= _maxItems && _lruList.Count > 0)
				{
					TKey key = _lruList[0];
					
					RemoveKeyFromCache(key);
				}
			}
		}

		private void UpdateCache(TKey key, TValue value, bool newValue)
		{
			if(newValue)
			{
				TrimCacheIfNeeded();
				_cache.Add(key, value);
			}
			else
			{
				// its already in the stack, allow the override without trimming.
				_cache[key] = value;
			}

			PromoteKey(key);
		}
		/// <summary>
		/// Sets the specified items in the cache, IF the items already exists in the cache the value is recomputed. 
		/// </summary>
		/// <param name="keys"></param>
		public void BulkOverride(IEnumerable<TKey> keys, Func<TKey,TValue> valueFunc)
		{
			lock(_cacheLock)
			{
				foreach(var key in keys)
				{
					UpdateCache(key, valueFunc(key), !_cache.ContainsKey(key));
				}
			}
		}
	}
}
