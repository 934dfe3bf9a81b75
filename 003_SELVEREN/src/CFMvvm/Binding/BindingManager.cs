using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// Holds the bindings of a form or control and the data context they read from. Each binding
	/// follows a named property of the data context; setting the data context re-reads them all.
	/// </summary>
	public class BindingManager : IDisposable
	{
		private readonly List<KeyValuePair<IDetachableBinding, SourceProperty>> _bindings =
			new List<KeyValuePair<IDetachableBinding, SourceProperty>>();

		private object _dataContext;
		private bool _disposed;

		/// <summary>
		/// Raised for errors in reading, converting or writing bound values and in commands.
		/// </summary>
		public static event UnhandledExceptionEventHandler BindingError;

		public event EventHandler DataContextChanged;

		/// <summary>
		/// The view-model. Setting it, even to the same value, re-reads every binding.
		/// </summary>
		public object DataContext
		{
			get { return _dataContext; }
			set
			{
				_dataContext = value;
				OnDataContextChanged(value);
			}
		}

		/// <summary>
		/// Whether changes of the source are passed on to the targets.
		/// </summary>
		public virtual bool Active
		{
			get { return !_disposed; }
		}

		public static void RaiseBindingError(Exception exception)
		{
			var handler = BindingError;
			if (handler != null)
				handler(null, new UnhandledExceptionEventArgs(exception, false));
			else
				TraceLogger.WriteLine(string.Format("Binding error: {0}", exception));
		}

		public static void BindToManager(BindingManager manager, CommandBinding binding, string property)
		{
			if (manager == null)
				throw new ArgumentNullException("manager");

			manager.BindToManager(binding, property);
		}

		public static PropertyBinding<T> BindToManager<T>(BindingManager manager, PropertyBindingTarget<T> target, string property)
		{
			if (manager == null)
				throw new ArgumentNullException("manager");

			return manager.BindToManager(target, property);
		}

		/// <summary>
		/// Binds the command held by the data context's property to the command binding.
		/// </summary>
		public void BindToManager(CommandBinding binding, string property)
		{
			if (binding == null)
				throw new ArgumentNullException("binding");

			binding.BindingManager = this;
			SourceProperty source = null;
			source = new SourceProperty(this, null, property, () => UpdateCommand(binding, source));
			Register(binding, source);
		}

		public PropertyBinding<T> BindToManager<T>(PropertyBindingTarget<T> target, string property)
		{
			return BindToManager(target, null, property);
		}

		/// <summary>
		/// Binds the target to a property of a fixed owner instead of the data context; a null
		/// owner means the data context.
		/// </summary>
		public PropertyBinding<T> BindToManager<T>(PropertyBindingTarget<T> target, object propertyOwner, string property)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			var binding = new PropertyBinding<T>(this, target, propertyOwner, property);
			Register(binding, binding.Source);
			return binding;
		}

		public PropertyBinding<T> RegisterPropertyBinding<T>(PropertyBindingTarget<T> target, string property)
		{
			return BindToManager(target, property);
		}

		/// <summary>
		/// Runs the action on the thread that owns the bound controls and waits for it.
		/// </summary>
		public virtual void InvokeSafe(Action action)
		{
			action();
		}

		/// <summary>
		/// Runs the action on the thread that owns the bound controls, without waiting when
		/// called from another thread.
		/// </summary>
		public virtual void BeginInvokeSafe(Action action)
		{
			action();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Detaches every binding; the manager is inactive afterwards.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			_disposed = true;
			if (!disposing)
				return;

			foreach (var pair in _bindings.ToArray())
			{
				pair.Value.Detach();
				pair.Key.DetachBinding();
			}

			_bindings.Clear();
			DataContextChanged = null;
		}

		internal void Unregister(IDetachableBinding binding)
		{
			int index = _bindings.FindIndex(pair => pair.Key == binding);
			if (index < 0)
				return;

			_bindings[index].Value.Detach();
			_bindings.RemoveAt(index);
		}

		protected virtual void OnDataContextChanged(object dataContext)
		{
			foreach (var pair in _bindings.ToArray())
			{
				if (!pair.Value.HasFixedOwner)
					pair.Value.Attach(dataContext);
			}

			var handler = DataContextChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void Register(IDetachableBinding binding, SourceProperty source)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().Name);

			_bindings.Add(new KeyValuePair<IDetachableBinding, SourceProperty>(binding, source));
			source.Attach(_dataContext);
		}

		/// <summary>
		/// Registers the command now held by the source property, or clears it, then asks it
		/// whether it can execute (registering alone does not).
		/// </summary>
		private static void UpdateCommand(CommandBinding binding, SourceProperty source)
		{
			var command = source.Source != null ? (ICommand)source.GetValue() : null;
			if (command == null)
				binding.DetachCommand();
			else if (command != binding.Command)
				binding.RegisterCommand(command);

			binding.InvalidateCanExecute();
		}
	}
}
