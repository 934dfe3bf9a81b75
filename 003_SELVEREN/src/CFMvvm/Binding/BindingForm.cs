/*
 * Form base class that keeps its DataContext in a binding manager created for the form. The
 * manager's DataContextChanged event is forwarded to the overridable OnDataContextChanged, and
 * disposal reaches the manager after the form itself.
 */
using System;
using System.Windows.Forms;

namespace SELVEREN.CFMvvm.Binding
{
	public class BindingForm : SmartForm, IBindingHost
	{
		protected BindingForm()
		{
			BindingManager = new BindingFormBindingManager(this);
			BindingManager.DataContextChanged += WhenDataContextChanges;
		}

		public BindingManager BindingManager { get; private set; }

		public object DataContext
		{
			get
			{
				return BindingManager.DataContext;
			}
			set
			{
				BindingManager.DataContext = value;
			}
		}

		protected virtual void OnDataContextChanged()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			BindingManager.Dispose(disposing);
		}

		private void WhenDataContextChanges(object sender, EventArgs e)
		{
			OnDataContextChanged();
		}
	}
}
