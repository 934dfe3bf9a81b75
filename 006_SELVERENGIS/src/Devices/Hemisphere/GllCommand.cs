/*
 * JascCommand preset for the Gll sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GllCommand : JascCommand
    {
        public GllCommand()
            : base(HemisphereNmeaSentences.Gll)
        {
        }
    }
}
