/*
 * Tests of the binding library driving real Windows Forms controls, all run on the shared UI
 * thread through Ui.Run. They cover a form's DataContext feeding two-way and one-way property
 * bindings, commands bound to control events with Enabled following CanExecute, a panel with its
 * own binding manager, and how errors raised by the view-model reach a target's error callback or
 * the static BindingError event. Each test builds controls and a view-model, binds by property
 * name, assigns DataContext and checks values moving each way. Several then dispose or detach and
 * check that the bindings no longer act.
 */
extern alias lib;

using System;
using System.Windows.Forms;
using lib::SELVEREN.CFMvvm.Binding;
using lib::SELVEREN.CFX.Binding;
using lib::SELVEREN.CFX.Binding.Providers;
using Xunit;
using Extensions = lib::System.Windows.Forms.ControlExtensions;

namespace SELVEREN.Tests.Binding
{
    public class BindingFormTests
    {
        [Fact]
        public void FormBindsViewModelPropertiesBothWaysAndDisposingTearsDown()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel { Name = "Ann", Title = "Driver" };
                var form = new TestForm();
                var textBox = new TextBox();
                var label = new Label();
                var checkBox = new CheckBox();
                form.Controls.AddRange(new Control[] { textBox, label, checkBox });
                // A two-way TextBox target bound to the view-model's Name, so text flows out to
                // the box and typed text flows back.
                form.BindingManager.BindToManager(new TextBoxPropertyBindingTarget(textBox, BindingMode.TwoWay), "Name");
                // A one-way binding made before any DataContext exists: the label only gets
                // "Driver" once the form's DataContext is set below, and text typed into the label
                // is never written back.
                Extensions.BindOneWayProperty<string>(label, "Text", "Title");
                // The target's arguments are, in order: a factory turning the target's setter into
                // an EventHandler that reads checkBox.Checked, the subscribe and unsubscribe
                // lambdas for CheckedChanged, and the getter and setter of the control value.
                form.BindingManager.BindToManager(
                    new EventToPropertyBindingTarget<EventHandler, bool>(
                        set => (s, e) => set(checkBox.Checked), h => checkBox.CheckedChanged += h, h => checkBox.CheckedChanged -= h,
                        () => checkBox.Checked, v => checkBox.Checked = v, BindingMode.TwoWay),
                    "Active");

                form.DataContext = vm;
                form.Show();
                // The one assignment counts once, and Show afterwards adds no further change.
                Assert.Equal(1, form.DataContextChanges);
                Assert.Equal("Ann", textBox.Text);
                Assert.Equal("Driver", label.Text);

                vm.Name = "Bob";
                vm.Title = "Pilot";
                vm.Active = true;
                Assert.Equal("Bob", textBox.Text);
                Assert.Equal("Pilot", label.Text);
                Assert.True(checkBox.Checked);

                textBox.Text = "Cid";
                checkBox.Checked = false;
                // The label's binding is one-way, so this text is not written back and Title stays
                // "Pilot".
                label.Text = "typed";
                Assert.Equal("Cid", vm.Name);
                Assert.False(vm.Active);
                Assert.Equal("Pilot", vm.Title);

                var other = new ViewModel { Name = "Dee" };
                // Once the form's DataContext is replaced, changes to the old view-model no longer
                // reach the text box: it keeps "Dee" after vm.Name becomes "old".
                form.DataContext = other;
                vm.Name = "old";
                Assert.Equal("Dee", textBox.Text);

                // After Close and Dispose, a binding acts in neither direction: other.Name keeps
                // "after" and the text box keeps "x".
                form.Close();
                form.Dispose();
                Assert.True(textBox.IsDisposed);
                other.Name = "after";
                textBox.Text = "x";
                Assert.Equal("after", other.Name);
            });
        }

        [Fact]
        public void CommandsRunOnEventsAndEnabledFollowsCanExecute()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel();
                var replacement = new RelayCommand();
                var form = new TestForm();
                var button = new Button();
                var state = new Label();
                var menuItem = new MenuItem();
                form.Controls.AddRange(new Control[] { button, state });
                form.DataContext = vm;

                // Binds the form's Load to the Save command, so the Show below runs it once and
                // Executed reads 1.
                BindingFormBindingExtensions.BindLoad(form, "Save");
                // The returned binding object is kept so that a trigger can be added to it and it
                // can be detached later.
                var click = Extensions.BindCommand(button, "Save", () => 42);
                // Keeps state.Text in step with whether the command can run: "ready" while Save is
                // enabled and "blocked" once Enabled turns false.
                click.AddTrigger(new PropertyTrigger<bool?>(false, () => state.Text = "blocked", () => state.Text = "ready"));
                // The menu item is passed the form to bind through, and its parameter lambda
                // supplies "menu", which later shows up as LastParameter.
                Extensions.BindCommandWithParameter(menuItem, () => "menu", form, "Save");

                form.Show();
                Assert.Equal(1, vm.Save.Executed);
                Assert.True(button.Enabled);
                Assert.Equal("ready", state.Text);

                vm.Save.Enabled = false;
                Assert.False(button.Enabled);
                Assert.False(menuItem.Enabled);
                Assert.Equal("blocked", state.Text);

                // Assigning a new command moves the bindings to it: the button is enabled again,
                // and both clicks below reach replacement, so Executed is 2.
                vm.Save = replacement;
                Assert.True(button.Enabled);
                button.PerformClick();
                menuItem.PerformClick();
                Assert.Equal(2, replacement.Executed);
                Assert.Equal("menu", replacement.LastParameter);

                // With no command to run, the button is disabled.
                vm.Save = null;
                Assert.False(button.Enabled);

                vm.Save = replacement;
                // After DetachBinding the click no longer runs the command, so Executed stays 2.
                // Enabled also stops following the command, so the button stays enabled even
                // though the new command is disabled.
                click.DetachBinding();
                button.PerformClick();
                vm.Save = new RelayCommand { Enabled = false };
                Assert.Equal(2, replacement.Executed);
                Assert.True(button.Enabled);
                form.Dispose();
            });
        }

        [Fact]
        public void ControlBindingManagerGivesAPanelItsOwnViewModel()
        {
            Ui.Run(() =>
            {
                using (var form = new TestForm())
                {
                    var panel = new Panel();
                    var button = new Button();
                    panel.Controls.Add(button);
                    form.Controls.Add(panel);
                    form.DataContext = new ViewModel();
                    // The panel's manager takes its own view-model, so controls inside the panel
                    // bind to inner, not to the form's view-model.
                    var manager = new ControlBindingManager(panel);
                    var inner = new ViewModel();
                    manager.DataContext = inner;
                    form.Show();

                    // The click binding resolves through the panel's manager, so the click runs
                    // inner's Save and not the form's.
                    Extensions.BindClick(button, "Save");
                    button.PerformClick();
                    Assert.Equal(1, inner.Save.Executed);
                    Assert.Same(manager, Extensions.FindBindingHost(button).BindingManager);

                    // Disposing the panel unregisters its manager and makes it inactive.
                    panel.Dispose();
                    Assert.Null(ControlBindingManager.FindManager(panel));
                    Assert.False(manager.Active);
                    // A button with no parent has no binding host to find, so the lookup throws.
                    Assert.Throws<InvalidOperationException>(() => Extensions.FindBindingHost(new Button()));
                }
            });
        }

        [Fact]
        public void SourceErrorsGoToTheTargetOrToBindingError()
        {
            // BindingError is static, so the handler is removed in finally to keep it from seeing
            // errors from other tests.
            Exception reported = null;
            UnhandledExceptionEventHandler handler = (s, e) => reported = (Exception)e.ExceptionObject;
            BindingManager.BindingError += handler;
            try
            {
                // A bare BindingManager with no form, so this test uses no controls and does not
                // need the UI thread.
                var manager = new BindingManager { DataContext = new ViewModel { Name = "Ann" } };
                string shown = "none";
                int value = 0;
                Action<int> set = null;
                // Action<int> is itself the handler type, so the factory returns the setter
                // unchanged. Subscribing stores it in set, so calling set stands in for a control
                // change, and unsubscribing clears it back to null.
                var count = new EventToPropertyBindingTarget<Action<int>, int>(
                    h => h, h => set = h, h => set = null, () => value, v => value = v, error => shown = error, BindingMode.TwoWay);
                manager.BindToManager(count, "Count");

                set(-1);
                Assert.Equal("Count must not be negative", shown.Split('\r', '\n')[0]);
                set(3);
                // A value the setter accepts clears the error with null and is written through,
                // giving Count 3.
                Assert.Null(shown);
                Assert.Equal(3, ((ViewModel)manager.DataContext).Count);

                string nameError = "none";
                Action<string> setName = null;
                manager.BindToManager(
                    new EventToPropertyBindingTarget<Action<string>, string>(
                        h => h, h => setName = h, h => { }, () => null, v => { }, error => nameError = error, BindingMode.TwoWay),
                    "Name");
                // The setter takes the empty text, and the view-model's IDataErrorInfo indexer
                // then reports "Name is required" to the target.
                setName("");
                Assert.Equal("Name is required", nameError);

                // Binding to a property the view-model lacks does not throw here; a
                // MissingMemberException is raised through BindingError instead.
                manager.BindToManager(
                    new EventToPropertyBindingTarget<Action<string>, string>(h => h, h => { }, h => { }, () => null, v => { }, BindingMode.OneWay),
                    "Missing");
                Assert.IsType<MissingMemberException>(reported);

                int oneWay = 0;
                Action<int> setOneWay = null;
                manager.BindToManager(
                    new EventToPropertyBindingTarget<Action<int>, int>(h => h, h => setOneWay = h, h => { }, () => oneWay, v => oneWay = v, BindingMode.OneWay),
                    "Count");
                // One-way binding pushes the current Count of 3 into the target, but the target's
                // change to 7 is not written back.
                Assert.Equal(3, oneWay);
                setOneWay(7);
                Assert.Equal(3, ((ViewModel)manager.DataContext).Count);

                // Disposing the manager unsubscribes its targets, and only the Count target's
                // unsubscribe resets set to null.
                manager.Dispose();
                Assert.Null(set);
            }
            finally
            {
                BindingManager.BindingError -= handler;
            }
        }
    }
}
