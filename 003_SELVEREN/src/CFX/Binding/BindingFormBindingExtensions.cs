/*
 * Extension methods that bind a form's lifecycle events to a command property through the binding
 * host found for the form. Each one finds the host and builds an EventToCommandBinding whose
 * handler calls the command action. It hands that binding add and remove delegates for the event,
 * registers it under the property name with the host's manager, and returns it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SELVEREN.CFMvvm.Binding;

namespace SELVEREN.CFX.Binding
{
	public static class BindingFormBindingExtensions
	{
		public static CommandBinding BindActivated(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			var binding = new EventToCommandBinding<EventHandler>(
				action => new EventHandler((sender, args) => action()),
				h => form.Activated += h,
				h => form.Activated -= h);

			// Registers the binding under the given property name; the caller receives the same
			// binding object that was registered.
			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}

		public static CommandBinding BindClosed(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			var binding = new EventToCommandBinding<EventHandler>(
				action => new EventHandler((sender, args) => action()),
				h => form.Closed += h,
				h => form.Closed -= h);

			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}
		public static CommandBinding BindClosing(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			// The second type argument lets the handler forward the CancelEventArgs to the action,
			// whereas the other bindings here call it with no arguments.
			var binding = new EventToCommandBinding<CancelEventHandler, CancelEventArgs>(
				action => (sender, args) => action(args),
				h => form.Closing += h,
				h => form.Closing -= h);

			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}
		public static CommandBinding BindDeactivate(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			// Same pattern as BindActivated, except the lambda converts to EventHandler implicitly
			// instead of through new EventHandler.
			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(), 
				h => form.Deactivate += h,
				h => form.Deactivate -= h);

			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}
		public static CommandBinding BindLoad(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => form.Load += h,
				h => form.Load -= h);

			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}
		public static CommandBinding BindResize(this Form form, string property)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			var host = form.FindBindingHost();
			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => form.Resize += h,
				h => form.Resize -= h);

			BindingManager.BindToManager(host.BindingManager, binding, property);
			return binding;
		}
	}
}
