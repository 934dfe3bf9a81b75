/*
 * JascCommand preset for the Rmc sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class RmcCommand : JascCommand
    {
        public RmcCommand()
            : base(HemisphereNmeaSentences.Rmc)
        {
        }
    }
}
