using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Caching
{
    /// <summary>
    /// Provides the ability to cache a limited number of application data objects that 
    /// should respect the least recently used out of the cache if/when new items need
    /// to be added to the cache.
    /// </summary>
    /// <typeparam name="TKey">Type of the key on which to cache.</typeparam>
    /// <typeparam name="TValue">Type of the items being cached.</typeparam>
    public class LruCache<TKey, TValue>
    {
        /// <summary>
        /// Contains the cached items. Items are removed from the cache only if an item
        /// needs added and the cache is full. The cache size can never exceed the _maxItems value.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _cache;

        /// <summary>
        /// The maximum number of items to have in the cache at once.
        /// </summary>
        private readonly int _maxItems;

        /// <summary>
        /// Contains the keys to the LRU items.
        /// </summary>
        private readonly List<TKey> _lruList;

        /// <summary>
        /// Method that is called when a new key is required, to create the value.
        /// </summary>
        private readonly Func<TKey, TValue> _valueCreateFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="LruCache&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="valueCreateFunc">The value create function.</param>
        /// <param name="maxItems">The maximum items.</param>
        /// <exception cref="ArgumentNullException">Raised if a null value for valueCreateFunc is passed.</exception>
        /// <exception cref="ArgumentException">Raised if maxItems is less than 1. Values must be greater than 0.</exception>
        public LruCache(Func<TKey, TValue> valueCreateFunc, int maxItems)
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

        /// <summary>
        /// Gets the specified cached value. If the value is not in the cache, it is created
        /// and added to the cache after oldest cache item is removed if required.
        /// </summary>
        /// <param name="key">Unique key to look for.</param>
        /// <returns>Returns the value indexed in the cache, or creates the index and returns the value.</returns>
        public TValue Get(TKey key)
        {
            lock (_cache)
            {
                TValue value;
                bool newValue = false;
                if (!InternalTryGetValueFromCache(key, out value))
                {
                    value = _valueCreateFunc(key);
                    newValue = true;
                }
                UpdateCache(key, value, newValue);
                return value;
            }
        }

        /// <summary>
        /// Overrides the cached value if one exists, or adds the specified value into the cache.
        /// </summary>
        /// <param name="key">Key to add or update.</param>
        /// <param name="value">Value to store for the given key.</param>
        public void Override(TKey key, TValue value)
        {
            UpdateCache(key, value, !_cache.ContainsKey(key));
        }

        /// <summary>
        /// Invalidates the key in the cache. This does not affect any cached values
        /// that have previously been returned.
        /// </summary>
        /// <param name="key">Key in cache to remove.</param>
        public void Invalidate(TKey key)
        {
            RemoveKeyFromCache(key);
        }

        /// <summary>
        /// Invalidates the subset of keys for the predicate provided.
        /// </summary>
        /// <param name="keyPredicate">Predicate that, when true, will cause that
        /// key to be removed from the cache.</param>
        public void Invalidate(Func<TKey, bool> keyPredicate)
        {
            var keys = _cache.Keys.Where(keyPredicate).ToList();
            foreach (TKey key in keys)
            {
                RemoveKeyFromCache(key);
            }
        }

        /// <summary>
        /// Invalidates all keys in the cache.
        /// </summary>
        public void InvalidateAll()
        {
            _cache.Clear();
            _lruList.Clear();
        }

        /// <summary>
        /// Quietly attempts to get the value from the cache.
        /// </summary>
        /// <param name="key">The key to use to lookup the value in the cache.</param>
        /// <param name="value">When the method returns true, this holds the value for the key in the cache.</param>
        /// <returns>True, if the key existed in the cache, false otherwise.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return InternalTryGetValueFromCache(key, out value);
        }

        /// <summary>
        /// Tries to get the value from the cache. Does not promote the key in the LRU list.
        /// </summary>
        /// <param name="key">The key to use to lookup the value in the cache.</param>
        /// <param name="value">When the method returns true, this holds the value for the key in the cache.</param>
        /// <returns>True, if the key existed in the cache, false otherwise.</returns>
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

        /// <summary>
        /// Promotes the key in the LRU list. If the key is not in the LRU list,
        /// it is added to the LRU list.
        /// </summary>
        /// <param name="key">Look to promote the key if it has been used.</param>
        private void PromoteKey(TKey key)
        {
            _lruList.RemoveAll(item => Equals(item, key));
            _lruList.Add(key);
        }

        /// <summary>
        /// Removes the specified key and value from the cache.
        /// </summary>
        /// <param name="key">Key to remove from the cache.</param>
        private void RemoveKeyFromCache(TKey key)
        {
            _cache.Remove(key);
            _lruList.RemoveAll(item => Equals(item, key));
        }

        /// <summary>
        /// Removes the oldest used key, if the cache is full .
        /// </summary>
        private void TrimCacheIfNeeded()
        {
            while (_cache.Count >= _maxItems && _lruList.Count > 0)
            {
                TKey key = _lruList[0];
                RemoveKeyFromCache(key);
            }

        }

        /// <summary>
        /// If the value is a new value, this trims the cache and then
        /// adds the new value. If the value is a cache value, the value
        /// in the cache simply gets overwritten.
        /// </summary>
        /// <param name="key">Key to add or overwrite in the cache.</param>
        /// <param name="value">Value to change.</param>
        /// <param name="newValue">True indicates that this key does not already exist in the cache.</param>
        private void UpdateCache(TKey key, TValue value, bool newValue)
        {
            if (newValue)
            {
                TrimCacheIfNeeded();
                _cache.Add(key, value);
            }
            else
                _cache[key] = value;

            PromoteKey(key);
        }

        public void BulkOverride(IEnumerable<TKey> keys, Func<TKey, TValue> valueFunc)
        {
            foreach (TKey key in keys)
            {
                UpdateCache(key, valueFunc(key), !_cache.ContainsKey(key));
            }
        }
    }
}
