/*
 * Tests binding of Resco-style controls and UI elements to the shared ViewModel. They cover
 * option-view items that format, parse and reject text, radio boxes sharing one string property,
 * list selection and a row-entered command, detail-view items with a converter and validation, a
 * toolbar item's image disposal, and a binding manager scoped to one UI element. Private
 * subclasses expose protected input handlers so tests can simulate a click or the Enter key. Each
 * test builds the controls inside a TestForm on the UI thread, binds by property name, sets
 * DataContext and checks values moving both ways.
 */
extern alias lib;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using lib::Resco.Controls.AdvancedList;
using lib::Resco.Controls.CommonControls;
using lib::Resco.Controls.DetailView;
using lib::Resco.Controls.OutlookControls;
using lib::Resco.UIElements;
using lib::SELVEREN.CFMvvm.Binding;
using lib::SELVEREN.CFMvvm.Resco;
using Resco.Controls.AdvancedList;
using Resco.Controls.CommonControls;
using Resco.Controls.DetailView;
using Resco.Controls.OutlookControls;
using Resco.UIElements;
using Resco.UIElements.Controls;
using Xunit;

namespace SELVEREN.Tests.Binding
{
    public class RescoBindingTests
    {
        private class TestHost : UIElementControl
        {
            /// <summary>
            /// Sends a left-button down and up at the same point, which the test uses as a click on
            /// whatever element lies there.
            /// </summary>
            public void ClickAt(Point point)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
            }
        }

        private class TestList : AdvancedList
        {
            /// <summary>
            /// Raises KeyDown for Enter, which the test uses to fire the list's row-entered
            /// command.
            /// </summary>
            public void PressEnter()
            {
                OnKeyDown(new KeyEventArgs(Keys.Enter));
            }
        }

        /// <summary>
        /// Converts between combo text and a double with the invariant culture, so "2.5" becomes
        /// 2.5 and 1.5 is shown as "1.5". Text that is not a number makes double.Parse throw.
        /// </summary>
        private class DoubleText : IValueConverter<string, double>
        {
            public double ToSource(string value)
            {
                return double.Parse(value, CultureInfo.InvariantCulture);
            }

            public string FromSource(double value)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        [Fact]
        public void OptionItemsFormatParseAndRejectInvalidText()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel { Height = 1.5, Active = true, Name = "x" };
                using (var form = new TestForm())
                {
                    var host = new UIElementControl();
                    form.Controls.Add(host);
                    var view = new UIOptionView();
                    host.Elements.Add(view);
                    var height = new OptionTextBox();
                    var active = new OptionCheckBox();
                    var name = new OptionTextBox();
                    view.Items.Add(height);
                    view.Items.Add(active);
                    view.Items.Add(name);
                    // Binds with the check v > 0: text that is not a number or not positive is not
                    // written to Height.
                    height.BindDouble("Height", v => v > 0);
                    active.Bind("Active");
                    // Bound with false as the second argument; further down, setting the text to
                    // empty leaves Name as "x".
                    name.BindString("Name", false);
                    form.DataContext = vm;

                    // The double is shown with two decimals, so 1.5 appears as "1.50" and 3
                    // appears as "3.00".
                    Assert.Equal("1.50", height.Text);
                    Assert.True(active.Checked);
                    height.Text = "2.25";
                    Assert.Equal(2.25, vm.Height);
                    vm.Height = 3;
                    Assert.Equal("3.00", height.Text);
                    active.Checked = false;
                    Assert.False(vm.Active);

                    // "abc" does not parse and -1 fails the v > 0 check, so Height keeps 3 both
                    // times.
                    height.Text = "abc";
                    Assert.Equal(3, vm.Height);
                    height.Text = "-1";
                    Assert.Equal(3, vm.Height);
                    // While the selected item holds invalid text, Validate fails and the view
                    // refuses to move the selection, so SelectedItem stays on height.
                    view.SelectedItem = height;
                    Assert.False(view.Validate());
                    view.SelectedItem = active;
                    Assert.Same(height, view.SelectedItem);
                    // Valid text is written through, and the view then validates.
                    height.Text = "4";
                    Assert.Equal(4, vm.Height);
                    Assert.True(view.Validate());

                    name.Text = "";
                    Assert.Equal("x", vm.Name);
                }
            });
        }

        [Fact]
        public void RadioBoxesBoundToOneStringPropertyCheckOnlyTheViewModelsValue()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel { Title = "B" };
                using (var form = new TestForm())
                {
                    var host = new UIElementControl();
                    form.Controls.Add(host);
                    var view = new UIOptionView();
                    host.Elements.Add(view);
                    var a = new OptionRadioBox();
                    var b = new OptionRadioBox();
                    view.Items.Add(a);
                    view.Items.Add(b);
                    // Each radio box binds Title with its own value and is checked only while
                    // Title equals that value; with Title "B", only b is checked.
                    a.BindValue("Title", "A");
                    b.BindValue("Title", "B");
                    form.DataContext = vm;
                    Assert.True(b.Checked);

                    vm.Title = "A";
                    Assert.Equal("A", vm.Title);
                    Assert.True(a.Checked && !b.Checked);
                    vm.Title = "B";
                    Assert.True(b.Checked && !a.Checked);
                    // Checking a writes its value "A" into Title, which in turn unchecks b.
                    a.Checked = true;
                    Assert.Equal("A", vm.Title);
                    Assert.False(b.Checked);
                }
            });
        }

        [Fact]
        public void AdvancedListSelectionFlowsBothWaysAndRowEnteredRunsCommand()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel { People = new List<string> { "a", "b", "c" } };
                using (var form = new TestForm())
                {
                    var list = new TestList();
                    form.Controls.Add(list);
                    // The list's rows come from People, and its selected row is bound both ways to
                    // Selected.
                    list.BindToProperty("DataSource", "People");
                    list.BindToSelectedRow<object>(BindingMode.TwoWay, "Selected");
                    list.BindToRowEnteredWithRow<string>("Save");
                    form.DataContext = vm;
                    form.Show();

                    // Pump processes pending messages before the row is checked; "b" is the item
                    // at index 1 of a, b, c.
                    vm.Selected = "b";
                    Ui.Pump();
                    Assert.Equal(1, list.SelectedRow.Index);
                    list.SelectedRow = list.DataRows[2];
                    Assert.Equal("c", vm.Selected);

                    // Enter passes the selected row's item, "c", to Save, and the selection is
                    // then cleared on both the list and the view-model.
                    list.PressEnter();
                    Assert.Equal("c", vm.Save.LastParameter);
                    Assert.Null(list.SelectedRow);
                    Assert.Null(vm.Selected);
                }
            });
        }

        [Fact]
        public void DetailItemsCheckBoxesAndImageButtonFollowTheViewModel()
        {
            Ui.Run(() =>
            {
                var vm = new ViewModel { Name = "Ann", Count = 2, Height = 1.5 };
                var owner = new ViewModel { Active = true };
                using (var form = new TestForm())
                {
                    var touch = new TouchCheckBox();
                    var image = new ImageButton();
                    var detail = new DetailView();
                    var text = new ItemTextBox();
                    var number = new ItemNumeric();
                    var check = new ItemCheckBox();
                    var combo = new ItemComboBox();
                    foreach (var item in new Item[] { text, number, check, combo })
                        detail.Items.Add(item);
                    form.Controls.AddRange(new Control[] { touch, image, detail });
                    // Flag is bool?, so null shows as Indeterminate and the three check states map
                    // to null, true and false.
                    touch.BindToValue(BindingMode.TwoWay, "Flag");
                    image.BindClick("Save");
                    // With true as the third argument, the item shows the view-model's
                    // IDataErrorInfo text: an empty name shows "Name is required" and a valid name
                    // clears it to "".
                    text.BindToText(BindingMode.TwoWay, "Name", true);
                    number.BindToIntegerValue(BindingMode.TwoWay, "Count");
                    // Bound to owner given here instead of the DataContext, so unchecking changes
                    // owner.Active and not vm.
                    check.BindToChecked(BindingMode.TwoWay, owner, "Active");
                    // Uses DoubleText, so the combo shows 1.5 as "1.5", unlike the two-decimal
                    // text of the option box.
                    combo.BindToValue(BindingMode.TwoWay, "Height", new DoubleText());
                    form.DataContext = vm;
                    form.Show();

                    Assert.Equal(CheckState.Indeterminate, touch.CheckState);
                    touch.CheckState = CheckState.Checked;
                    Assert.True(vm.Flag);
                    touch.CheckState = CheckState.Indeterminate;
                    Assert.Null(vm.Flag);
                    vm.Flag = false;
                    Assert.Equal(CheckState.Unchecked, touch.CheckState);

                    Assert.Equal("Ann", text.Text);
                    text.Text = "";
                    Assert.Equal("Name is required", text.ErrorMessage);
                    text.Text = "Bo";
                    Assert.Equal("Bo", vm.Name);
                    Assert.Equal("", text.ErrorMessage);

                    // The integer Count of 2 appears as the numeric item's value 2.0, and setting
                    // 5 writes back 5.
                    Assert.Equal(2.0, number.Value);
                    number.Value = 5;
                    Assert.Equal(5, vm.Count);

                    Assert.Equal(CheckState.Checked, check.CheckState);
                    check.CheckState = CheckState.Unchecked;
                    Assert.False(owner.Active);

                    Assert.Equal("1.5", combo.Value);
                    combo.Value = "2.5";
                    Assert.Equal(2.5, vm.Height);

                    vm.Save.Enabled = false;
                    Assert.False(image.Enabled);
                    vm.Save.Enabled = true;
                    image.PerformClick();
                    Assert.Equal(1, vm.Save.Executed);
                }

                // DisposeImages clears the image properties and disposes the bitmaps; reading
                // Width of a disposed Bitmap throws ArgumentException.
                var toolbarItem = new ToolbarItem { ImageDefault = new Bitmap(2, 2), ImagePressedVGA = new Bitmap(2, 2) };
                var pressed = toolbarItem.ImagePressedVGA;
                toolbarItem.DisposeImages();
                Assert.Null(toolbarItem.ImageDefault);
                Assert.Null(toolbarItem.ImagePressedVGA);
                Assert.Throws<ArgumentException>(() => pressed.Width);
            });
        }

        [Fact]
        public void UIControlManagerGivesElementsTheirOwnViewModel()
        {
            Ui.Run(() =>
            {
                using (var form = new TestForm())
                {
                    var host = new TestHost { Size = new Size(100, 100) };
                    form.Controls.Add(host);
                    var panel = new UIControl { Bounds = new Rectangle(0, 0, 100, 100) };
                    var button = new UIRectangle { Bounds = new Rectangle(10, 10, 30, 20) };
                    panel.Children.Add(button);
                    host.Elements.Add(panel);
                    form.DataContext = new ViewModel();

                    // Setting the manager's DataContext also sets the panel's DataContext and
                    // fills the view-model's OwnerControl with the hosting control and ParentForm
                    // with the form.
                    var manager = new UIControlBindingManager(panel);
                    var inner = new ViewModel { Active = true };
                    manager.DataContext = inner;
                    Assert.Same(inner, panel.DataContext);
                    Assert.Same(host, inner.OwnerControl);
                    Assert.Same(form, inner.ParentForm);

                    button.BindClick("Save");
                    int changes = 0;
                    // The callback counts changes to Visible; one change of Active gives one call.
                    button.BindUIProperty<bool>("Visible", "Active", (sender, e) => changes++);
                    // Host, panel and button all start at 0,0 in their parents, and 15,15 falls
                    // inside the button's 10,10 to 40,30 area, so the click reaches the button.
                    host.ClickAt(new Point(15, 15));
                    Assert.Equal(1, inner.Save.Executed);
                    inner.Save.Enabled = false;
                    Assert.False(button.Enabled);

                    inner.Active = false;
                    Assert.False(button.Visible);
                    Assert.Equal(1, changes);

                    // After the panel is disposed its manager is gone, so a change to Active no
                    // longer reaches the button and Visible stays false.
                    panel.Dispose();
                    Assert.Null(UIControlBindingManager.FindManager(panel));
                    inner.Active = true;
                    Assert.False(button.Visible);
                }
            });
        }
    }
}
