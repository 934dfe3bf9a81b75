namespace Resco.Controls.CommonControls
{
    using SELVEREN.CFMvvm.Binding;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Provides extension methods for binding common Resco controls in the MVVM pattern.
    /// </summary>
    public static class CommonControlsBindingExtensions
    {
        /// <summary>
        /// Binds the <see cref="TouchCheckBox.CheckState"/> property to the specified property in the 
        /// <see cref="BindingForm.DataContext">binding context</see> or as specified by <paramref name="property"/>
        /// parameter and updates the target according to the specified <paramref name="bindingMode"/> parameter.
        /// </summary>
        /// <param name="touchCheckBox">The touch check box with which is the binding performed.</param>
        /// <param name="bindingMode">Specifies if is the binding one way to source or two ways.</param>
        /// <param name="property">The property to bind to the target.</param>
        /// <returns>The binding to the target property with attached side effect to the target.</returns>
        public static PropertyBinding<bool?> BindToValue(this TouchCheckBox touchCheckBox, BindingMode bindingMode, string property)
        {
            if (touchCheckBox == null)
            {
                throw new ArgumentNullException("touchCheckBox");
            }

            IBindingHost bindingHost = touchCheckBox.FindBindingHost();
            
            Func<Action<bool?>, EventHandler> registerEventHandlerFunc = 
                action => (sender, args) =>
                    {
                        switch (touchCheckBox.CheckState)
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

            Action<EventHandler> registerEventAction = h => touchCheckBox.CheckedChanged += h;
            Action<EventHandler> unregisterEventAction = h => touchCheckBox.CheckedChanged -= h;
            Func<bool?> getCurrentValueFunc =
                () =>
                    {
                        switch (touchCheckBox.CheckState)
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
                        touchCheckBox.CheckState = CheckState.Indeterminate;
                        return;
                    }
                    touchCheckBox.CheckState = value.Value ? CheckState.Checked : CheckState.Unchecked;
                };

            EventToPropertyBindingTarget<EventHandler, bool?> target =
                new EventToPropertyBindingTarget<EventHandler, bool?>(
                    registerEventHandlerFunc,
                    registerEventAction,
                    unregisterEventAction,
                    getCurrentValueFunc,
                    updateValueAction,
                    bindingMode);

            return bindingHost.BindingManager.BindToManager(target, property);
        }

        /// <summary>
        /// Disposes the <see cref="ToolbarItem"/> <see cref="Image"/> members.
        /// </summary>
        /// <param name="item">The toolbar item.</param>
        [ExcludeFromCodeCoverage]
        public static void DisposeImages(this ToolbarItem item)
        {
            if (item.ImageDefault != null)
            {
                item.ImageDefault.Dispose();
                item.ImageDefault = null;
            }

            if (item.ImageDisabled != null)
            {
                item.ImageDisabled.Dispose();
                item.ImageDisabled = null;
            }

            if (item.ImagePressed != null)
            {
                item.ImagePressed.Dispose();
                item.ImagePressed = null;
            }

            if (item.ImageDefaultVGA != null)
            {
                item.ImageDefaultVGA.Dispose();
                item.ImageDefaultVGA = null;
            }

            if (item.ImageDisabledVGA != null)
            {
                item.ImageDisabledVGA.Dispose();
                item.ImageDisabledVGA = null;
            }

            if (item.ImagePressedVGA != null)
            {
                item.ImagePressedVGA.Dispose();
                item.ImagePressedVGA = null;
            }
        }
    }

}
