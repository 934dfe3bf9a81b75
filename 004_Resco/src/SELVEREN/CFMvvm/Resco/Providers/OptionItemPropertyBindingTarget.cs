namespace SELVEREN.CFMvvm.Resco.Providers
{
    using System.ComponentModel;
    using global::Resco.UIElements;
    using SELVEREN.CFMvvm.Binding;
    using System;

    /// <summary>
    /// Provides a binding target for the <see cref="OptionItem"/>.
    /// </summary>
    /// <typeparam name="T">Type to which is the value from target for termination converted.</typeparam>
    public class OptionItemPropertyBindingTarget<T> : PropertyBindingTarget<T>
    {
        /// <summary>
        /// The delegate function for getting the value from target.
        /// </summary>
        private readonly Func<T> _getCurrentValueFunc;
        
        /// <summary>
        /// The option item for which is this target generic property defined.
        /// </summary>
        private readonly OptionItem _optionItem;

        /// <summary>
        /// The option view in which contains the option item.
        /// </summary>
        private readonly UIOptionView _optionView;

        /// <summary>
        /// The delegate action for syncronization with the target.
        /// </summary>
        private readonly Action<T> _syncValueAction;
        
        /// <summary>
        /// The delegate function for validation of the value from the target.
        /// </summary>
        private readonly Func<bool> _validFunc;

        /// <summary>
        /// Indicates whether is the option item selected.
        /// </summary>
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionItemPropertyBindingTarget{T}"/> class.
        /// </summary>
        /// <param name="optionItem">The option item for which is this target generic property defined.</param>
        /// <param name="getCurrentValueFunc">The delegate function for getting the value from target.</param>
        /// <param name="syncValueAction">The delegate action for syncronization with the target.</param>
        /// <param name="validFunc">The delegate function for validation of the value from the target.</param>
        /// <param name="bindingMode">Specifies if the binding is about one way or two way binding.</param>
        /// <exception cref="ArgumentNullException">optionItem</exception>
        /// <exception cref="ArgumentNullException">getCurrentValueFunc</exception>
        /// <exception cref="ArgumentNullException">syncValueAction</exception>
        public OptionItemPropertyBindingTarget(
            [ValidatedNotNull] OptionItem optionItem,
            [ValidatedNotNull] Func<T> getCurrentValueFunc,
            [ValidatedNotNull] Action<T> syncValueAction,
            Func<bool> validFunc, BindingMode bindingMode)
            : base(bindingMode, validFunc != null)
        {
            if (optionItem == null)
            {
                throw new ArgumentNullException("optionItem");
            }

            if (getCurrentValueFunc == null)
            {
                throw new ArgumentNullException("getCurrentValueFunc");
            }

            if (syncValueAction == null)
            {
                throw new ArgumentNullException("syncValueAction");
            }

            this._optionItem = optionItem;
            this._getCurrentValueFunc = getCurrentValueFunc;
            this._syncValueAction = syncValueAction;
            this._validFunc = validFunc;

            this._optionView = optionItem.ParentCollection.Owner;

            if (bindingMode == BindingMode.TwoWay)
            {
                this._optionView.ItemChanged += this.WhenItemChanges;
            }

            if (this.ValidateErrors)
            {
                this._optionView.SelectionChanging += this.WhenSelectionIsChanging;
                this._optionView.SelectionChanged += this.WhenSelectionChanged;
                this._optionView.Validating += this.WhenItemIsValidating;
            }
        }

        /// <summary>
        /// Synchronizes the binding and ensures nothing is synchronized afterwards. 
        /// </summary>
        /// <remarks>
        /// An overriding must call the base method.
        /// </remarks>
        public override void DetachBinding()
        {
            if (this.BindingMode == BindingMode.TwoWay)
            {
                this._optionView.ItemChanged -= this.WhenItemChanges;
            }

            if (this.ValidateErrors)
            {
                this._optionView.SelectionChanging -= this.WhenSelectionIsChanging;
                this._optionView.Validating -= this.WhenItemIsValidating;
                this._optionView.SelectionChanged -= this.WhenSelectionChanged;
            }

            base.DetachBinding();
        }

        /// <summary>
        /// Handles the validation errors.
        /// </summary>
        /// <param name="validationError">The validation error.</param>
        public override void HandleValidationError(string validationError)
        {
        }

        /// <summary>
        /// Gets the current target value from the passed delegate function.
        /// </summary>
        /// <returns>
        /// The value from the target.
        /// </returns>
        protected override T GetCurrentTargetValue()
        {
            return this._getCurrentValueFunc();
        }

        /// <summary>
        /// Syncronizes the value from binding <paramref name="value"/> parameter by the passed delegate action to the target.
        /// </summary>
        /// <param name="value">The value for syncronization.</param>
        protected override void SyncTargetValue(T value)
        {
            this._syncValueAction(value);
        }

        /// <summary>
        /// Handles the <see cref="UIOptionView.ItemChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UIOptionActionEventArgs"/> instance containing the event data.</param>
        private void WhenItemChanges(object sender, UIOptionActionEventArgs e)
        {
            if (e.Item == this._optionItem && (this._validFunc == null || this._validFunc()))
            {
                this.SetValueFromTarget(this.GetCurrentTargetValue());
            }
        }

        /// <summary>
        /// Handles the <see cref="UIControl.Validating"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void WhenItemIsValidating(object sender, CancelEventArgs e)
        {
            if (this._validFunc != null && this._selected)
            {
                e.Cancel = !this._validFunc();
            }
        }

        /// <summary>
        /// Setting member to true if the option item is now selected, otherwise false.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenSelectionChanged(object sender, EventArgs e)
        {
            this._selected = this._optionItem.ParentCollection.Owner.SelectedItem == this._optionItem;
        }

        /// <summary>
        /// Validates the correctness of the current target value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UIOptionViewSelectionEventArgs"/> instance containing the event data.</param>
        private void WhenSelectionIsChanging(object sender, UIOptionViewSelectionEventArgs e)
        {
            if (e.SelectedItem != this._optionItem)
            {
                return;
            }

            if (this.ValidateErrors && !this._validFunc())
            {
                e.Cancel = true;
            }
        }
    }
}
