using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// A named property of the data context, or of a fixed owner, that a binding follows. It calls
	/// back on attaching and whenever the source raises PropertyChanged for it.
	/// </summary>
	internal sealed class SourceProperty
	{
		private readonly BindingManager _manager;
		private readonly object _owner;
		private readonly Action _changed;
		private object _source;
		private INotifyPropertyChanged _notifier;
		private bool _writing;

		public SourceProperty(BindingManager manager, object owner, string name, Action changed)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			_manager = manager;
			_owner = owner;
			Name = name;
			_changed = changed;
		}

		public string Name { get; private set; }

		public object Source
		{
			get { return _source; }
		}

		public bool HasFixedOwner
		{
			get { return _owner != null; }
		}

		public void Attach(object dataContext)
		{
			Detach();
			_source = _owner ?? dataContext;
			_notifier = _source as INotifyPropertyChanged;
			if (_notifier != null)
				_notifier.PropertyChanged += WhenSourcePropertyChanges;
			Notify();
		}

		public void Detach()
		{
			if (_notifier != null)
				_notifier.PropertyChanged -= WhenSourcePropertyChanges;
			_notifier = null;
			_source = null;
		}

		public object GetValue()
		{
			return _source == null ? null : GetProperty().GetValue(_source, null);
		}

		/// <summary>
		/// Writes the source; the PropertyChanged it raises meanwhile is not sent back.
		/// </summary>
		public void SetValue(object value)
		{
			var property = GetProperty();
			_writing = true;
			try
			{
				property.SetValue(_source, ConvertValue(value, property.PropertyType), null);
			}
			finally
			{
				_writing = false;
			}
		}

		/// <summary>
		/// Converts a value to the type: null becomes the type's default, other values go through
		/// Convert.ChangeType (for a Nullable, to its underlying type).
		/// </summary>
		public static object ConvertValue(object value, Type type)
		{
			if (value == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture);
		}

		private PropertyInfo GetProperty()
		{
			var property = _source.GetType().GetProperty(Name);
			if (property == null)
				throw new MissingMemberException(_source.GetType().FullName, Name);
			return property;
		}

		private void Notify()
		{
			try
			{
				_changed();
			}
			catch (Exception ex)
			{
				BindingManager.RaiseBindingError(ex);
			}
		}

		private void WhenSourcePropertyChanges(object sender, PropertyChangedEventArgs e)
		{
			if (_writing || !_manager.Active)
				return;
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == Name)
				Notify();
		}
	}
}
