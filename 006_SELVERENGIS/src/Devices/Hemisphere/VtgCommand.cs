/*
 * JascCommand preset for the Vtg sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class VtgCommand : JascCommand
    {
        public VtgCommand()
            : base(HemisphereNmeaSentences.Vtg)
        {
        }
    }
}
