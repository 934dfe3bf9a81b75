/*
 * JascCommand preset for the Zda sentence; all behaviour comes from the base class.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class ZdaCommand : JascCommand
    {
        public ZdaCommand()
            : base(HemisphereNmeaSentences.Zda)
        {
        }
    }
}
