using System;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// The target side of a property binding. The manager writes source values through
	/// SyncTargetValue; a subclass reports user changes through SetValueFromTarget.
	/// </summary>
	public abstract class PropertyBindingTarget<T> : IDetachableBinding
	{
		private bool _synchronizing;
		private bool _detached;

		protected PropertyBindingTarget(BindingMode bindingMode, bool validateErrors)
		{
			BindingMode = bindingMode;
			ValidateErrors = validateErrors;
		}

		/// <summary>
		/// Raised when the target's value changes by the user in TwoWay mode.
		/// </summary>
		public event EventHandler<BindingTargetValueChangedEventArgs<T>> ValueChanged;

		public BindingMode BindingMode { get; private set; }

		/// <summary>
		/// Whether errors in writing the source are handed to HandleValidationError.
		/// </summary>
		public bool ValidateErrors { get; private set; }

		/// <summary>
		/// Ends all synchronization. An overriding must call the base method.
		/// </summary>
		public virtual void DetachBinding()
		{
			_detached = true;
			ValueChanged = null;
		}

		/// <summary>
		/// Shows a validation error of the source; null clears it.
		/// </summary>
		public abstract void HandleValidationError(string validationError);

		protected abstract T GetCurrentTargetValue();

		protected abstract void SyncTargetValue(T value);

		/// <summary>
		/// Reports a value the user gave the target. Ignored in OneWay mode, while the target is
		/// being written from the source, and after detaching.
		/// </summary>
		protected void SetValueFromTarget(T value)
		{
			if (BindingMode == BindingMode.OneWay || _synchronizing || _detached)
				return;

			var handler = ValueChanged;
			if (handler != null)
				handler(this, new BindingTargetValueChangedEventArgs<T>(value));
		}

		internal void UpdateTarget(T value)
		{
			if (_detached)
				return;

			_synchronizing = true;
			try
			{
				SyncTargetValue(value);
			}
			finally
			{
				_synchronizing = false;
			}
		}

		/// <summary>
		/// Detaches whether or not an overriding DetachBinding calls the base method.
		/// </summary>
		internal void Detach()
		{
			_detached = true;
			ValueChanged = null;
			DetachBinding();
		}
	}
}
