/*
 * Shared parameterless action that does nothing, usable as an empty callback.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	internal static class Stubs
	{
		public static readonly Action Nop    = () => { };
	}
}
