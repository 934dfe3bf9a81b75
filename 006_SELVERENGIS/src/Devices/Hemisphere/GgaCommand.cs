/*
 * JascCommand preset for the Gga sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GgaCommand : JascCommand
    {
        public GgaCommand()
            : base(HemisphereNmeaSentences.Gga)
        {
        }
    }
}
