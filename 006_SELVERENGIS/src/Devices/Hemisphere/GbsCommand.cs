/*
 * JascCommand preset for the Gbs sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class GbsCommand : JascCommand
    {
        public GbsCommand()
            : base(HemisphereNmeaSentences.Gbs)
        {
        }
    }
}
