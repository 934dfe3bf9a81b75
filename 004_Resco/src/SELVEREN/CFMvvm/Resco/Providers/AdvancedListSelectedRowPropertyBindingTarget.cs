namespace SELVEREN.CFMvvm.Resco.Providers
{
    using global::Resco.Controls.AdvancedList;
    using SELVEREN.CFMvvm.Binding;
    using System;

    /// <summary>
    /// Provides binding target for the AL selected row.
    /// </summary>
    /// <typeparam name="T">Type of the model behind the selcted row.</typeparam>
    public class AdvancedListSelectedRowPropertyBindingTarget<T> : PropertyBindingTarget<T>
    {
        /// <summary>
        /// The AL control.
        /// </summary>
        private readonly global::Resco.Controls.AdvancedList.AdvancedList _advancedList;
        
        /// <summary>
        /// Indicates whether member is internally setting the value.
        /// </summary>
        private bool _internallySettingValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedListSelectedRowPropertyBindingTarget{T}"/> class.
        /// </summary>
        /// <param name="advancedList">The advanced list.</param>
        /// <param name="bindingMode">Specified the mode of the binding.</param>
        /// <exception cref="ArgumentNullException">advancedList</exception>
        public AdvancedListSelectedRowPropertyBindingTarget(
            [ValidatedNotNull] global::Resco.Controls.AdvancedList.AdvancedList advancedList,
            BindingMode bindingMode)
            : base(bindingMode, false)
        {
            if (advancedList == null)
            {
                throw new ArgumentNullException("advancedList");
            }

            this._advancedList = advancedList;

            this.AttachBinding();
        }

        /// <summary>
        /// Synchronizes the binding and ensures nothing is synchronized afterwards. 
        /// </summary>
        /// <remarks>
        /// An overriding must call the base method.
        /// </remarks>
        public override void DetachBinding()
        {
            this._advancedList.RowSelect -= this.WhenRowIsSelected;
            base.DetachBinding();
        }

        /// <summary>
        /// Handles the validation errors.
        /// </summary>
        /// <param name="validationError">The validation error.</param>
        /// <remarks>
        /// Method does NOT validate errors because of the AL as a host.
        /// </remarks>
        public override void HandleValidationError(string validationError)
        {
        }

        /// <summary>
        /// Gets the current value on the target.
        /// </summary>
        /// <returns>
        /// The data source item of the selected row, or the default value of <typeparamref name="T"/>.
        /// </returns>
        protected override T GetCurrentTargetValue()
        {
            var list = this._advancedList.DataSource as System.Collections.IList;
            var row = this._advancedList.SelectedRow;
            return list != null && row != null ? (T)list[row.Index] : default(T);
        }

        /// <summary>
        /// Synchronizes the target with the data from binding <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The data for synchronization with the target.</param>
        protected override void SyncTargetValue(T value)
        {
            Action select = () =>
                {
                    var list = this._advancedList.DataSource as System.Collections.IList;
                    int index = list != null ? list.IndexOf(value) : -1;
                    this._internallySettingValue = true;
                    try
                    {
                        this._advancedList.SelectedRow = index >= 0 ? this._advancedList.DataRows[index] : null;
                    }
                    finally
                    {
                        this._internallySettingValue = false;
                    }
                };

            // Deferred while the list has a window, so that a data source bound in the same
            // update is in place first; BeginInvoke would throw before the handle exists.
            if (this._advancedList.IsHandleCreated)
            {
                this._advancedList.BeginInvoke(select);
            }
            else
            {
                select();
            }
        }

        /// <summary>
        /// Attaches this binding instance to handle of the target events.
        /// </summary>
        private void AttachBinding()
        {
            this._advancedList.RowSelect += this.WhenRowIsSelected;
        }

        /// <summary>
        /// Handles the <see cref="Controls.AdvancedList.AdvancedList.RowSelect"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RowEventArgs"/> instance containing the event data.</param>
        private void WhenRowIsSelected(object sender, RowEventArgs e)
        {
            if (!this._internallySettingValue)
            {
                this.SetValueFromTarget(this.GetCurrentTargetValue());
            }
        }
    }
}
