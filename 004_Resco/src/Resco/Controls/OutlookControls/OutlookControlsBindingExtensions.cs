/*
 * Extension methods that turn an ImageButton's Click event into a command binding and register it
 * with the button's binding host under the given property name. Both pass a setter for Enabled as
 * the allows-execute callback, so that state controls whether the button can be clicked. The
 * parameter variant ignores the click's EventArgs and asks parameterFunc for the command argument.
 */
using System;
using System.Windows.Forms;
using SELVEREN.CFMvvm.Binding;
using Resco.Controls.OutlookControls;

namespace Resco.Controls.OutlookControls
{
    public static class OutlookControlsBindingExtensions
    {
        public static CommandBinding BindClick(this ImageButton imageButton, string property)
        {
            if (imageButton == null)
                throw new ArgumentNullException("imageButton");

            var bindingHost = imageButton.FindBindingHost();

            // The click's sender and args are discarded, and the command runs with no parameter.
            Func<Action, EventHandler> handlerConverter = action => (sender, args) => action();

            Action<EventHandler> subscribe = h => imageButton.Click += h;
            Action<EventHandler> unsubscribe = h => imageButton.Click -= h;
            // Passed to the binding, which can then enable or disable the button through this
            // delegate.
            Action<bool> allowsExecuteSetter = can => imageButton.Enabled = can;

            var binding = new EventToCommandBinding<EventHandler>(handlerConverter, subscribe, unsubscribe, allowsExecuteSetter);

            bindingHost.BindingManager.BindToManager(binding, property);

            return binding;
        }

        public static CommandBinding<T> BindClickWithParameter<T>(this ImageButton imageButton, Func<T> parameterFunc, string property)
        {
            if (imageButton == null)
                throw new ArgumentNullException("imageButton");

            var bindingHost = imageButton.FindBindingHost();

            // parameterFunc is called on each click rather than once at bind time, so the argument
            // reflects whatever state it reads at the moment of the click.
            Func<EventArgs, T> getArgumentFunction = args => parameterFunc();

            // The EventArgs are passed through so the binding can hand them to
            // getArgumentFunction, which ignores them.
            Func<Action<EventArgs>, EventHandler> handlerConverter = action => (sender, args) => action(args);

            Action<EventHandler> subscribe = h => imageButton.Click += h;
            Action<EventHandler> unsubscribe = h => imageButton.Click -= h;
            Action<bool> allowsExecuteSetter = can => imageButton.Enabled = can;

            var binding = new EventToCommandBinding<EventHandler, EventArgs, T>(handlerConverter, subscribe, unsubscribe, allowsExecuteSetter, getArgumentFunction);
            bindingHost.BindingManager.BindToManager(binding, property);

            return binding;
        }


    }
}
