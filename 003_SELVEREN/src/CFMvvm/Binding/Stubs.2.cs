/*
 * Shared do-nothing action and default-returning function for type T.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	internal static class Stubs<T>
	{
		public static readonly Action<T> NoOp         = _ => { };
		public static readonly Func<T> DefaultParam   = () => default(T);
	}
}
