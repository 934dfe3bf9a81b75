using System;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// Executes the command, with no parameter, on each raise of an event.
	/// </summary>
	public class EventToCommandBinding<TDelegate> : EventToCommandBinding<TDelegate, object, object>
	{
		public EventToCommandBinding(
			Func<Action, TDelegate> handlerConverter,
			Action<TDelegate> attachHandler,
			Action<TDelegate> detachHandler,
			Action<bool> canExecuteChangedHandler)
			: base(action => handlerConverter(() => action(null)), attachHandler, detachHandler, canExecuteChangedHandler, Stubs<object, object>.DefaultParam)
		{
		}

		public EventToCommandBinding(
			Func<Action, TDelegate> handlerConverter,
			Action<TDelegate> attachHandler,
			Action<TDelegate> detachHandler)
			: this(handlerConverter, attachHandler, detachHandler, Stubs<bool>.NoOp)
		{
		}
	}

	/// <summary>
	/// Executes the command on each raise of an event, with the parameter the handler passes on.
	/// </summary>
	public class EventToCommandBinding<TDelegate, TParam> : EventToCommandBinding<TDelegate, TParam, TParam>
	{
		public EventToCommandBinding(
			Func<Action<TParam>, TDelegate> handlerConverter,
			Action<TDelegate> attachHandler,
			Action<TDelegate> detachHandler,
			Action<bool> canExecuteChangedHandler)
			: base(handlerConverter, attachHandler, detachHandler, canExecuteChangedHandler, parameter => parameter)
		{
		}

		public EventToCommandBinding(
			Func<Action<TParam>, TDelegate> handlerConverter,
			Action<TDelegate> attachHandler,
			Action<TDelegate> detachHandler)
			: this(handlerConverter, attachHandler, detachHandler, Stubs<bool>.NoOp)
		{
		}
	}
}
