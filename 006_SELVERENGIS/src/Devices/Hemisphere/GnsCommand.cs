/*
 * JascCommand preset for the Gns sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GnsCommand : JascCommand
    {
        public GnsCommand()
            : base(HemisphereNmeaSentences.Gns)
        {
        }
    }
}
