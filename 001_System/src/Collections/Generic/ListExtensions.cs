/*
 * Adds TryRemove to generic and non-generic lists: it returns false if the item is absent or if
 * Remove throws, and true otherwise.
 */
namespace System.Collections.Generic
{
	public static class ListExtensions
	{
		/// <summary>
		/// A null list throws. The bool that IList&lt;T&gt;.Remove returns is ignored, so true only
		/// means that no exception was thrown.
		/// </summary>
		public static bool TryRemove<T>(this IList<T> list, T item)
		{
			if (list == null) throw new ArgumentNullException("list");
			if (!list.Contains(item))
				return false;
			try
			{
				list.Remove(item);
				return true;
			}
			catch
			{
				return false;
			}
		}
		public static bool TryRemove(this IList list, object item)
		{
			if (list == null) throw new ArgumentNullException("list");
			if (!list.Contains(item))
				return false;
			try
			{
				list.Remove(item);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
