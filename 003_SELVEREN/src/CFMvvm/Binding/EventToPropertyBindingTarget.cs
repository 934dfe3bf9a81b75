/*
 * Property binding target that works with any event through delegates supplied by the caller. The
 * constructor builds a handler around SetValueFromTarget and attaches it. The getter and
 * synchronizer read and write the target value, and DetachBinding removes that same handler
 * instance.
 */
using System;

namespace SELVEREN.CFMvvm.Binding
{
	public class EventToPropertyBindingTarget<TDelegate, TProperty> : PropertyBindingTarget<TProperty>
	{
		private readonly Func<TProperty> _currentValueGetter;
		private readonly Action<TDelegate> _detacher;
		private readonly TDelegate _handler;
		private readonly Action<TProperty> _synchronizer;
		private readonly Action<string> _validationHandler;

		public EventToPropertyBindingTarget(
			Func<Action<TProperty>, TDelegate> handlerCreator, 
			Action<TDelegate> attacher,
			Action<TDelegate> detacher,
			Func<TProperty> currentValueGetter,
			Action<TProperty> synchronizer,
			Action<string> validationHandler,
			BindingMode bindingMode) : base(bindingMode, validationHandler != null)
		{
			if (attacher == null)
				throw new ArgumentNullException("attacher");
			if (detacher == null)
				throw new ArgumentNullException("detacher");
			if (currentValueGetter == null)
				throw new ArgumentNullException("currentValueGetter");
			if (synchronizer == null)
				throw new ArgumentNullException("synchronizer");

			this._detacher = detacher;
			this._currentValueGetter = currentValueGetter;
			this._synchronizer = synchronizer;
			this._validationHandler = validationHandler;

			// The handler is stored so that DetachBinding passes the very delegate instance that
			// was attached.
			_handler = handlerCreator(SetValueFromTarget);
			attacher(_handler);
		}

		public EventToPropertyBindingTarget(
			Func<Action<TProperty>, TDelegate> handlerCreator, 
			Action<TDelegate> attacher,
			Action<TDelegate> detacher,
			Func<TProperty> currentValueGetter,
			Action<TProperty> synchronizer,
			BindingMode bindingMode) : this(handlerCreator, attacher, detacher, currentValueGetter, synchronizer, null, bindingMode)
		{
		}

		public override void DetachBinding()
		{
			_detacher(_handler);
		}

		/// <summary>
		/// Does nothing when no validation handler was supplied.
		/// </summary>
		public override void HandleValidationError(string validationError)
		{
			if (_validationHandler != null)
				_validationHandler(validationError);
		}

		protected override TProperty GetCurrentTargetValue()
		{
			return _currentValueGetter();
		}

		protected override void SyncTargetValue(TProperty value)
		{
			_synchronizer(value);
		}
	}
}
