/*
 * JascCommand preset for the Gsa sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GsaCommand : JascCommand
    {
        public GsaCommand()
            : base(HemisphereNmeaSentences.Gsa)
        {
        }
    }
}
