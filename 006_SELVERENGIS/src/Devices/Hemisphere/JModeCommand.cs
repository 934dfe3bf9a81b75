/*
 * Builds and parses the JMODE ascii exchange for a single mode: the mode name is upper-cased with
 * the invariant culture and used both in the command identifier and in the outgoing string, which
 * starts out ending in ",YES". The IsDisabled setter rebuilds that outgoing string each time the
 * flag changes. Replies parsed through OnFieldParsed set the same flag, so the command text always
 * matches the last reply or setting.
 */
using System;
using System.Globalization;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    /// <summary>
    /// a = State: Yes or No
    /// bbb = Mode (GPS, GLN, QZS)
    /// </summary>
    internal class JModeCommand : HemisphereAsciiCommand
    {
        public const string JModePrefix = "JMODE";
        private readonly JMode _mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="JModeCommand"/> class.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public JModeCommand(JMode mode)
            : base(JModePrefix + "," + mode.ToString().ToUpper(CultureInfo.InvariantCulture), "$" + JModePrefix + "," + mode.ToString().ToUpper(CultureInfo.InvariantCulture) + ",YES\r\n")
        {
            _mode = mode;
            FixedResponse = "$>\r\n";
        }

        private bool _isDisabled;
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                // The sent value is the inverse of the flag: disabling sends NO and enabling sends
                // YES.
                var disabled = _isDisabled
                    ? "NO"
                    : "YES";
                UpdateCommand("$" + JModePrefix + "," + _mode.ToString().ToUpper(CultureInfo.InvariantCulture) + "," + disabled + "\r\n");
            }
        }

        public JModeCommand AsDisabled()
        {
            // Going through the property rebuilds the command text before this instance is
            // returned, so it can be chained after construction.
            IsDisabled = true;
            return this;
        }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            // Any field equal to YES or NO updates the flag, whatever its index, and other values
            // are ignored. Every field is reported as handled.
            switch (fieldData)
            {
                case "YES":
                    IsDisabled = false;
                    break;
                case "NO":
                    IsDisabled = true;
                    break;
            }
            return true;
        }
    }
}
