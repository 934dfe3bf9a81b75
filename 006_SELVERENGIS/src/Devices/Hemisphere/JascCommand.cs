using System.Globalization;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JascCommand : HemisphereAsciiCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JascCommand" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="rate">The rate.</param>
        public JascCommand(string message, ReceiverUpdateRates rate)
            : base("JASC," + message, "$JASC," + message + "," + rate.AsHemisphereString() + "\r\n")
        {
            this.Rate = rate;
            this.FixedResponse = "$>\r\n";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JascCommand"/> class.
        /// </summary>
        /// <param name="nmeaString">The NMEA string.</param>
        public JascCommand(HemisphereNmeaSentences nmeaString)
            : base("JASC,GP" + nmeaString.ToString().ToUpper(CultureInfo.InvariantCulture),
                   "$JASC,GP" + nmeaString.ToString().ToUpper(CultureInfo.InvariantCulture) + ",1\r\n")
        {
            this.FixedResponse = "$>\r\n";
            this.Rate = ReceiverUpdateRates.One;
        }

        public JascCommand(string talker, string nmeaString)
            : base("JASC," + talker + nmeaString, "$JASC," + talker + nmeaString + ",1\r\n")
        {
            this.FixedResponse = "$>\r\n";
            this.Rate = ReceiverUpdateRates.One;
        }

        /// <summary>
        /// Gets or sets the rate.
        /// </summary>
        /// <value>The rate.</value>
        public ReceiverUpdateRates Rate { get; set; }

        /// <summary>
        /// Ats the rate.
        /// </summary>
        /// <param name="rate">The rate.</param>
        /// <returns></returns>
        public JascCommand AtRate(ReceiverUpdateRates rate)
        {
            this.Rate = rate;

            return this.UpdateCommand();
        }

        /// <summary>
        /// Fors the other port.
        /// </summary>
        /// <returns></returns>
        public JascCommand ForOtherPort(bool isforOtherPort)
        {
            this.IsForOtherPort = isforOtherPort;

            return this.UpdateCommand();
        }

        /// <summary>
        /// Fors the port.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        public JascCommand ForPort(string portName)
        {
            this.PortName = portName;

            return this.UpdateCommand();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is for other port.
        /// </summary>
        /// <value><c>true</c> if this instance is for other port; otherwise, <c>false</c>.</value>
        public bool IsForOtherPort { get; protected set; }

        /// <summary>
        /// Gets the name of the port.
        /// </summary>
        /// <value>The name of the port.</value>
        public string PortName { get; protected set; }

        /// <summary>
        /// Updates the command.
        /// </summary>
        /// <returns></returns>
        public JascCommand UpdateCommand()
        {
            string extra = this.IsForOtherPort ? ",OTHER" : string.Empty;
            if (!string.IsNullOrEmpty(this.PortName))
            {
                extra = "," + this.PortName;
            }

            this.UpdateCommand("$" + this.CommandId + "," + this.Rate.AsHemisphereString() + extra + "\r\n");

            return this;
        }

        /// <summary>
        /// Called when [field parsed].
        /// </summary>
        /// <param name="fieldData">The field data.</param>
        /// <param name="fieldIndex">Index of the field.</param>
        /// <param name="logger"></param>
        /// <returns></returns>
        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            return false;
        }
    }
}
