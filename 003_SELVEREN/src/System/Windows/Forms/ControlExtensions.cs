/*
 * Extension methods that connect Windows Forms control events to commands, and control properties
 * to source properties, through the binding manager of whichever binding host owns the control.
 * Every method follows the same path: it rejects a null target, resolves the host with
 * FindBindingHost, builds a binding and passes it with a property name to the host's
 * BindingManager.BindToManager, then returns it to the caller. An EventToCommandBinding gets three
 * things: a factory that turns the binding's invoke action into a delegate of the event's handler
 * type, plus add and remove lambdas, so the binding itself subscribes and unsubscribes. Overloads
 * differ only in what reaches the command: nothing, the event args, a value fixed at bind time, or
 * a value produced by a function at click time. Because the host is looked up once when binding,
 * the control must already be the host or be placed under one; otherwise the call throws
 * InvalidOperationException.
 */
using System;
using System.ComponentModel;
using SELVEREN.CFMvvm.Binding;


namespace System.Windows.Forms
{
	public static class ControlExtensions
	{
		/// <summary>
		/// The handler ignores sender and EventArgs and calls the parameterless action, so the
		/// command learns nothing about the click itself. A null control throws
		/// ArgumentNullException before any host lookup is tried.
		/// </summary>
		public static CommandBinding BindClick(this Control control, string property)
		{
			if (control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			// The first lambda receives the binding's invoke action and returns the EventHandler
			// that calls it. The add and remove lambdas close over the control, so the binding
			// attaches and detaches that handler itself and this method never touches Click
			// directly.
			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.Click += h,
				h => control.Click -= h);
			// Whatever BindToManager returns is discarded; the caller gets the same binding
			// instance that was registered.
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The closure captures commandParameter when the method is called, so every click passes
		/// that same value. For a reference type it passes the same object, in whatever state it is
		/// in at click time.
		/// </summary>
		public static CommandBinding<T> BindClick<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			// The two type arguments are the event's handler type and the command's parameter
			// type. The event args are dropped in favour of the captured value.
			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Click += h,
				h => control.Click -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Binds the button's click to the specified property as a command.
		/// </summary>
		/// <returns>The command binding.</returns>
		/// <param name="button">Button.</param>
		/// <param name="property">Property.</param>
		public static CommandBinding BindCommand(this Button button, string property)
		{
			// Button derives from Control, so this forwards to BindClick unchanged. A null button
			// is therefore reported with the parameter name "control".
			return BindClick(button, property);
		}

		/// <summary>
		/// Binds the button's click event to a specified parameterized method.
		/// </summary>
		/// <returns>The command.</returns>
		/// <param name="button">Button.</param>
		/// <param name="property">Property.</param>
		/// <param name="parameter">Parameter.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static CommandBinding<T> BindCommand<T>(this Button button, string property, T parameter)
		{
			// Forwards to the parameterised BindClick, so the parameter is fixed at bind time. Use
			// the Func overload when it has to be read on each click.
			return BindClick(button, property, parameter);
		}

		/// <summary>
		/// Binds a function to a button's click event.
		/// </summary>
		/// <returns>The command.</returns>
		/// <param name="button">Button.</param>
		/// <param name="property">Property.</param>
		/// <param name="parameterFunc">Parameter func.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static CommandBinding<T> BindCommand<T>(this Button button, string property, Func<T> parameterFunc)
		{
			if(button == null) 
			{
				throw new ArgumentNullException("button");
			}
			IBindingHost host = FindBindingHost(button);

			// The type arguments are handler, event args and parameter. The handler forwards the
			// EventArgs, the fourth lambda lets the binding push a boolean into button.Enabled,
			// and the last lambda maps args to the parameter by calling parameterFunc and ignoring
			// args. For example, if parameterFunc returns a text box's Text and the user types
			// "42" before clicking, the command receives "42".
			var binding = new EventToCommandBinding<EventHandler, EventArgs, T>(
				action => (sender, args) => action(args),
				h => button.Click += h,
				h => button.Click -= h,
				can => button.Enabled = can,
				args => parameterFunc());
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// A MenuItem is not a Control, so it has no parent chain for FindBindingHost to walk. The
		/// caller therefore supplies the host, and the argument order differs from the Control
		/// overloads.
		/// </summary>
		public static CommandBinding<T> BindCommandWithParameter<T>(this MenuItem menuItem, Func<T> parameterFunc, IBindingHost host, string property)
		{
			if(menuItem == null) 
			{
				throw new ArgumentNullException("menuItem");
			}
			// Same shape as the Button Func overload: the parameter is read at click time, and the
			// binding can drive menuItem.Enabled.
			var binding = new EventToCommandBinding<EventHandler, EventArgs, T>(
				action => (sender, args) => action(args),
				h => menuItem.Click += h,
				h => menuItem.Click -= h,
				can => menuItem.Enabled = can,
				args => parameterFunc());
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs when the control raises Disposed, which lets view-model work hang off
		/// control teardown. The host is resolved now, while the control is still alive and
		/// parented.
		/// </summary>
		public static CommandBinding BindDisposed(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			// Disposed is an EventHandler event, so the same ignore-the-args adapter used for
			// Click applies.
			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.Disposed += h,
				h => control.Disposed -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		public static CommandBinding<T> BindDisposed<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Disposed += h,
				h => control.Disposed -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs on DoubleClick with no arguments. On controls that raise both events, a
		/// Click binding on the same control fires as well.
		/// </summary>
		public static CommandBinding BindDoubleClick(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.DoubleClick += h,
				h => control.DoubleClick -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed commandParameter replaces the event args on every double-click.
		/// </summary>
		public static CommandBinding<T> BindDoubleClick<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.DoubleClick += h,
				h => control.DoubleClick -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Setting Enabled to a different value raises EnabledChanged. Enabled changes made by
		/// another binding on the same control, such as the Button and MenuItem Func overloads,
		/// therefore also run this command.
		/// </summary>
		public static CommandBinding BindEnabledChanged(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.EnabledChanged += h,
				h => control.EnabledChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured commandParameter is sent on each EnabledChanged; the command cannot tell
		/// the new Enabled value from it.
		/// </summary>
		public static CommandBinding<T> BindEnabledChanged<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.EnabledChanged += h,
				h => control.EnabledChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs whenever the control raises GotFocus, with the event args dropped.
		/// </summary>
		public static CommandBinding BindGotFocus(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.GotFocus += h,
				h => control.GotFocus -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value is sent on every GotFocus, so one command can serve several controls
		/// that each pass a different parameter.
		/// </summary>
		public static CommandBinding<T> BindGotFocus<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.GotFocus += h,
				h => control.GotFocus -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// FindBindingHost runs immediately, so the control must already sit under a host even
		/// though its handle may not exist yet.
		/// </summary>
		public static CommandBinding BindHandleCreated(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.HandleCreated += h,
				h => control.HandleCreated -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value is sent each time HandleCreated fires; a control whose handle is
		/// recreated raises it again.
		/// </summary>
		public static CommandBinding<T> BindHandleCreated<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.HandleCreated += h,
				h => control.HandleCreated -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs when the control raises HandleDestroyed, with no arguments.
		/// </summary>
		public static CommandBinding BindHandleDestroyed(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.HandleDestroyed += h,
				h => control.HandleDestroyed -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed parameter is passed each time the handle is destroyed.
		/// </summary>
		public static CommandBinding<T> BindHandleDestroyed<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.HandleDestroyed += h,
				h => control.HandleDestroyed -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command receives the HelpEventArgs itself, so it can read MousePos or set Handled
		/// while the event is still being raised.
		/// </summary>
		public static CommandBinding<HelpEventArgs> BindHelpRequested(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			// Here the event args type doubles as the command's parameter type, so the factory
			// passes args straight through.
			var binding = new EventToCommandBinding<HelpEventHandler, HelpEventArgs>(
				action => (sender, args) => action(args),
				h => control.HelpRequested += h,
				h => control.HelpRequested -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value replaces the HelpEventArgs, so a command bound this way cannot mark the
		/// request as handled.
		/// </summary>
		public static CommandBinding<T> BindHelpRequested<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<HelpEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.HelpRequested += h,
				h => control.HelpRequested -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// KeyEventArgs reaches the command, so it can inspect KeyCode and modifiers or set Handled
		/// or SuppressKeyPress during the event.
		/// </summary>
		public static CommandBinding<KeyEventArgs> BindKeyDown(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyEventHandler, KeyEventArgs>(
				action => (sender, args) => action(args),
				h => control.KeyDown += h,
				h => control.KeyDown -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Only the captured value is sent, so the command cannot tell which key was pressed.
		/// </summary>
		public static CommandBinding<T> BindKeyDown<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.KeyDown += h,
				h => control.KeyDown -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// KeyPressEventArgs reaches the command, giving it KeyChar and the Handled flag.
		/// </summary>
		public static CommandBinding<KeyPressEventArgs> BindKeyPress(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyPressEventHandler, KeyPressEventArgs>(
				action => (sender, args) => action(args),
				h => control.KeyPress += h,
				h => control.KeyPress -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value replaces KeyPressEventArgs on every key press.
		/// </summary>
		public static CommandBinding<T> BindKeyPress<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyPressEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.KeyPress += h,
				h => control.KeyPress -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Same adapter as KeyDown but on KeyUp; the command receives KeyEventArgs.
		/// </summary>
		public static CommandBinding<KeyEventArgs> BindKeyUp(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyEventHandler, KeyEventArgs>(
				action => (sender, args) => action(args),
				h => control.KeyUp += h,
				h => control.KeyUp -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value is sent on each KeyUp; the key information is dropped.
		/// </summary>
		public static CommandBinding<T> BindKeyUp<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<KeyEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.KeyUp += h,
				h => control.KeyUp -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs whenever the control raises LostFocus, with no arguments.
		/// </summary>
		public static CommandBinding BindLostFocus(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.LostFocus += h,
				h => control.LostFocus -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value is sent on every LostFocus.
		/// </summary>
		public static CommandBinding<T> BindLostFocus<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.LostFocus += h,
				h => control.LostFocus -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// MouseEventArgs reaches the command, giving it the button, click count, position and
		/// wheel delta.
		/// </summary>
		public static CommandBinding<MouseEventArgs> BindMouseDown(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, MouseEventArgs>(
				action => (sender, args) => action(args),
				h => control.MouseDown += h,
				h => control.MouseDown -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value replaces MouseEventArgs, so position and button are not available to the
		/// command.
		/// </summary>
		public static CommandBinding<T> BindMouseDown<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.MouseDown += h,
				h => control.MouseDown -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs once for each MouseMove the control raises, which can be many times
		/// during a single drag.
		/// </summary>
		public static CommandBinding<MouseEventArgs> BindMouseMove(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, MouseEventArgs>(
				action => (sender, args) => action(args),
				h => control.MouseMove += h,
				h => control.MouseMove -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The same captured value is sent on every movement, so the command cannot tell positions
		/// apart.
		/// </summary>
		public static CommandBinding<T> BindMouseMove<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.MouseMove += h,
				h => control.MouseMove -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// MouseEventArgs is forwarded on MouseUp, so a command can pair it with a MouseDown
		/// binding.
		/// </summary>
		public static CommandBinding<MouseEventArgs> BindMouseUp(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, MouseEventArgs>(
				action => (sender, args) => action(args),
				h => control.MouseUp += h,
				h => control.MouseUp -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value is sent on each MouseUp.
		/// </summary>
		public static CommandBinding<T> BindMouseUp<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<MouseEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.MouseUp += h,
				h => control.MouseUp -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Unlike the event bindings, this returns whatever BindToManager produces for a property
		/// target. That is a PropertyBinding&lt;T&gt; tying the source property named by
		/// sourceProperty to the control's controlProperty.
		/// </summary>
		public static PropertyBinding<T> BindOneWayProperty<T>(this Control control, string controlProperty, string sourceProperty)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			// The null check and host lookup sit outside the try, so their exceptions propagate
			// without being logged.
			IBindingHost host = FindBindingHost(control);
			try
			{
				// The target is built from the control and its property name. Both constructing it
				// and registering it are covered by the catch below.
				var bindingTarget = new OneWayPropertyBindingTarget<T>(control, controlProperty);
				return host.BindingManager.BindToManager(bindingTarget, sourceProperty);
			}
			catch (Exception ex)
			{
				// Only the exception message is traced; the bare throw then rethrows the original
				// exception with its stack trace intact.
				TraceLogger.WriteLine(string.Format("Could not register one way property binding: {0}", ex.Message));
				throw;
			}
		}

		/// <summary>
		/// PaintEventArgs reaches the command. Its Graphics belongs to this paint pass and is
		/// usable only while the event is being handled.
		/// </summary>
		public static CommandBinding<PaintEventArgs> BindPaint(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<PaintEventHandler, PaintEventArgs>(
				action => (sender, args) => action(args),
				h => control.Paint += h,
				h => control.Paint -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value replaces PaintEventArgs, so a command bound this way has no Graphics
		/// to draw with.
		/// </summary>
		public static CommandBinding<T> BindPaint<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<PaintEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Paint += h,
				h => control.Paint -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Although this reacts to reparenting, the host was resolved once at bind time. Moving the
		/// control under a different host does not change which manager this binding is registered
		/// with.
		/// </summary>
		public static CommandBinding BindParentChanged(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.ParentChanged += h,
				h => control.ParentChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value is sent on every ParentChanged.
		/// </summary>
		public static CommandBinding<T> BindParentChanged<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.ParentChanged += h,
				h => control.ParentChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs on each Resize with no arguments. It can then read the new size from
		/// the view-model's side of the binding if it keeps one.
		/// </summary>
		public static CommandBinding BindResize(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.Resize += h,
				h => control.Resize -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value is sent on every Resize.
		/// </summary>
		public static CommandBinding<T> BindResize<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Resize += h,
				h => control.Resize -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs on each TextChanged, which means once per edit while the user types.
		/// </summary>
		public static CommandBinding BindTextChanged(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.TextChanged += h,
				h => control.TextChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value is sent rather than the new text; a command that needs the text must
		/// read it elsewhere.
		/// </summary>
		public static CommandBinding<T> BindTextChanged<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.TextChanged += h,
				h => control.TextChanged -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The command runs after validation has succeeded, with no arguments.
		/// </summary>
		public static CommandBinding BindValidated(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler>(
				action => (sender, args) => action(),
				h => control.Validated += h,
				h => control.Validated -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The captured value is sent on each Validated.
		/// </summary>
		public static CommandBinding<T> BindValidated<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<EventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Validated += h,
				h => control.Validated -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// CancelEventArgs reaches the command, which can set Cancel to true to keep focus on the
		/// control and stop Validated from being raised.
		/// </summary>
		public static CommandBinding<CancelEventArgs> BindValidating(this Control control, string property)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<CancelEventHandler, CancelEventArgs>(
				action => (sender, args) => action(args),
				h => control.Validating += h,
				h => control.Validating -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// The fixed value replaces CancelEventArgs, so a command bound this way cannot cancel
		/// validation.
		/// </summary>
		public static CommandBinding<T> BindValidating<T>(this Control control, string property, T commandParameter)
		{
			if(control == null) 
			{
				throw new ArgumentNullException("control");
			}
			IBindingHost host = FindBindingHost(control);

			var binding = new EventToCommandBinding<CancelEventHandler, T>(
				action => (sender, args) => action(commandParameter),
				h => control.Validating += h,
				h => control.Validating -= h);
			host.BindingManager.BindToManager(binding, property);
			return binding;
		}

		/// <summary>
		/// Searches outward from the control and returns the first match. At each level it first
		/// checks whether the control implements IBindingHost, then whether
		/// ControlBindingManager.FindManager has a manager for it, which is wrapped in a new
		/// BindingHost. The nearest level always wins. For example, with a TextBox in a Panel on a
		/// Form that implements IBindingHost and no registered managers, it checks TextBox, then
		/// Panel, then returns the Form. If the Panel had a manager, a BindingHost around that
		/// manager would be returned instead.
		/// </summary>
		public static IBindingHost FindBindingHost(this Control control)
		{
			if (control is IBindingHost)
			{
				return (IBindingHost)control;
			}
			// Registered managers are checked after the direct interface test, so a control that
			// implements IBindingHost is returned as itself even if it also has a manager.
			var controlBindingManager = ControlBindingManager.FindManager(control);
			if (controlBindingManager != null)
			{
				return new BindingHost(controlBindingManager);
			}
			// The walk follows Parent up to the top-level control, whose Parent is null, and
			// applies the same two checks at each level.
			Control parent = control.Parent;
			while (parent != null)
			{
				if (parent is IBindingHost)
				{
					return (IBindingHost)parent;
				}
				controlBindingManager = ControlBindingManager.FindManager(parent);
				if (controlBindingManager != null)
				{
					return new BindingHost(controlBindingManager);
				}
				parent = parent.Parent;
			}
			// Reached when no level matched, including for a control not yet added to any
			// container. Binding therefore has to happen after the control is placed under its
			// host.
			throw new InvalidOperationException("The control does not belong to a binding host.");
		}
	}
}
