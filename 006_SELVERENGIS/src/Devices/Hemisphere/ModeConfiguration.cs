/*
 * The receiver's operating modes (JMODE), one checkbox each; GloOff is the same switch as GpsOnly
 * and is not shown. Refresh ticks the modes JSHOW reports enabled; Save sends "$JMODE,<MODE>,YES"
 * or ",NO" for each box that differs from them.
 */
using System;
using System.Linq;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class ModeConfiguration : ReceiverConfiguration
    {
        public ModeConfiguration()
            : base(HemisphereConfigurations.Mode)
        {
            DisplayName = "Modes";
            Description = "Enables or disables the receiver's operating modes";
            foreach (var mode in EnumExtensions.GetValues<JMode>().Where(mode => mode != JMode.GloOff))
            {
                Parameters.Add(new JModeParameter(this, mode));
            }
        }

        public override void Refresh(IGnssReceiver receiver)
        {
            var enabledModes = ((HemisphereReceiver)receiver).InvalidateConfiguration().GetEnabledModes(receiver);
            if (enabledModes == null)
            {
                receiver.Logger.Warn("Failed to determine receiver modes");
                return;
            }
            foreach (var parameter in Parameters.OfType<JModeParameter>())
            {
                parameter.IsChecked = enabledModes.Contains(parameter.Value);
            }
        }

        public override void Save(IGnssReceiver receiver)
        {
            var enabledModes = ((HemisphereReceiver)receiver).InvalidateConfiguration().GetEnabledModes(receiver);
            foreach (var parameter in Parameters.OfType<JModeParameter>())
            {
                var wasEnabled = enabledModes != null && enabledModes.Contains(parameter.Value);
                if (parameter.IsChecked == wasEnabled)
                    continue;
                var command = new JModeCommand(parameter.Value);
                receiver.SendCommand(parameter.IsChecked ? command : command.AsDisabled(), true);
            }
        }
    }
}
