/*
 * Switches whether the GGA sentence counts GLONASS satellites too ("$JNMEA,GGAALLGNSS,YES|NO").
 * Acknowledged with the bare "$>" line.
 */
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class JNmeaGgaGlonassCommand : HemisphereAsciiCommand
    {
        public JNmeaGgaGlonassCommand(bool includeGlonass)
            : base("JNMEA,GGAALLGNSS", "$JNMEA,GGAALLGNSS," + (includeGlonass ? "YES" : "NO") + "\r\n")
        {
            IncludeGlonass = includeGlonass;
            FixedResponse = "$>\r\n";
        }

        public bool IncludeGlonass { get; private set; }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            return false;
        }
    }
}
