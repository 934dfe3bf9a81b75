/*
 * Tuple contract: an element count and text output into a caller-supplied StringBuilder.
 */
namespace System
{
	using System.Text;

	internal interface ITuple
	{
		int Count { get; }

		void ToString(StringBuilder stringBuilder);
	}
}
