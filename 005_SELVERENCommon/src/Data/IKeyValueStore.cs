/*
 * A string-keyed store in which the caller supplies the converters between a value and its stored
 * string form.
 */
namespace SELVEREN.Common.Data
{
    using System;
 
	public interface IKeyValueStore
    {
        void Set<T>(string key, T value, Func<T, string> valueConverter);

        bool TryGet<T> (string key, Func<string, T> converter, out T value);

		void Remove(string key);
    }
}
