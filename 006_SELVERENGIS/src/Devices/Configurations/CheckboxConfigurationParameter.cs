/*
 * Describes an on/off receiver setting for a configuration screen. The constructors chain down to
 * the full one and fill missing arguments with no display name, unchecked, and "ON"/"OFF" labels.
 * The full constructor passes the parent and the CheckBox type to the base class. IsChecked holds
 * the current state, and the two text properties hold the label shown for each state.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    /// <summary>
    /// All state lives in public settable properties, so values given to a constructor can be
    /// changed later, and nothing keeps the labels non-null.
    /// </summary>
    public class CheckboxConfigurationParameter : ConfigurationParameter
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CheckboxConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public CheckboxConfigurationParameter(
            ReceiverConfiguration parent)
            : this(parent, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CheckboxConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="displayName">The display name.</param>
        public CheckboxConfigurationParameter(
            ReceiverConfiguration parent,
            string displayName)
            : this(parent, displayName, false)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CheckboxConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        public CheckboxConfigurationParameter(
            ReceiverConfiguration parent,
            string displayName,
            bool isChecked)
            : this(parent, displayName, isChecked, "ON")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CheckboxConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        /// <param name="checkedName">Name of the checked.</param>
        public CheckboxConfigurationParameter(
            ReceiverConfiguration parent,
            string displayName,
            bool isChecked,
            string checkedName)
            : this(parent, displayName, isChecked, checkedName, "OFF")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CheckboxConfigurationParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        /// <param name="checkedName">Name of the checked.</param>
        /// <param name="uncheckedName">Name of the unchecked.</param>
        public CheckboxConfigurationParameter(
            ReceiverConfiguration parent,
            string displayName,
            bool isChecked,
            string checkedName,
            string uncheckedName)
            : base(parent, ConfigurationParameterType.CheckBox)
        {
            // DisplayName is assigned after the base constructor, so the value passed here
            // replaces anything set there; the shorter constructors pass null, leaving it null.
            DisplayName = displayName;
            IsChecked = isChecked;
            // Labels are stored as passed; e.g. new CheckboxConfigurationParameter(parent,
            // "Tunnel", true) ends up checked with "ON" and "OFF".
            CheckedText = checkedName;
            UncheckedText = uncheckedName;
        }
        /// <summary>
        /// Text for the checked state; "ON" unless another value was passed.
        /// </summary>
        public string CheckedText { get; set; }

        /// <summary>
        /// Text for the unchecked state; "OFF" unless another value was passed.
        /// </summary>
        public string UncheckedText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked { get; set; }
    }
}
