/*
 * One-way binding to a named public property of an object. The property is found by reflection at
 * construction, and all reads and writes go through that PropertyInfo. There is no event to detach
 * and no validation to report.
 */
using System;
using System.Reflection;

namespace SELVEREN.CFMvvm.Binding
{
	public class OneWayPropertyBindingTarget<T> : PropertyBindingTarget<T>
	{
		private readonly PropertyInfo _propertyInfo;
		private readonly object _target;

		public OneWayPropertyBindingTarget(object target, string propertyName)
			: base(BindingMode.OneWay, false)
		{
			if (propertyName == null)
				throw new ArgumentNullException("propertyName");

			this._propertyInfo = target.GetType().GetProperty(propertyName);
			// A misspelled or non-public property name fails here rather than at the first read or
			// write.
			if (this._propertyInfo == null)
				throw new ArgumentException("The property does not exist on the target.", "propertyName");

			this._target = target;
		}

		public override void DetachBinding()
		{
		}

		public override void HandleValidationError(string validationError)
		{
		}

		protected override T GetCurrentTargetValue()
		{
			// Throws InvalidCastException if the property's boxed value is not exactly a T.
			return (T) _propertyInfo.GetValue(_target, null);
		}

		protected override void SyncTargetValue(T value)
		{
			_propertyInfo.SetValue(_target, value, null);
		}
	}
}
