using System;
using System.ComponentModel;
using System.Reflection;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// Pairs a binding target with a property of the view-model (or of a fixed owner): the
	/// property's value goes to the target when attached and on PropertyChanged, and in TwoWay
	/// mode the target's changes are written back.
	/// </summary>
	public class PropertyBinding<T> : IDetachableBinding
	{
		private readonly BindingManager _manager;

		internal PropertyBinding(BindingManager manager, PropertyBindingTarget<T> target, object propertyOwner, string property)
		{
			_manager = manager;
			Target = target;
			Property = property;
			Source = new SourceProperty(manager, propertyOwner, property, UpdateTarget);
			Target.ValueChanged += WhenTargetValueChanges;
		}

		public string Property { get; private set; }

		public PropertyBindingTarget<T> Target { get; private set; }

		internal SourceProperty Source { get; private set; }

		/// <summary>
		/// Copies the source property's current value into the target.
		/// </summary>
		public void UpdateTarget()
		{
			if (Source.Source == null)
				return;

			var value = (T)SourceProperty.ConvertValue(Source.GetValue(), typeof(T));
			_manager.BeginInvokeSafe(() =>
			{
				try
				{
					Target.UpdateTarget(value);
				}
				catch (Exception ex)
				{
					BindingManager.RaiseBindingError(ex);
				}
			});
		}

		public void DetachBinding()
		{
			_manager.Unregister(this);
			Source.Detach();
			Target.Detach();
		}

		private void WhenTargetValueChanges(object sender, BindingTargetValueChangedEventArgs<T> e)
		{
			if (Source.Source == null)
				return;

			try
			{
				Source.SetValue(e.Value);
			}
			catch (Exception ex)
			{
				var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				if (Target.ValidateErrors)
					Target.HandleValidationError(error.Message);
				else
					BindingManager.RaiseBindingError(error);
				return;
			}

			if (Target.ValidateErrors)
			{
				var errorInfo = Source.Source as IDataErrorInfo;
				var validationError = errorInfo != null ? errorInfo[Property] : null;
				Target.HandleValidationError(string.IsNullOrEmpty(validationError) ? null : validationError);
			}
		}
	}
}
