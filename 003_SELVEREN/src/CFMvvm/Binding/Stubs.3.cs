/*
 * Shared function that ignores its argument and returns default of TU.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	internal static class Stubs<T, TU>
	{
		public static readonly Func<T, TU> DefaultParam = _ => default(TU);
	}
}
