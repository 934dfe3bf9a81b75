/*
 * Sets a port's baud rate: "$JBAUD,<rate>" for the port the command arrives on, ",OTHER" or
 * ",<port>" for another one. Acknowledged with the bare "$>" line.
 */
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JBaudCommand : HemisphereAsciiCommand
    {
        public JBaudCommand()
            : base("JBAUD", "$JBAUD,19200\r\n")
        {
            Rate = BaudRate.B19200;
            FixedResponse = "$>\r\n";
        }

        public BaudRate Rate { get; protected set; }

        public string PortName { get; protected set; }

        public JBaudCommand AtRate(BaudRate rate)
        {
            Rate = rate;
            return UpdateCommand();
        }

        public JBaudCommand ForPort(string portName)
        {
            PortName = portName;
            return UpdateCommand();
        }

        private JBaudCommand UpdateCommand()
        {
            var extra = string.IsNullOrEmpty(PortName) ? string.Empty : "," + PortName;
            UpdateCommand("$" + CommandId + "," + (int)Rate + extra + "\r\n");
            return this;
        }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            return false;
        }
    }
}
