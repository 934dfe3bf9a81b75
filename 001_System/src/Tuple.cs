/*
 * A one-item tuple. Its ITuple members are explicit, so Count (1) and the "(item)" text form are
 * available only through ITuple.
 */
namespace System
{
	using System.Text;
	
	public class Tuple<T> : ITuple
	{
		public Tuple(T item1)
		{
			Item1 = item1;
		}
		public T Item1 { get; private set; }
		int ITuple.Count
		{
			get { return 1; }
		}
		void ITuple.ToString(StringBuilder stringBuilder)
		{
			stringBuilder.Append("(");
			stringBuilder.Append(Item1);
			stringBuilder.Append(")");
		}
		
	}
}
