/*
 * Holds a value and two optional actions; RunTriggerOnValue compares its argument with
 * object.Equals and runs the equal or not-equal action. With stored value 5, passing 3 runs only
 * notEqualAction, and a null action for the matching case means nothing runs.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	public class PropertyTrigger<T>
	{
		private readonly T _value;
		private readonly Action _equalAction;
		private readonly Action _notEqualAction;

		public PropertyTrigger(T value, Action equalAction) 
			: this(value, equalAction, null)
		{
		}

		public PropertyTrigger(T value, Action equalAction, Action notEqualAction)
		{
			this._value = value;
			this._equalAction = equalAction;
			this._notEqualAction = notEqualAction;
		}

		public void RunTriggerOnValue(T value)
		{
			if (_equalAction != null && object.Equals(value, this._value))
				_equalAction();
			else if (_notEqualAction != null && !object.Equals(value, this._value))
				_notEqualAction();
		}

	}
}
