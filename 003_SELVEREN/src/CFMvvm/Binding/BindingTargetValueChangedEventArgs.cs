/*
 * Event data carrying one value of type T, set only at construction.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	public class BindingTargetValueChangedEventArgs<T> : EventArgs
	{
		public BindingTargetValueChangedEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }

	}
}
