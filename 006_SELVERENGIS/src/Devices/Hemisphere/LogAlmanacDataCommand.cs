/*
 * Builds a JascCommand with the arguments "GP" and "ALM" and marks it as expecting a reply.
 */
using SELVEREN.Common;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class LogAlmanacDataCommand : JascCommand
    {
        public LogAlmanacDataCommand()
            : base("GP", "ALM")
        {
            HasReply = true;
        }
    }
}
