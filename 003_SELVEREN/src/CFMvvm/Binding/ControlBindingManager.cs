using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// A binding manager registered on a Windows Forms control: it answers for the control and the
	/// controls inside it, marshals to the control's thread and is disposed with the control.
	/// </summary>
	public class ControlBindingManager : BindingManager
	{
		private static readonly Dictionary<Control, BindingManager> RegisteredManagers = new Dictionary<Control, BindingManager>();

		private readonly Control _control;

		public ControlBindingManager([ValidatedNotNull] Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			_control = control;
			lock (RegisteredManagers)
			{
				RegisteredManagers.Add(control, this);
			}
			_control.Disposed += WhenControlIsDisposed;
		}

		public override bool Active
		{
			get { return base.Active && !_control.IsDisposed; }
		}

		/// <summary>
		/// Finds the manager registered on the control, or null.
		/// </summary>
		public static BindingManager FindManager(Control control)
		{
			BindingManager manager;
			lock (RegisteredManagers)
			{
				return RegisteredManagers.TryGetValue(control, out manager) ? manager : null;
			}
		}

		public override void InvokeSafe(Action action)
		{
			if (_control.InvokeRequired)
				_control.Invoke(action);
			else
				action();
		}

		public override void BeginInvokeSafe(Action action)
		{
			if (_control.InvokeRequired)
				_control.BeginInvoke(action);
			else
				action();
		}

		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_control.Disposed -= WhenControlIsDisposed;
				lock (RegisteredManagers)
				{
					BindingManager registered;
					if (RegisteredManagers.TryGetValue(_control, out registered) && registered == this)
						RegisteredManagers.Remove(_control);
				}
			}

			base.Dispose(disposing);
		}

		private void WhenControlIsDisposed(object sender, EventArgs e)
		{
			Dispose();
		}
	}

	/// <summary>
	/// The binding manager of a <see cref="BindingForm"/>.
	/// </summary>
	public class BindingFormBindingManager : ControlBindingManager
	{
		public BindingFormBindingManager(BindingForm form) : base(form)
		{
		}
	}
}
