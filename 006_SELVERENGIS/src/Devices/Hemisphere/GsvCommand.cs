/*
 * JascCommand preset for the Gsv sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GsvCommand : JascCommand
    {
        public GsvCommand()
            : base(HemisphereNmeaSentences.Gsv)
        {
        }
    }
}
