/*
 * Extension methods that tie an AdvancedList to the binding manager of the host found from the
 * control. Each one rejects a null list, looks up the host, builds either a property target or an
 * event-to-command binding around the list, and registers it under the given source property name.
 * The two row-entered bindings use the same handler order: refresh the list, run the bound action,
 * then clear SelectedRow.
 */
using Resco.Controls.AdvancedList;
using SELVEREN.CFMvvm.Binding;
using System;
using System.Windows.Forms;
using SELVEREN.CFMvvm.Resco.Providers;

namespace Resco.Controls.AdvancedList
{
    public static class AdvancedListBindingExtensions
    {
        /// <summary>
        /// Binds the list member named by target through a OneWayPropertyBindingTarget typed as
        /// object, so no conversion to a specific type happens here; the manager's result is
        /// returned to the caller.
        /// </summary>
        public static PropertyBinding<object> BindToProperty(this AdvancedList advancedList, string target, string property)
        {
            if (advancedList == null)
                throw new ArgumentNullException("advancedList");

            var bindingHost = advancedList.FindBindingHost();

            var bindingTarget = new OneWayPropertyBindingTarget<object>(advancedList, target);

            return bindingHost.BindingManager.BindToManager(bindingTarget, property);
        }

        public static CommandBinding BindToRowEntered(this AdvancedList advancedList, string property)
        {
            if (advancedList == null)
                throw new ArgumentNullException("advancedList");

            var bindingHost = advancedList.FindBindingHost();

            // The handler refreshes the list, runs the command's action, and only then sets
            // SelectedRow to null. The command therefore runs while the entered row is still
            // selected, and the selection is cleared after it returns.
            var handlerConverter = new Func<Action, RowEnteredEventHandler>(action => (sender, args) =>
                {
                    advancedList.Refresh();
                    action();
                    advancedList.SelectedRow = null;
                });

            var binding = new EventToCommandBinding<RowEnteredEventHandler>(
                handlerConverter,
                h => advancedList.RowEntered += h,
                h => advancedList.RowEntered -= h);

            // The value returned by BindToManager is dropped here; the caller receives the binding
            // object itself, which holds the subscribe and unsubscribe delegates for RowEntered.
            bindingHost.BindingManager.BindToManager(binding, property);

            return binding;
        }

        public static CommandBinding<T> BindToRowEnteredWithRow<T>(this AdvancedList advancedList, string property)
        {
            if (advancedList == null)
                throw new ArgumentNullException("advancedList");

            var bindingHost = advancedList.FindBindingHost();

            // Same refresh, invoke, clear order as BindToRowEntered, except that the event args
            // are passed on so the command parameter can be derived from them.
            var handlerConverter = new Func<Action<RowEnteredEventArgs>, RowEnteredEventHandler>(handler => (sender, args) =>
                {
                    advancedList.Refresh();
                    handler(args);
                    advancedList.SelectedRow = null;
                });

            // Builds the command parameter by indexing the data source with RowIndex. For example,
            // RowIndex 2 over a list of orders gives the third order cast to T. Null args, or a
            // DataSource that is not an IList, give default(T).
            Func<RowEnteredEventArgs, T> getArgumentFunc = args =>
                {
                    if (args == null)
                        return default(T);

                    var list = advancedList.DataSource as System.Collections.IList;
                    return list != null ? (T)list[args.RowIndex] : default(T);
                };

            var binding = new EventToCommandBinding<RowEnteredEventHandler, RowEnteredEventArgs, T>(
                handlerConverter,
                h => advancedList.RowEntered += h,
                h => advancedList.RowEntered -= h,
                getArgumentFunc);

            bindingHost.BindingManager.BindToManager(binding, property);

            return binding;
        }

        public static PropertyBinding<T> BindToSelectedRow<T>(
            this AdvancedList advancedList,
            BindingMode bindingMode,
            string property)
        {
            if (advancedList == null)
                throw new ArgumentNullException("advancedList");

            var bindingHost = advancedList.FindBindingHost();

            // The caller's bindingMode goes to the selected-row target, so the caller chooses the
            // direction in which the selection and the property are kept in sync.
            var bindingTarget = new AdvancedListSelectedRowPropertyBindingTarget<T>(
                advancedList,
                bindingMode);

            return bindingHost.BindingManager.BindToManager(bindingTarget, property);
        }
    }
}
