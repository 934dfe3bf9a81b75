namespace SELVEREN.CFMvvm.Resco
{
    using System;
    using System.Collections.Generic;
    using global::Resco.UIElements;
    using global::Resco.UIElements.Controls;
    using SELVEREN.CFMvvm.Binding;

    /// <summary>
    /// Provides an implementation of the <see cref="BindingManager"/> for binding the detail view related classes using a dynamic binding. 
    /// </summary>
    public class UIControlBindingManager : BindingManager
    {
        /// <summary>
        /// A static dictionary instance for the registered control and a related manager pairs.
        /// </summary>
        private static readonly Dictionary<UIControl, BindingManager> RegisteredManagers = new Dictionary<UIControl, BindingManager>();
        
        /// <summary>
        /// The control to mange.
        /// </summary>
        private readonly UIControl _control;

        /// <summary>
        /// Indicates whether is the binding manager allowed to pass the <see cref="DataContext"/> to the <see cref="_control"/>.
        /// </summary>
        private bool _ignoreDataContextChange;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIControlBindingManager"/> class.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <exception cref="ArgumentNullException">control</exception>
        public UIControlBindingManager([ValidatedNotNull] UIControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this._control = control;
            this._control.Disposed += this.WhenControlIsDisposed;
            this._control.ParentChanged += this.WhenParentChanges;
            RegisteredManagers.Add(control, this);
            this._ignoreDataContextChange = true;
            this.DataContext = this._control.DataContext;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BindingManager"/> is active.
        /// </summary>
        /// <value>
        /// True if is active, otherwise false.
        /// </value>
        /// <remarks>
        /// This binding gets its state from its target control rectangle state
        /// </remarks>
        public override bool Active
        {
            get
            {
                bool visible = false;
                this.InvokeSafe(
                    () =>
                    {
                        visible = this._control.Visible;
                    });

                return visible;
            }
        }

        /// <summary>
        /// Finds the binding manager for the control if exists.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns>
        /// The binding manager instance if was for the control registered, otherwise null.
        /// </returns>
        public static BindingManager FindManager(UIControl control)
        {
            BindingManager bm;
            bool found = RegisteredManagers.TryGetValue(control, out bm);
            if (!found)
            {
                return null;
            }
            
            return bm;
        }

        /// <summary>
        /// Handles the dada context object changes.
        /// </summary>
        /// <param name="dataContext">The dada context.</param>
        protected override void OnDataContextChanged(object dataContext)
        {
            base.OnDataContextChanged(dataContext);

            if (!this._ignoreDataContextChange)
            {
                this._control.DataContext = dataContext;
            }
            
            this.TryToFindParentControl();

            this._ignoreDataContextChange = false;
        }

        /// <summary>
        /// Tries to find parent control.
        /// </summary>
        private void TryToFindParentControl()
        {
            if (!(this.DataContext is ControlViewModel))
            {
                return;
            }

            ControlViewModel context = this.DataContext as ControlViewModel;

            if (context.OwnerControl != null)
            {
                context.OwnerControl.ParentChanged -= this.WhenOwnerControlParentChanges;
            }

            UIElementControl parentControl = this._control.ElementContainer;

            for (UIControl controlParent = this._control.Parent; 
                parentControl == null && controlParent != null; 
                parentControl = controlParent.ElementContainer, controlParent = controlParent.Parent)
            {
                // Finding UIElementControl parent
            }

            if (parentControl != null)
            {
                context.OwnerControl = parentControl;
                parentControl.ParentChanged += this.WhenOwnerControlParentChanges;
                this.TryToFindParentForm();
            }
        }

        /// <summary>
        /// Tries to find parent form for the owner control.
        /// </summary>
        private void TryToFindParentForm()
        {
            if (!(this.DataContext is ControlViewModel))
            {
                return;
            }

            ControlViewModel context = (ControlViewModel)this.DataContext;

            context.ParentForm = null;
            for (System.Windows.Forms.Control parent = context.OwnerControl.Parent; parent != null; parent = parent.Parent)
            {
                BindingForm form = parent as BindingForm;
                if (form != null)
                {
                    context.ParentForm = form;
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the control disposed event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenControlIsDisposed(object sender, EventArgs e)
        {
            ControlViewModel context = this.DataContext as ControlViewModel;
            if (context != null && context.OwnerControl != null)
            {
                context.OwnerControl.ParentChanged -= this.WhenOwnerControlParentChanges;
            }

            this._control.ParentChanged -= this.WhenParentChanges;
            this.DataContext = null;
            this._control.Disposed -= this.WhenControlIsDisposed;
            RegisteredManagers.Remove(this._control);
            this.Dispose();
        }

        /// <summary>
        /// When the owner control parent changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenOwnerControlParentChanges(object sender, EventArgs e)
        {
            this.TryToFindParentForm();
        }

        /// <summary>
        /// When the parent changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenParentChanges(object sender, EventArgs e)
        {
            this.TryToFindParentControl();
        }
    }
}
