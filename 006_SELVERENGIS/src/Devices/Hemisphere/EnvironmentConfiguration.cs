/*
 * Maps three preset environments onto receiver state, which is a set of enabled tracking modes
 * plus an elevation mask, and works in both directions. Refresh reads the JSHOW response and
 * selects the preset whose mode set and mask match exactly; anything else is Custom. Save passes
 * the selected preset to ConfigureEnvironment. That method disables modes the preset lacks,
 * enables the modes it needs, then changes the mask only if it differs. Both directions use the
 * same static mode sets and mask constants, so editing one changes both how a preset is applied
 * and how it is recognised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.Gis.Properties;

namespace SELVEREN.GIS.Devices.Hemisphere
{
	/// <summary>
	/// Configures the receiver to environment mode
	/// <para/>
	/// The configuration determines the SV satellite constellation settings and optimizes the receiver for signal conditions in a specific type of environment.
	/// <para/>
	/// For example, mask angle, SNR level, acceptable SV constellations are set in this configuration.
	/// </summary>
	public class EnvironmentConfiguration : ReceiverConfiguration
	{
		/// <summary>
		/// Forest environment will block signals below 10°
		/// </summary>
		public const int ForestMaskAngle = 10;

		/// <summary>
		/// Open sky environment will block signals below 10°
		/// </summary>
		public const int OpenSkyMaskAngle = 10;

		/// <summary>
		/// Fast mode will block signals below 5° in an effort to speed up the convergence time
		/// </summary>
		public const int FastMaskAngle = 5;

		/// <summary>
		/// Forest and fast share the same four modes and differ only in mask (10 versus 5). Open
		/// sky swaps SbasR for SureTrack; that swap is what lets Refresh tell it apart from forest.
		/// </summary>
		protected static readonly ICollection<JMode> ForestModes = new List<JMode>
		                                                           { JMode.GloFix, JMode.Mixed, JMode.SbasR, JMode.NullNmea };

		protected static readonly ICollection<JMode> OpenSkyModes = new List<JMode>
		                                                            { JMode.GloFix, JMode.Mixed, JMode.SureTrack, JMode.NullNmea };

		protected static readonly ICollection<JMode> FastModes = new List<JMode>
		                                                         { JMode.GloFix, JMode.Mixed, JMode.SbasR, JMode.NullNmea };

		public EnvironmentConfiguration()
			: base( HemisphereConfigurations.Environment )
		{
			DisplayName = "Environment";
			Description = "Configures the receiver to a set of predefined options that are best suited for a selected environment.";

			// This must stay the first parameter, because PickList, Save and Refresh all cast the
			// first entry to EnvironmentPickList.
			Parameters.Add( new EnvironmentPickList( this ) );
		}

		/// <summary>
		/// Gets the currently selected environment parameter
		/// </summary>
		public int EnvironmentMode { get; private set; }

		/// <summary>
		/// Gets the cast <see cref="EnvironmentPickList"/> parameter from the first parameter
		/// </summary>
		public EnvironmentPickList PickList
		{
			get { return (EnvironmentPickList) Parameters[0]; }
		}

		public override void Refresh( IGnssReceiver receiver )
		{
			// The configuration is disabled while the receiver is queried and is re-enabled
			// afterwards, even when no response arrives.
			IsEnabled = false;

			var hemisphereReceiver = (HemisphereReceiver) receiver;

			JshowCommand command = hemisphereReceiver.InvalidateConfiguration();
			if ( command.Response != null )
			{
				Refresh( command.Response );
			}
			else
			{
				receiver.Logger.Warn( "Could not determine active environment because JSHOW did not respond with data" );
			}

			IsEnabled = true;
		}

		public override void Save( IGnssReceiver receiver )
		{
			var pickList = (EnvironmentPickList) Parameters.First();

			if ( pickList.SelectedItem == null )
			{
				return;
			}

			var environment = (ReceiverEnvironment) pickList.SelectedItem.Item;
			var hemisphere = (HemisphereReceiver) receiver;

			ConfigureEnvironment( hemisphere, environment );
		}

		/// <summary>
		/// Needs no instance state. Any environment other than the three cases below, such as
		/// Custom, falls through the switch and sends nothing.
		/// </summary>
		public static void ConfigureEnvironment( HemisphereReceiver receiver, ReceiverEnvironment environment )
		{
			JshowCommand command = receiver.InvalidateConfiguration();
			// Without a response the current modes and mask are unknown, so no command is sent.
			if ( command == null || command.Response == null )
			{
				receiver.Logger.Warn( "Failed to save environment setting because JSHOW did not respond" );
				return;
			}

			IList<JMode> existingModes = command.Response.GetEnabledModes();
			int? existingMask = command.Response.GetMask();

			receiver.Logger.DebugFormatted( "Configuring receiver for {0} environment", environment );

			switch ( environment )
			{
				case ReceiverEnvironment.OpenSky:
					ICollection<JMode> openSkyModes = OpenSkyModes;
					receiver.Logger.Info( "Updating receiver environment to open sky" );
					UpdateEnvironment( existingModes, openSkyModes, existingMask, OpenSkyMaskAngle, receiver );
					break;

				case ReceiverEnvironment.Forest:
					ICollection<JMode> forestModes = ForestModes;
					receiver.Logger.Info( "Updating receiver environment to forest" );
					UpdateEnvironment( existingModes, forestModes, existingMask, ForestMaskAngle, receiver );
					break;

				case ReceiverEnvironment.Fast:
					ICollection<JMode> fastModes = FastModes;
					receiver.Logger.Info( "Updating receiver environment to fast" );
					UpdateEnvironment( existingModes, fastModes, existingMask, FastMaskAngle, receiver );
					break;
			}
		}

		/// <summary>
		/// Works as a set difference. Example: existing {GloFix, Mixed, SureTrack, NullNmea} with
		/// mask 10, moving to forest, disables SureTrack and enables SbasR. It sends no mask
		/// command because 10 already matches.
		/// </summary>
		private static void UpdateEnvironment( ICollection<JMode> existingModes, ICollection<JMode> requiredModes, int? existingMask, int requiredMask, IGnssReceiver receiver )
		{
			// A null mode list skips all disabling, and the loop below then enables every required
			// mode.
			if ( existingModes != null )
			{
				foreach ( JMode mode in existingModes )
				{
					if ( !requiredModes.Contains( mode ) )
					{
						receiver.Logger.DebugFormatted( "Disabling mode {0} for environment", mode );
						var disableModeCommand = new JModeCommand( mode ) { IsDisabled = true };
						receiver.SendCommand( disableModeCommand, true );
					}
				}
			}

			foreach ( JMode mode in requiredModes )
			{
				if ( existingModes == null || !existingModes.Contains( mode ) )
				{
					receiver.Logger.DebugFormatted( "Enabling mode {0} for environment", mode );
					var enableModeCommand = new JModeCommand( mode );
					receiver.SendCommand( enableModeCommand, true );
				}
			}

			// A null existing mask never equals an int, so an unknown mask always produces a JMask
			// command.
			if ( existingMask != requiredMask )
			{
				receiver.Logger.DebugFormatted( "Updating mask angle from {0} to {1} for environment", existingMask,
				                                requiredMask );
				var jMaskCommand = new JMaskCommand { Value = requiredMask };
				receiver.SendCommand( jMaskCommand, true );
			}
		}

		/// <summary>
		/// A preset matches only when the mask matches and every enabled mode belongs to the preset
		/// with equal counts. Example: {GloFix, Mixed, SbasR, NullNmea} with mask 5 selects Fast.
		/// With mask 10 the open sky test fails on SbasR and Forest is selected.
		/// </summary>
		private void Refresh( Dictionary<JshowCommand.JshowType, List<JshowResponse>> response )
		{
			int? mask = response.GetMask();
			IList<JMode> modes = response.GetEnabledModes();
			var pickList = (EnvironmentPickList) Parameters.First();

			if ( modes == null || modes.Count == 0 )
			{
				EnvironmentMode = 1;
				pickList.Select( ReceiverEnvironment.Custom );
				return;
			}

			// Open sky and forest share mask 10, so both tests run for that mask and the mode sets
			// decide between them.
			if ( mask == OpenSkyMaskAngle )
			{
				if ( modes.All( mode => OpenSkyModes.Contains( mode ) ) &&
				     modes.Count == OpenSkyModes.Count )
				{
					pickList.Select( ReceiverEnvironment.OpenSky );
					EnvironmentMode = 1;
					return;
				}
			}

			if ( mask == ForestMaskAngle )
			{
				if ( modes.All( mode => ForestModes.Contains( mode ) ) &&
				     modes.Count == ForestModes.Count )
				{
					pickList.Select( ReceiverEnvironment.Forest );
					EnvironmentMode = 2;
					return;
				}
			}

			if ( mask == FastMaskAngle )
			{
				if ( modes.All( mode => FastModes.Contains( mode ) ) &&
				     modes.Count == FastModes.Count )
				{
					pickList.Select( ReceiverEnvironment.Fast );
					EnvironmentMode = 3;
					return;
				}
			}

			// Anything else, including a matching mode set with another mask or a null mask, is
			// shown as Custom.
			pickList.Select( ReceiverEnvironment.Custom );
			EnvironmentMode = 4;
		}
	}
}
