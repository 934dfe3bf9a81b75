/*
 * Extension methods that bind option items (check boxes, date pickers, switch buttons, text boxes
 * and radio boxes) two-way to a source property. Each method finds the form host through the
 * item's ParentCollection.Owner and wraps the item in an OptionItemPropertyBindingTarget built
 * from a getter, a setter and an optional can-assign check. It then registers that target with the
 * host's BindingManager. The text-box variants convert Text to and from numbers or strings using
 * the current culture, and their can-assign check decides whether the typed text is acceptable.
 * The shorter overloads only supply a default format ("N2" for doubles, "D" for ints) or leave
 * validation out.
 */
using System;
using System.Globalization;
using Resco.UIElements;
using SELVEREN.CFMvvm.Binding;
using SELVEREN.CFMvvm.Resco.Providers;

namespace Resco.UIElements
{
    public static class OptionItemBindingExtensions
    {
        /// <summary>
        /// Checked maps straight onto a bool, and no can-assign check is passed because every
        /// Checked value is a valid bool.
        /// </summary>
        public static PropertyBinding<bool> Bind(this OptionCheckBox checkBox, string property)
        {
            var formHost = checkBox.ParentCollection.Owner.FindBindingFormHost();

            Func<bool> getValue = () => checkBox.Checked;
            Action<bool> setValue = value => checkBox.Checked = value;

            var binding = new OptionItemPropertyBindingTarget<bool>(
                checkBox,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        /// <summary>
        /// The date picker's Value is read and written unchanged; as with the check box, no
        /// can-assign check is supplied.
        /// </summary>
        public static PropertyBinding<DateTime> Bind(this OptionDateTime dateTime, string property)
        {
            var formHost = dateTime.ParentCollection.Owner.FindBindingFormHost();

            Func<DateTime> getValue = () => dateTime.Value;
            Action<DateTime> setValue = value => dateTime.Value = value;

            var binding = new OptionItemPropertyBindingTarget<DateTime>(
                dateTime,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        public static PropertyBinding<bool> Bind(this OptionSwitchButton switchButton, string property)
        {
            var formHost = switchButton.ParentCollection.Owner.FindBindingFormHost();

            Func<bool> getValue = () => switchButton.Checked;
            Action<bool> setValue = value => switchButton.Checked = value;

            var binding = new OptionItemPropertyBindingTarget<bool>(
                switchButton,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        /// <summary>
        /// Uses format "N2", so a value of 1234.5 is written back as "1,234.50" under an en-US
        /// current culture.
        /// </summary>
        public static PropertyBinding<double> BindDouble(
            this OptionTextBox optionItem,
            string property,
            Func<double, bool> validationFunction)
        {
            return optionItem.BindDouble(property, "N2", validationFunction);
        }

        public static PropertyBinding<double> BindDouble(this OptionTextBox optionItem, string property)
        {
            return optionItem.BindDouble(property, "N2", null);
        }

        public static PropertyBinding<double> BindDouble(
            this OptionTextBox optionItem,
            string property,
            string format,
            Func<double, bool> validationFunction)
        {
            var formHost = optionItem.ParentCollection.Owner.FindBindingFormHost();

            var numberFormat = format;

            // Text that does not parse reads as 0, so the getter never fails. canAssign reports
            // the same text as not assignable, which is how "abc" differs from a real 0.
            Func<double> getValue = () =>
            {
                double value;
                return SafeParse.TryParseDouble(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) ? value : 0;
            };

            // Formats with the given format string, so with "N2" the value 3.14159 becomes "3.14".
            // Writing a value and reading it back can therefore lose precision.
            Action<double> setValue = value => optionItem.Text = value.ToString(numberFormat, CultureInfo.CurrentCulture);

            // When no validation function is given, every parsed number is accepted, and the check
            // reduces to whether the text parses.
            var validation = validationFunction ?? (val => true);

            // The text must both parse and pass validation. With validation v => v >= 0, "-1"
            // parses but is rejected, while "abc" fails before validation runs.
            Func<bool> canAssign =
                () => SafeParse.TryParseDouble(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var val) && validation(val);

            var binding = new OptionItemPropertyBindingTarget<double>(
                optionItem,
                getValue,
                setValue,
                canAssign,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }


        /// <summary>
        /// Uses the "N2" format and the given validation function; empty text is still allowed
        /// because the full overload accepts it.
        /// </summary>
        public static PropertyBinding<double?> BindDoubleNullable(
            this OptionTextBox optionItem,
            string property,
            Func<double, bool> validationFunction)
        {
            return optionItem.BindDoubleNullable(property, "N2", validationFunction);
        }

        public static PropertyBinding<double?> BindDoubleNullable(this OptionTextBox optionItem, string property)
        {
            return optionItem.BindDoubleNullable(property, "N2", null);
        }

        public static PropertyBinding<double?> BindDoubleNullable(
            this OptionTextBox optionItem,
            string property,
            string format,
            Func<double, bool> validationFunction)
        {
            var formHost = optionItem.ParentCollection.Owner.FindBindingFormHost();

            var numberFormat = format;


            // Empty text and unparsable text both read as null. canAssign is what tells them
            // apart: it accepts the first and rejects the second.
            Func<double?> getValue = () =>
            {
                if (string.IsNullOrEmpty(optionItem.Text))
                    return null;

                double value;
                if (!SafeParse.TryParseDouble(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                    return null;

                return value;
            };

            // A null value clears the box, and the getter reads empty text back as null, so null
            // round-trips.
            Action<double?> setValue = value =>
            {
                optionItem.Text = value == null ?
                    string.Empty :
                    value.Value.ToString(numberFormat, CultureInfo.CurrentCulture);
            };

            var validation = validationFunction ?? (val => true);

            // Empty text is always assignable because null is a valid value here. Non-empty text
            // must parse and pass validation, so "" is accepted while "abc" is refused.
            Func<bool> canAssign = () =>
            {
                if (string.IsNullOrEmpty(optionItem.Text))
                    return true;

                double value;
                return SafeParse.TryParseDouble(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) && validation(value);
            };

            var binding = new OptionItemPropertyBindingTarget<double?>(
                optionItem,
                getValue,
                setValue,
                canAssign,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }



        /// <summary>
        /// Format "D" writes plain digits with a leading minus sign when negative, so -42 becomes
        /// "-42", with no group separators.
        /// </summary>
        public static PropertyBinding<int> BindInt(this OptionTextBox optionItem, string property)
        {
            return optionItem.BindInt(property, "D", null);
        }

        public static PropertyBinding<int> BindInt(
            this OptionTextBox optionItem,
            string property,
            Func<int, bool> validationFunction)
        {
            return optionItem.BindInt(property, "D", validationFunction);
        }

        public static PropertyBinding<int> BindInt(
            this OptionTextBox optionItem,
            string property,
            string format,
            Func<int, bool> validationFunction)
        {
            var formHost = optionItem.ParentCollection.Owner.FindBindingFormHost();

            var numberFormat = format;

            // As in BindDouble, unparsable text reads as 0, and the canAssign below reports that
            // text as not assignable.
            Func<int> getValue = () =>
            {
                int value;
                return SafeParse.TryParseInt32(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) ? value : 0;
            };

            Action<int> setValue = value => optionItem.Text = value.ToString(numberFormat, CultureInfo.CurrentCulture);

            var validation = validationFunction ?? (val => true);

            // Integer parse plus validation; with no validation function, any text that parses as
            // Int32 is assignable.
            Func<bool> canAssign =
                () => SafeParse.TryParseInt32(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var val) && validation(val);

            var binding = new OptionItemPropertyBindingTarget<int>(
                optionItem,
                getValue,
                setValue,
                canAssign,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }


        public static PropertyBinding<int?> BindIntNullable(
            this OptionTextBox optionItem,
            string property,
            Func<int, bool> validationFunction)
        {
            return optionItem.BindIntNullable(property, "D", validationFunction);
        }

        public static PropertyBinding<int?> BindIntNullable(this OptionTextBox optionItem, string property)
        {
            return optionItem.BindIntNullable(property, "D", null);
        }

        public static PropertyBinding<int?> BindIntNullable(
            this OptionTextBox optionItem,
            string property,
            string format,
            Func<int, bool> validationFunction)
        {
            var formHost = optionItem.ParentCollection.Owner.FindBindingFormHost();

            var numberFormat = format;


            // Mirrors the nullable double getter: empty or unparsable text reads as null, and
            // parsed text yields its Int32 value.
            Func<int?> getValue = () =>
            {
                if (string.IsNullOrEmpty(optionItem.Text))
                    return null;

                int value;
                if (!SafeParse.TryParseInt32(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                    return null;

                return value;
            };

            Action<int?> setValue = value =>
            {
                optionItem.Text = value == null ?
                    string.Empty :
                    value.Value.ToString(numberFormat, CultureInfo.CurrentCulture);
            };

            var validation = validationFunction ?? (val => true);

            // Empty text passes without validation because it stands for null; other text must
            // parse as Int32 and pass validation.
            Func<bool> canAssign = () =>
            {
                if (string.IsNullOrEmpty(optionItem.Text))
                    return true;

                int value;
                return SafeParse.TryParseInt32(optionItem.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) && validation(value);
            };

            var binding = new OptionItemPropertyBindingTarget<int?>(
                optionItem,
                getValue,
                setValue,
                canAssign,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }


        /// <summary>
        /// A null incoming value unchecks the box, since null == true is false. The getter then
        /// reads false rather than null, so null does not round-trip through this binding.
        /// </summary>
        public static PropertyBinding<bool?> BindNullable(this OptionCheckBox checkBox, string property)
        {
            var formHost = checkBox.ParentCollection.Owner.FindBindingFormHost();

            Func<bool?> getValue = () => checkBox.Checked;
            Action<bool?> setValue = value => checkBox.Checked = value == true;

            var binding = new OptionItemPropertyBindingTarget<bool?>(
                checkBox,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        /// <summary>
        /// Same null handling as the check box: a null value sets Checked to false, and the getter
        /// reads it back as false.
        /// </summary>
        public static PropertyBinding<bool?> BindNullable(this OptionSwitchButton switchButton, string property)
        {
            var formHost = switchButton.ParentCollection.Owner.FindBindingFormHost();

            Func<bool?> getValue = () => switchButton.Checked;
            Action<bool?> setValue = value => switchButton.Checked = value == true;

            var binding = new OptionItemPropertyBindingTarget<bool?>(
                switchButton,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        /// <summary>
        /// Forwards null as the alternative. The class constraint is what lets null be passed as a
        /// TSource here.
        /// </summary>
        public static PropertyBinding<TSource> BindValue<TSource>(
            this OptionRadioBox radioBox,
            string property,
            TSource valueWhenSelected)
            where TSource : class
        {
            return radioBox.BindValue(property, valueWhenSelected, null);
        }

        public static PropertyBinding<TSource> BindValue<TSource>(
            this OptionRadioBox radioBox,
            string property,
            TSource valueWhenSelected,
            TSource alternative)
        {
            var formHost = radioBox.ParentCollection.Owner.FindBindingFormHost();

            var currentValue = valueWhenSelected;

            // A checked radio box yields valueWhenSelected. An unchecked one yields
            // default(TSource), unless valueWhenSelected itself equals that default, in which case
            // it yields alternative. For TSource string and valueWhenSelected "A", unchecked gives
            // null, but with valueWhenSelected null, unchecked gives alternative.
            Func<TSource> getValue = () =>
            {
                if (radioBox.Checked)
                    return currentValue;
                var defValue = default(TSource);
                return Equals(defValue, valueWhenSelected) ? alternative : defValue;
            };

            var selectedValue = valueWhenSelected;

            // An incoming value equal to the selected value checks the box, and any other value
            // unchecks it. Equals here is the static object.Equals, so two nulls count as equal
            // and a null incoming value does not throw.
            Action<TSource> setValue = incomingValue => radioBox.Checked = Equals(incomingValue, selectedValue);

            var binding = new OptionItemPropertyBindingTarget<TSource>(
                radioBox,
                getValue,
                setValue,
                null,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }

        /// <summary>
        /// Defaults allowEmpty to true, so any text, including empty text, is assignable.
        /// </summary>
        public static PropertyBinding<string> BindString(this OptionTextBox optionItem, string property)
        {
            return optionItem.BindString(property, true);
        }

        public static PropertyBinding<string> BindString(this OptionTextBox optionItem, string property, bool allowEmpty)
        {
            var formHost = optionItem.ParentCollection.Owner.FindBindingFormHost();

            // Text is passed through as-is in both directions, with no trimming or conversion.
            Func<string> getValue = () => optionItem.Text;
            Action<string> setValue = value => optionItem.Text = value;
            // With allowEmpty false, only null or empty text is refused. For example, "" gives
            // false, but a single space gives true because whitespace is not checked.
            Func<bool> canAssign = () => allowEmpty || !string.IsNullOrEmpty(optionItem.Text);

            var binding = new OptionItemPropertyBindingTarget<string>(
                optionItem,
                getValue,
                setValue,
                canAssign,
                BindingMode.TwoWay);

            return formHost.BindingManager.RegisterPropertyBinding(binding, property);
        }
    }
}
