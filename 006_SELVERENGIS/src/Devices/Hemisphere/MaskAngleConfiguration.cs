/*
 * Keeps the receiver's elevation mask in step with a single numeric parameter bounded to 0–60
 * degrees, defaulting to 5. Refresh copies the mask read from JSHOW into the parameter and
 * MaskAngleValue. Save sends a JMask command unless an unexpired cached JSHOW already shows the
 * same value.
 */
using System.Linq;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{
	/// <summary>
	/// Hemisphere receiver's Mask Angle Configuration
	/// </summary>
	public class MaskAngleConfiguration : ReceiverConfiguration
	{
		private int _maskAngleValue;

		public int MaskAngleValue
		{
			get { return _maskAngleValue; }
		}

		public MaskAngleConfiguration()
			: base( HemisphereConfigurations.Mask )
		{
			DisplayName = "Mask Angle";
			Description =
				"Sets the elevation mask angle cutoff for the receiver\n\nAny satellites below this mask angle will be ignored even if available.  Selectable value of 0 to 60 degrees. The default angle is 5° as satellites below this angle may have significant tropospheric error";

			// Both unit systems display degrees.
			Parameters.Add(
				new NumericConfigurationParameter( this, 5 )
				{
					MinValue = 0,
					MaxValue = 60,
					ImperialUnits = Common.Units.Unit.Degrees,
					MetricUnits = Common.Units.Unit.Degrees
				} );
		}

		/// <summary>
		/// Gets the <see cref="NumericConfigurationParameter"/> from the first parameter
		/// </summary>
		public NumericConfigurationParameter MaskAngleParameter
		{
			get { return (NumericConfigurationParameter) Parameters.First(); }
		}

		public override void Save( IGnssReceiver receiver )
		{
			var hemisphere = (HemisphereReceiver) receiver;

			JshowCommand activeConfiguration = hemisphere.ActiveConfiguration;
			int? existingMask = null;

			// A missing or expired cache leaves existingMask null, which forces the command.
			// Example: parameter 5 with cached mask 5 sends nothing, while cached mask 10 or an
			// expired cache sends JMask with 5.
			if ( activeConfiguration != null && !activeConfiguration.Expired )
			{
				existingMask = activeConfiguration.Response.GetMask();
			}

			var numericParameter = (NumericConfigurationParameter) Parameters.First();

			if ( !existingMask.HasValue || ( numericParameter.Value != existingMask ) )
			{
				receiver.SendCommand( HemisphereCommands.JMask.WithValue( numericParameter.Value ), true );
			}
		}

		public override void Refresh( IGnssReceiver receiver )
		{
			var hemisphere = (HemisphereReceiver) receiver;

			JshowCommand command = hemisphere.InvalidateConfiguration();

			int? existingMask = command.Response.GetMask();

			var numericParameter = (NumericConfigurationParameter) Parameters.First();

			// When no mask is found, the parameter and MaskAngleValue keep their earlier values
			// and only a warning is logged.
			if ( existingMask.HasValue )
			{
				numericParameter.Value = existingMask.Value;
				_maskAngleValue = numericParameter.Value;
			}
			else
			{
				receiver.Logger.Warn( "Failed to determine mask angle" );
			}
		}
	}
}
