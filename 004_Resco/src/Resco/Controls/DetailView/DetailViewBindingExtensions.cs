namespace Resco.Controls.DetailView
{
    using SELVEREN.CFMvvm.Binding;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Provides binding extensions for <see cref="Resco.Controls.DetailView"/> items.
    /// </summary>
    public static class DetailViewBindingExtensions
    {
        /// <summary>
        /// Binds a <paramref name="comboBox"/> to a property.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        /// <param name="target">The target property.</param>
        /// <param name="property">The source property.</param>
        /// <returns>
        /// The binding of the <paramref name="comboBox"/> to its current data context.
        /// </returns>
        /// <exception cref="ArgumentNullException">comboBox</exception>
        public static PropertyBinding<object> BindProperty(this ItemComboBox comboBox, string target, string property)
        {
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            IBindingHost bindingHost = comboBox.FindBindingFormHost();

            OneWayPropertyBindingTarget<object> target2 = new OneWayPropertyBindingTarget<object>(comboBox, target);
            return bindingHost.BindingManager.BindToManager(target2, property);
        }

        /// <summary>
        /// Binds the <see cref="ItemCheckBox.CheckState"/> property to the specified property in the 
        /// <see cref="BindingForm.DataContext">binding context</see> and updates the target according to the specified 
        /// <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="checkBox">The check box.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property to bind to the target.</param>
        /// <returns>The binding to the target property with attached side effect to the target.</returns>
        public static PropertyBinding<bool?> BindToChecked(this ItemCheckBox checkBox, BindingMode bindingMode, string property)
        {
            return BindToChecked(checkBox, bindingMode, null, property);
        }

        /// <summary>
        /// Binds the <see cref="ItemCheckBox.CheckState"/> property to the specified property not
        /// from the current binding context, but from a <paramref name="propertyOwner"/> object 
        /// and updates the target according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="checkBox">The check box.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="propertyOwner">The property owner object.</param>
        /// <param name="property">The property to bind to the target.</param>
        /// <returns>The binding to the target property with attached side effect to the target.</returns>
        public static PropertyBinding<bool?> BindToChecked(this ItemCheckBox checkBox, BindingMode bindingMode, object propertyOwner, string property)
        {
            if (checkBox == null)
            {
                throw new ArgumentNullException("checkBox");
            }

            IBindingHost bindingHost = checkBox.FindBindingFormHost();
            
            Func<Action<bool?>, ItemEventHandler> registerEventHandlerFunc =
                action => (sender, args) =>
                {
                    switch (checkBox.CheckState)
                    {
                        case CheckState.Checked:
                            action(true);
                            break;
                        case CheckState.Indeterminate:
                            action(null);
                            break;
                        case CheckState.Unchecked:
                            action(false);
                            break;
                    }
                };

            Action<ItemEventHandler> registerEventAction = h => checkBox.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => checkBox.Changed -= h;
            Func<bool?> getCurrentValueFunc =
                () =>
                    {
                        switch (checkBox.CheckState)
                        {
                            case CheckState.Checked:
                                return true;
                            case CheckState.Unchecked:
                                return false;
                            default:
                                return null;
                        }
                    };

            Action<bool?> updateValueAction = 
                value =>
                {
                    if (!value.HasValue)
                    {
                        checkBox.CheckState = CheckState.Indeterminate;
                        return;
                    }
                    
                    checkBox.CheckState = value.Value ? CheckState.Checked : CheckState.Unchecked;
                };

            EventToPropertyBindingTarget<ItemEventHandler, bool?> target =
                new EventToPropertyBindingTarget<ItemEventHandler, bool?>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);

            return propertyOwner == null 
                ? bindingHost.BindingManager.BindToManager(target, property) 
                : bindingHost.BindingManager.BindToManager(target, propertyOwner, property);
        }
        
        /// <summary>
        /// Binds member of type <see cref="double"/> of <paramref name="numeric"/> to the the specified 
        /// <paramref name="property"/> in the binding manager's <see cref="BindingForm.DataContext">binding context</see> and 
        /// synchronizes the <paramref name="numeric"/> according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="numeric">The item numeric.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <returns>
        /// The binding to the target property with attached side effect to the target.
        /// </returns>
        /// <exception cref="ArgumentNullException">numeric</exception>
        /// <remarks>
        /// Sets or gets of the <see cref="ItemNumeric.Value"/> member is be converted implicitly to the 
        /// source value type <see cref="double"/>. Use this method for binding converter.
        /// </remarks>
        public static PropertyBinding<double> BindToDoubleValue(this ItemNumeric numeric, BindingMode bindingMode, string property)
        {
            if (numeric == null)
            {
                throw new ArgumentNullException("numeric");
            }

            IBindingHost bindingHost = numeric.FindBindingFormHost();

            Func<Action<double>, ItemEventHandler> registerEventHandlerFunc = 
                action => (sender, args) => action(Convert.ToDouble(numeric.Value));

            Action<ItemEventHandler> registerEventAction = h => numeric.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => numeric.Changed -= h;
            Func<double> getCurrentValueFunc = () => Convert.ToDouble(numeric.Value);
            Action<double> updateValueAction = value => numeric.Value = value;

            EventToPropertyBindingTarget<ItemEventHandler, double> target =
                new EventToPropertyBindingTarget<ItemEventHandler, double>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);

            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Binds member of type <see cref="int"/> of <paramref name="numeric"/> to the the specified 
        /// <paramref name="property"/> in the binding manager's <see cref="BindingForm.DataContext">binding context</see> and 
        /// synchronizes the <paramref name="numeric"/> according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="numeric">The item numeric.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <returns>
        /// The binding to the target property with attached side effect to the target.
        /// </returns>
        /// <exception cref="ArgumentNullException">numeric</exception>
        /// <remarks>
        /// Sets or gets of the <see cref="ItemNumeric.Value"/> member is be converted implicitly to the 
        /// source value type <see cref="int"/>. Use this method for binding converter.
        /// </remarks>
        public static PropertyBinding<int> BindToIntegerValue(this ItemNumeric numeric, BindingMode bindingMode, string property)
        {
            if (numeric == null)
            {
                throw new ArgumentNullException("numeric");
            }

            IBindingHost bindingHost = numeric.FindBindingFormHost();

            Func<Action<int>, ItemEventHandler> registerEventHandlerFunc = 
                action => (sender, args) => action(Convert.ToInt32(numeric.Value));

            Action<ItemEventHandler> registerEventAction = h => numeric.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => numeric.Changed -= h;
            Func<int> getCurrentValueFunc = () => Convert.ToInt32(numeric.Value);
            Action<int> updateValueAction = value => numeric.Value = value;

            EventToPropertyBindingTarget<ItemEventHandler, int> target =
                new EventToPropertyBindingTarget<ItemEventHandler, int>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);

            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Binds member of the <see cref="ItemTextBox"/> control to the the specified 
        /// <paramref name="property"/> in the binding manager's <see cref="BindingForm.DataContext">binding context</see> and 
        /// synchronizes the text box according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="itemTextBox">The detail view item control.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <returns>
        /// The binding to the target property with attached side effect to the target.
        /// </returns>
        /// <exception cref="ArgumentNullException">itemTextBox</exception>
        public static PropertyBinding<string> BindToText([ValidatedNotNull] this ItemTextBox itemTextBox, BindingMode bindingMode, string property)
        {
            return BindToText(itemTextBox, bindingMode, property, false);
        }

        /// <summary>
        /// Binds member of the <see cref="ItemTextBox"/> control to the the specified 
        /// <paramref name="property"/> in the binding manager's <see cref="BindingForm.DataContext">binding context</see> and 
        /// synchronizes the text box according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="itemTextBox">The detail view item control.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <param name="validateErrors">
        /// Specifies if the binding target has to handle and synchronize the possible validation 
        /// errors.
        /// </param>
        /// <returns>
        /// The binding of the control to a property.
        /// </returns>
        /// <exception cref="ArgumentNullException">itemTextBox</exception>
        public static PropertyBinding<string> BindToText([ValidatedNotNull] this ItemTextBox itemTextBox, BindingMode bindingMode, string property, bool validateErrors)
        {
            if (itemTextBox == null)
            {
                throw new ArgumentNullException("itemTextBox");
            }

            IBindingHost bindingHost = itemTextBox.FindBindingFormHost();
            
            Func<Action<string>, ItemEventHandler> registerEventHandlerFunc =
                action => (sender, args) => action(itemTextBox.Text);

            Action<ItemEventHandler> registerEventAction = h => itemTextBox.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => itemTextBox.Changed -= h;
            Func<string> getCurrentValueFunc = () => itemTextBox.Text;
            Action<string> updateValueAction = value => itemTextBox.Text = value;

            EventToPropertyBindingTarget<ItemEventHandler, string> target;

            if (validateErrors)
            {
                Action<string> setErrorAction = error => itemTextBox.ErrorMessage = error;

                target = new EventToPropertyBindingTarget<ItemEventHandler, string>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    setErrorAction,
                    bindingMode);
            }
            else
            {
                target = new EventToPropertyBindingTarget<ItemEventHandler, string>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);
            }

            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Binds member of the <see cref="ItemComboBox"/> control to the the specified <paramref name="property"/> in the 
        /// binding manager's <see cref="BindingForm.DataContext">binding context</see> and synchronizes the combo box according 
        /// to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <typeparam name="T">Type of the return value.</typeparam>
        /// <param name="comboBox">The item combo box.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <param name="converter">The converter for converting the item value to the source property.</param>
        /// <returns>
        /// The binding to the target property with attached side effect to the target.
        /// </returns>
        /// <exception cref="ArgumentNullException">comboBox</exception>
        /// <exception cref="ArgumentNullException">converter</exception>
        public static PropertyBinding<T> BindToValue<T>(this ItemComboBox comboBox, BindingMode bindingMode, string property, IValueConverter<string, T> converter)
        {
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            IBindingHost bindingHost = comboBox.FindBindingFormHost();

            Func<Action<T>, ItemEventHandler> registerEventHandlerFunc =
                action => (sender, args) => action(converter.ToSource((string)comboBox.Value));

            Action<ItemEventHandler> registerEventAction = h => comboBox.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => comboBox.Changed -= h;
            Func<T> getCurrentValueFunc = () => converter.ToSource((string)comboBox.Value);
            Action<T> updateValueAction = value => comboBox.Value = converter.FromSource(value);

            EventToPropertyBindingTarget<ItemEventHandler, T> target =
                new EventToPropertyBindingTarget<ItemEventHandler, T>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);
 
            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Binds the <see cref="BindingForm.DataContext">binding context&#39;s</see> <paramref name="property">property</paramref> 
        /// to the <see cref="ItemComboBox.Value">combo box value</see> and synchronizes the <paramref name="comboBox">combo box</paramref> 
        /// according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="comboBox">The item combo box.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property.</param>
        /// <returns>
        /// The binding to the target property with attached side effect to the target.
        /// </returns>
        /// <exception cref="ArgumentNullException">comboBox</exception>
        public static PropertyBinding<object> BindToValue(this ItemComboBox comboBox, BindingMode bindingMode, string property)
        {
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            IBindingHost bindingHost = comboBox.FindBindingFormHost();

            Func<Action<object>, ItemEventHandler> registerEventHandlerFunc = 
                action => (sender, args) => action(comboBox.Value);

            Action<ItemEventHandler> registerEventAction = h => comboBox.Changed += h;
            Action<ItemEventHandler> unregisterEventAction = h => comboBox.Changed -= h;
            Func<object> getCurrentValueFunc = () => comboBox.Value;
            Action<object> updateValueAction = value => comboBox.Value = value;

            EventToPropertyBindingTarget<ItemEventHandler, object> target =
                new EventToPropertyBindingTarget<ItemEventHandler, object>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);
 
            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Finds the binding manager owner of encapsulating control which implements 
        /// the <see cref="Item.Parent"/> member.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The owner of the binding manager of the item&#39;s parent.
        /// </returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static IBindingHost FindBindingFormHost(this Item item)
        {
            if (item.Parent == null)
            {
                throw new InvalidOperationException("The item is not a child of a detail view.");
            }

            return item.Parent.FindBindingHost();
        }
    }
}
