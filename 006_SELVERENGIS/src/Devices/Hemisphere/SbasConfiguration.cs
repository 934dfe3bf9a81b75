/*
 * Wraps a single SBAS pick-list parameter as a receiver configuration. Refresh copies the
 * Hemisphere receiver's current correction mode into the parameter's selection, and Save writes
 * the selection back to the receiver. Every method takes the first entry of Parameters and casts
 * it, so they depend on the constructor adding the SbasParameter before anything else.
 */
using System.Linq;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class SbasConfiguration : ReceiverConfiguration
    {
        public SbasConfiguration()
            : base(8)
        {
            DisplayName = "SBAS";
            Description = "Sets the SBAS satellite signal to use for an SBAS corrected solution. Default is Auto.";
            Parameters.Add(new SbasParameter(this));
        }

        public PickListItem SelectedSbasMode()
        {
            var parameter = (SbasParameter)Parameters.First();
            return parameter.SelectedItem;
        }

        public void SetSelectedSbasMode(IGnssReceiver receiver, SBAS sbasMode)
        {
            var parameter = (SbasParameter)Parameters.First();
            parameter.Select(sbasMode);
        }

        public override void Refresh(IGnssReceiver receiver)
        {
            var hemisphereReceiver = (HemisphereReceiver) receiver;
            var currentMode = hemisphereReceiver.SbasCorrectionMode;
            var parameter = (SbasParameter) Parameters.First();
            // If no available item matches the receiver's mode, the loop ends without a match and
            // the previous selection stays as it was.
            foreach (var item in parameter.AvailableItems)
            {
                if ((SBAS) item.Item == currentMode)
                {
                    parameter.SelectedItem = item;
                    break;
                }
            }
        }

        public override void Save(IGnssReceiver receiver)
        {
            var hemisphereReceiver = (HemisphereReceiver)receiver;
            var parameter = (SbasParameter)Parameters.First();
            // A selection must exist. Its item payload is cast back to the SBAS enum before being
            // assigned to the receiver.
            hemisphereReceiver.SbasCorrectionMode = (SBAS)parameter.SelectedItem.Item;
        }
    }
}
