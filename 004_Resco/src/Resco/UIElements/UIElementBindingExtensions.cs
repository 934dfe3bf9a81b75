/*
 * Extension methods that turn events of Resco UI elements into commands bound to view-model
 * properties, and that bind element or control properties to view-model properties. Every Bind
 * method follows the same steps. It rejects a null element and finds a binding host with
 * FindBindingFormHost. It builds an EventToCommandBinding from a handler factory, add and remove
 * lambdas and, for clicks only, an enabled-state callback. It then registers the binding with
 * BindToManager on the host's BindingManager. The overloads differ only in what the command
 * receives: nothing, a parameter captured when binding, or the event's own arguments (paint
 * arguments are wrapped first). FindBindingFormHost walks the UI element tree and then the Windows
 * Forms control tree, and returns the first host or registered manager it meets.
 */
using SELVEREN.CFMvvm.Binding;
using SELVEREN.CFMvvm.Resco;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.UIElements
{
	/// <summary>
	/// Method extensions for event to command binding in <see cref="UIElement"/>.
	/// </summary>
	public static class UIElementBindingExtensions
	{
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindClick(this UIElement element, string property)
		{
			// The element is captured by every subscribe lambda and is the starting point of the
			// host search, so a null element is rejected first; the exception names the parameter.
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// The host is looked up before the command is built, so an element with no reachable
			// host throws InvalidOperationException and no command binding is created.
			var bindingHost = FindBindingFormHost(element);
			// The factory turns the command's parameterless action into a UIMouseEventHandler that
			// ignores sender and args. The add and remove lambdas let the binding attach and
			// detach its handler. The last lambda copies the can-execute state into Enabled, so a
			// click command that cannot run also disables the element.
			var command = new EventToCommandBinding<UIMouseEventHandler>(
				action => (sender, args) => action(),
				h => element.Click += h,
				h => element.Click -= h,
				canExecute => element.Enabled = canExecute);
			
			// The command is registered under the given view-model property name on the host's
			// manager; the method returns the command, so the caller keeps a reference to it.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindClick<T>(this UIElement element, string property, T commandParameter)
		{
			// This check stops a null element before the captured parameter or the host search is
			// used.
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// As in the other overloads, an element with no binding host throws here.
			var bindingHost = FindBindingFormHost(element);
			// The commandParameter is captured by the closure when binding, so every click passes
			// that same value, whatever the event arguments hold. A reference-type parameter is
			// shared, not copied, so changes made to it later are visible to the command.
			var command = new EventToCommandBinding<UIMouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.Click += h,
				h => element.Click -= h,
				canExecute => element.Enabled = canExecute);

			// The generic binding is registered the same way as the parameterless one.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIMouseEventArgs> BindClickWithArgs(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The event's own UIMouseEventArgs instance reaches the command unchanged, for example
			// so that it can read the click position. Enabled still follows the can-execute state.
			var command = new EventToCommandBinding<UIMouseEventHandler, UIMouseEventArgs>(
				action => (sender, args) => action(args),
				h => element.Click += h,
				h => element.Click -= h,
				canExecute => element.Enabled = canExecute);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		public static CommandBinding<UIContextMenuPopupEventArgs> BindContextMenuPopup(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// No enabled-state callback is passed here, so unlike the click bindings, this
			// command's can-execute state never changes Enabled.
			var command = new EventToCommandBinding<UIContextMenuPopupEventHandler, UIContextMenuPopupEventArgs>(
				action => (sender, args) => action(args),
				h => element.ContextMenuPopup += h,
				h => element.ContextMenuPopup -= h);

			// The context menu arguments reach the command as the same object the element raised.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		public static CommandBinding<T> BindContextMenuPopup<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The captured commandParameter replaces the popup arguments, so the command cannot
			// see them.
			var command = new EventToCommandBinding<UIContextMenuPopupEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.ContextMenuPopup += h,
				h => element.ContextMenuPopup -= h);

			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindDisposed(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The Disposed event is reached through the Component type, and the parameterless
			// action runs once for each time the element raises it.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => ((Component)element).Disposed += h,
				h => ((Component)element).Disposed -= h);
			
			// The element is disposed only after binding, so the host must already be found when
			// this method runs, not when the element goes away.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindDisposed<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The captured value is passed on disposal. It was fixed when this method ran.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => ((Component)element).Disposed += h,
				h => ((Component)element).Disposed -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<CancelEventArgs> BindGettingFocus(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The CancelEventArgs instance the element raised is passed directly, so a command
			// that sets Cancel changes the object that the element reads after the handler
			// returns.
			var command = new EventToCommandBinding<CancelEventHandler, CancelEventArgs>(
				action => (sender, args) => action(args),
				h => element.GettingFocus += h,
				h => element.GettingFocus -= h);
			
			// Registered under the view-model property name, like the other bindings.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindGettingFocus<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is passed instead of the CancelEventArgs, so this overload
			// cannot cancel the focus change.
			var command = new EventToCommandBinding<CancelEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.GettingFocus += h,
				h => element.GettingFocus -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindGotFocus(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// GotFocus has plain EventHandler arguments, which are dropped, and the command runs
			// with no argument.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => element.GotFocus += h,
				h => element.GotFocus -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindGotFocus<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// Each GotFocus passes the value captured when binding.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.GotFocus += h,
				h => element.GotFocus -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIInvalidateEventArgs> BindInvalidated(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The UIInvalidateEventArgs object is handed to the command for each Invalidated
			// raise.
			var command = new EventToCommandBinding<UIInvalidateEventHandler, UIInvalidateEventArgs>(
				action => (sender, args) => action(args),
				h => element.Invalidated += h,
				h => element.Invalidated -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindInvalidated<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The invalidation arguments are discarded in favour of the captured parameter.
			var command = new EventToCommandBinding<UIInvalidateEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.Invalidated += h,
				h => element.Invalidated -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<KeyEventArgs> BindKeyDown(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The KeyEventArgs instance is passed unchanged, so the command reads the key data
			// from the object the element raised, and any change it makes to that object lands on
			// that same instance.
			var command = new EventToCommandBinding<KeyEventHandler, KeyEventArgs>(
				action => (sender, args) => action(args),
				h => element.KeyDown += h,
				h => element.KeyDown -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindKeyDown<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The key data is dropped, and only the captured parameter reaches the command.
			var command = new EventToCommandBinding<KeyEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.KeyDown += h,
				h => element.KeyDown -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<KeyPressEventArgs> BindKeyPress(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// KeyPress supplies KeyPressEventArgs, carrying the typed character rather than key
			// codes. It is passed through as the same object.
			var command = new EventToCommandBinding<KeyPressEventHandler, KeyPressEventArgs>(
				action => (sender, args) => action(args),
				h => element.KeyPress += h,
				h => element.KeyPress -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindKeyPress<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter replaces the KeyPressEventArgs.
			var command = new EventToCommandBinding<KeyPressEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.KeyPress += h,
				h => element.KeyPress -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<KeyEventArgs> BindKeyUp(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// This uses the same KeyEventHandler shape as KeyDown but attaches to KeyUp, so a
			// command bound by both methods runs once per press and once per release.
			var command = new EventToCommandBinding<KeyEventHandler, KeyEventArgs>(
				action => (sender, args) => action(args),
				h => element.KeyUp += h,
				h => element.KeyUp -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindKeyUp<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is sent on every KeyUp.
			var command = new EventToCommandBinding<KeyEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.KeyUp += h,
				h => element.KeyUp -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindLayoutChanged(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// LayoutChanged arguments are discarded, and the command runs with no argument.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => element.LayoutChanged += h,
				h => element.LayoutChanged -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindLayoutChanged<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is passed on each layout change.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.LayoutChanged += h,
				h => element.LayoutChanged -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindLostFocus(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// LostFocus arguments are dropped, like those of GotFocus.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => element.LostFocus += h,
				h => element.LostFocus -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindLostFocus<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is passed on each LostFocus.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.LostFocus += h,
				h => element.LostFocus -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIMouseEventArgs> BindMouseDown(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// MouseDown passes its UIMouseEventArgs through. Unlike the Click bindings, no
			// enabled-state callback is given, so the element stays enabled whatever the command's
			// can-execute state.
			var command = new EventToCommandBinding<UIMouseEventHandler, UIMouseEventArgs>(
				action => (sender, args) => action(args),
				h => element.MouseDown += h,
				h => element.MouseDown -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindMouseDown<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is sent for every MouseDown.
			var command = new EventToCommandBinding<UIMouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.MouseDown += h,
				h => element.MouseDown -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIMouseEventArgs> BindMouseGestureStarted(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The gesture-start mouse arguments are passed through unchanged.
			var command = new EventToCommandBinding<UIMouseEventHandler, UIMouseEventArgs>(
				action => (sender, args) => action(args),
				h => element.MouseGestureStarted += h,
				h => element.MouseGestureStarted -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindMouseGestureStarted<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter replaces the gesture arguments.
			var command = new EventToCommandBinding<UIMouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.MouseGestureStarted += h,
				h => element.MouseGestureStarted -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIMouseEventArgs> BindMouseMove(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// Every MouseMove raise runs the command once, with that raise's own UIMouseEventArgs
			// object.
			var command = new EventToCommandBinding<UIMouseEventHandler, UIMouseEventArgs>(
				action => (sender, args) => action(args),
				h => element.MouseMove += h,
				h => element.MouseMove -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindMouseMove<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// Every MouseMove passes the same captured value, so this overload cannot tell
			// positions apart.
			var command = new EventToCommandBinding<UIMouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.MouseMove += h,
				h => element.MouseMove -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<UIMouseEventArgs> BindMouseUp(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// MouseUp arguments are passed through, with no enabled-state callback.
			var command = new EventToCommandBinding<UIMouseEventHandler, UIMouseEventArgs>(
				action => (sender, args) => action(args),
				h => element.MouseUp += h,
				h => element.MouseUp -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindMouseUp<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is sent for every MouseUp.
			var command = new EventToCommandBinding<UIMouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.MouseUp += h,
				h => element.MouseUp -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}


		/// <summary>
		/// A command takes a single argument, but a paint handler receives both UIPaintEventArgs
		/// and a Rectangle. This class bundles the two so that BindPaint can pass them as one
		/// object.
		/// </summary>
		public class WrappedUIPaintEventArgs
		{
			public WrappedUIPaintEventArgs(UIPaintEventArgs args, Rectangle rect)
			{
				// Both values are stored as given. The setters are private, so the pair cannot be
				// changed after construction.
				Args = args;
				Rect = rect;
			}

			public UIPaintEventArgs Args { get; private set; }
			public Rectangle Rect { get; private set; }
		}

		public static CommandBinding<WrappedUIPaintEventArgs> BindPaint(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The UIPaintEventHandler has three parameters. The factory builds a new wrapper for
			// each Paint raise, pairing that raise's args with its rectangle.
			var command = new EventToCommandBinding<UIPaintEventHandler, WrappedUIPaintEventArgs>(
				action => (sender, args, rect) => action(new WrappedUIPaintEventArgs(args, rect)),
				h => element.Paint += h,
				h => element.Paint -= h);

			// Registered like the other bindings. The command parameter type is the wrapper, not
			// UIPaintEventArgs.
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		public static CommandBinding<T> BindPaint<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The paint arguments and the rectangle are both discarded, and only the captured
			// parameter reaches the command.
			var command = new EventToCommandBinding<UIPaintEventHandler, T>(
				action => (sender, args, rect) => action(commandParameter),
				h => element.Paint += h,
				h => element.Paint -= h);

			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		public static CommandBinding BindParentChanged(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// ParentChanged runs the parameterless action. Because the host was found from the
			// parent chain at bind time, the binding stays on that host's manager even after the
			// parent changes.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => element.ParentChanged += h,
				h => element.ParentChanged -= h);

			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		public static CommandBinding<T> BindParentChanged<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is passed on each parent change.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.ParentChanged += h,
				h => element.ParentChanged -= h);

			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}


		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="uiElement">The <see cref="UIElement"/> that the property will be bound to.</param>
		/// <param name="targetProperty">The <see cref="UIElement"/> property to bind to - e.g. "Text".</param>
		/// <param name="sourceProperty">Name of the property in ViewModel - e.g. "PersonName".</param>
		/// <param name="valueChangedHandler">A method to be called when the target property will be changed.</param>
		/// <typeparam name="T">The type of property you are binding, must be the same as the property of <paramref name="sourceProperty"/>.</typeparam>
		public static PropertyBinding<T> BindUIProperty<T>(this UIElement uiElement, string targetProperty, string sourceProperty, Action<object, UIPropertyBindingChangedEventArgs<T>> valueChangedHandler)
		{
			// The property target is built before the host search, with the optional change
			// handler attached. Unlike the command overloads, there is no null check of its own
			// here, so a null element fails inside the target or the host search.
			var target = new UIPropertyBindingTarget<T>(uiElement, targetProperty, valueChangedHandler);
			var bindingHost = FindBindingFormHost(uiElement);
			// The PropertyBinding created by the manager is returned directly, so the caller can
			// keep or later use the binding that links the element property to the view-model
			// property.
			return BindingManager.BindToManager(bindingHost.BindingManager, target, sourceProperty);
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="uiElement">The <see cref="UIElement"/> that the property will be bound to.</param>
		/// <param name="targetProperty">The <see cref="UIElement"/> property to bind to - e.g. "Text".</param>
		/// <param name="sourceProperty">Name of the property in ViewModel - e.g. "PersonName".</param>
		/// <typeparam name="T">The type of property you are binding, must be the same as the property of <paramref name="sourceProperty"/>.</typeparam>
		public static PropertyBinding<T> BindUIProperty<T>(this UIElement uiElement, string targetProperty, string sourceProperty)
		{
			// The same as the overload above, but without a change handler.
			var target = new UIPropertyBindingTarget<T>(uiElement, targetProperty);
			var bindingHost = FindBindingFormHost(uiElement);
			return BindingManager.BindToManager(bindingHost.BindingManager, target, sourceProperty);
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="uiControl">The <see cref="UIControl"/> that the property will be bound to.</param>
		/// <param name="targetProperty">The <see cref="UIControl"/> property to bind to - e.g. "Text".</param>
		/// <param name="sourceProperty">Name of the property in ViewModel - e.g. "PersonName".</param>
		/// <param name="valueChangedHandler">A method to be called when the target property will be changed.</param>
		/// <typeparam name="T">The type of property you are binding, must be the same as the property of <paramref name="sourceProperty"/>.</typeparam>
		public static PropertyBinding<T> BindUIProperty<T>(this UIControl uiControl, string targetProperty, string sourceProperty, Action<object, UIPropertyBindingChangedEventArgs<T>> valueChangedHandler)
		{
			// The UIControl overload builds its target from the control and searches for a host
			// from the control itself, so a control that is an IBindingHost or has a registered
			// manager binds to itself.
			var target = new UIPropertyBindingTarget<T>(uiControl, targetProperty, valueChangedHandler);
			var bindingHost = FindBindingFormHost(uiControl);
			return BindingManager.BindToManager(bindingHost.BindingManager, target, sourceProperty);
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="uiControl">The <see cref="UIControl"/> that the property will be bound to.</param>
		/// <param name="targetProperty">The <see cref="UIControl"/> property to bind to - e.g. "Text".</param>
		/// <param name="sourceProperty">Name of the property in ViewModel - e.g. "PersonName".</param>
		/// <typeparam name="T">The type of property you are binding, must be the same as the property of <paramref name="sourceProperty"/>.</typeparam>
		public static PropertyBinding<T> BindUIProperty<T>(this UIControl uiControl, string targetProperty, string sourceProperty)
		{
			// The UIControl version without a change handler. The host search is the same.
			var target = new UIPropertyBindingTarget<T>(uiControl, targetProperty);
			var bindingHost = FindBindingFormHost(uiControl);
			return BindingManager.BindToManager(bindingHost.BindingManager, target, sourceProperty);
		}
		
		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <returns>A <see cref="CommandBinding"/>.</returns>
		public static CommandBinding BindVisibleChanged(this UIElement element, string property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			var bindingHost = FindBindingFormHost(element);
			// VisibleChanged arguments are dropped, and the command runs with no argument on each
			// visibility change.
			var command = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => element.VisibleChanged += h,
				h => element.VisibleChanged -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="property">Property.</param>
		/// <param name="commandParameter">Command parameter.</param>
		/// <typeparam name="T">Command parameter type.</typeparam>
		/// <returns>A <see cref="CommandBinding&lt;&gt;"/>.</returns>
		public static CommandBinding<T> BindVisibleChanged<T>(this UIElement element, string property, T commandParameter)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			var bindingHost = FindBindingFormHost(element);
			// The captured parameter is passed on each visibility change.
			var command = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => element.VisibleChanged += h,
				h => element.VisibleChanged -= h);
			
			BindingManager.BindToManager(bindingHost.BindingManager, command, property);
			return command;
		}

		/// <summary>
		/// Experimental, not tested!
		/// </summary>
		/// <param name="element">Element.</param>
		/// <returns>A <see cref="IBindingHost"/>.</returns>
		public static IBindingHost FindBindingFormHost(this UIElement element)
		{
			// The search order is: the element itself; a manager registered on the element when it
			// is a UIControl; each UI ancestor; the top ancestor's ElementContainer; that
			// container's registered manager; then each Windows Forms parent. Example: element E
			// sits in panel P inside root R, and R is hosted in control C on a form F that
			// implements IBindingHost. P and R fail both tests, R has no parent, C is not a host
			// and has no manager, so the search reaches C.Parent and returns F.
			if (element is IBindingHost)
			{
				return (IBindingHost)element;
			}
			
			BindingManager manager;
			// Only UIControl instances can have a manager registered through
			// UIControlBindingManager, so plain elements skip straight to the parent walk.
			var control = element as UIControl;
			if (control != null)
			{
				manager = UIControlBindingManager.FindManager(control);
				if (manager != null)
				{
					// Each call wraps a found manager in a new BindingHost; the wrapper is not
					// cached between calls.
					return new BindingHost(manager);
				}
			}
			
			var parent = element.Parent;
			// This is set to the first parent, or to the element itself when it is a root UIControl,
			// so that a root control reaches the ElementContainer stage through its own container.
			UIControl parentControl = parent ?? control;
			while (parent != null)
			{
				// At each level, an ancestor that implements IBindingHost wins over any manager
				// registered on it, and the nearest ancestor wins over those further up.
				parentControl = parent;
			
				// IBindingForm should be before UIControl as forms are UIControls as well.
				var bindingHost = parentControl as IBindingHost;
				if (bindingHost != null)
				{
					return bindingHost;
				}
			
				// Bonus: look for managers bound directly to UIControl
				manager = UIControlBindingManager.FindManager(parentControl);
				if (manager != null)
				{
					return new BindingHost(manager);
				}

				// The walk stops when a parent is null. parentControl then holds the topmost UI
				// ancestor, which is the only one whose container is checked below.
				parent = parentControl.Parent;
			}
			
			// From here on, control refers to the topmost UI ancestor, not to the original
			// element.
			control = parentControl;

			// The search fails at this point if the element had no parent or if its top ancestor
			// is not placed in an ElementContainer. In both cases there is no Windows Forms
			// control to continue from.
			if (control == null || ((UIRectangle)parentControl).ElementContainer == null)
			{
				throw new InvalidOperationException("The element does not belong to a binding manager.");
			}

			// The container that hosts the UI tree is itself checked for IBindingHost before any
			// registered manager is looked up.
			var container = ((UIRectangle)control).ElementContainer as IBindingHost;
			if (container != null)
			{
				return container;
			}
			
			// Bonus: look for managers bound directly to home Control
			manager = ControlBindingManager.FindManager((Control)((UIRectangle)control).ElementContainer);
			if (manager != null)
			{
				return new BindingHost(manager);
			}
			
			// The search continues up the ordinary Windows Forms Parent chain, starting above the
			// container, because the container itself was already checked.
			for (Control tryParent = ((Control)((UIRectangle)control).ElementContainer).Parent; tryParent != null;
				tryParent = tryParent.Parent)
			{
				// IBindingForm should be before UIControl as forms are UIControls as well.
				var bindingHost = tryParent as IBindingHost;
				// As in the UI tree, a host is preferred over a manager on the same control.
				if (bindingHost != null)
				{
					return bindingHost;
				}
			
				// Bonus: look for managers bound directly to Control
				manager = ControlBindingManager.FindManager(tryParent);
				// A manager registered on this Windows Forms control is wrapped in a new
				// BindingHost and returned.
				if (manager != null)
				{
					return new BindingHost(manager);
				}
			}
			
			// Reached only when neither tree holds a host or a registered manager. All Bind
			// methods pass this exception on to their caller.
			throw new InvalidOperationException("The element does not belong to a binding manager.");
		}
	}
}
