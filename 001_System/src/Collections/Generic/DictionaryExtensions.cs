  /*
   * Extension methods on Dictionary that add, replace or remove one key and report whether
   * anything changed. Each first checks ContainsKey, so Add never meets an existing key and Remove
   * runs only when the key is present.
   */
  using System.Collections.Generic;

  namespace System.Collections.Generic
  {
    public static class DictionaryExtensions
    {
      public static void Override<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
      {
        if(dictionary.ContainsKey(key))
        {
          // Removing first lets the Add below succeed, because a plain Add throws on an existing
          // key.
          dictionary.Remove(key);
        }

        dictionary.Add(key, value);
      }

      public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
      {
        // if key already exists, exit
        if(dictionary.ContainsKey(key)) return false;

        dictionary.Add(key, value);
        return true;
      }

      public static bool TryRemove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
      {
        // if key doesn't exist, exit
        if(!dictionary.ContainsKey(key)) return false;

        dictionary.Remove(key);
        return true;
      }
    }
}
