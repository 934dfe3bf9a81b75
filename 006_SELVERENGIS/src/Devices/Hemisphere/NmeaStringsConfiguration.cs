/*
 * Maps a Hemisphere receiver's NMEA sentence outputs to checkbox parameters and back, using the
 * receiver's cached JSHOW response as the record of what is currently on. Refresh requests that
 * response if it is missing or expired, then checks each parameter whose sentence has a nonzero
 * rate on this port. Save reads the same response and, for each sentence, sends JASC commands
 * under a GLONASS-related talker and under GP. Each command either enables the sentence at a
 * capped rate or disables it at rate zero. The extension class pulls modes, the port name and the
 * mask out of the same response dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices.Hemisphere
{
	public class NmeaStringsConfiguration : ReceiverConfiguration
	{
		#region Fields (1) 

		/// <summary>
		/// Every HemisphereNmeaSentences value; used both to build one parameter per value and to
		/// match message names found in the receiver's response.
		/// </summary>
		private readonly IEnumerable<HemisphereNmeaSentences> _values;

		#endregion Fields 

		#region Constructors (1) 

		public NmeaStringsConfiguration()
			: base(1)
		{
			DisplayName = "NMEA Sentences";
			Description = "Enable and disable the available NMEA sentences";
			_values = EnumExtensions.GetValues<HemisphereNmeaSentences>();
			foreach (var str in _values)
			{
				Parameters.Add(new HemisphereNmeaSentenceParameter(this, str));
			}

		}

		#endregion Constructors 

		#region Methods (7) 

		///<inheritdoc/>
		public override void Save(IGnssReceiver receiver)
		{
			var hemisphere = (HemisphereReceiver)receiver;
			var enabled = new List<HemisphereNmeaSentenceParameter>();
			// With no current JSHOW data, enabled stays empty, so Save can only send enable
			// commands and never disables anything.
			if (hemisphere.ActiveConfiguration != null && !hemisphere.ActiveConfiguration.Expired)
			{
				enabled = GetEnabledSentences(hemisphere.ActiveConfiguration.Response);
			}

			var nmeaTalkerConfiguration = (NmeaTalkerConfiguration)receiver.GetConfiguration(HemisphereConfigurations.NmeaTalker);
			foreach (HemisphereNmeaSentenceParameter item in Parameters.OfType<HemisphereNmeaSentenceParameter>())
			{
				// GNSS
				var command = new JascCommand(GetGlonassTalker(item.Message), item.Message.ToString().ToUpper());
				InvalidateString(command, hemisphere, item, enabled, nmeaTalkerConfiguration.IsGlonassEnabled);

				// GNSS not GLONASS
				var gpsCommand = new JascCommand("GP", item.Message.ToString().ToUpper());
				var enableGpsCommand = nmeaTalkerConfiguration.IsGpsEnabled;
				// A checked sentence with neither talker enabled would otherwise be output by
				// neither command, so the GP variant is forced on. Example: GGA checked, both
				// flags false: the GN command falls through to the disable path and GPGGA is
				// enabled.
				if (item.IsChecked && !nmeaTalkerConfiguration.IsGpsEnabled && !nmeaTalkerConfiguration.IsGlonassEnabled)
				{
					enableGpsCommand = true;
				}

				InvalidateString(gpsCommand, hemisphere, item, enabled, enableGpsCommand);
			}
		}

		/// <summary>
		/// GGA, GLL, GNS and GSA use the combined GN talker; every other sentence uses GL.
		/// </summary>
		private string GetGlonassTalker(HemisphereNmeaSentences message)
		{
			switch (message)
			{
				case HemisphereNmeaSentences.Gga:
				case HemisphereNmeaSentences.Gll:
				case HemisphereNmeaSentences.Gns:
				case HemisphereNmeaSentences.Gsa:
					return "GN";
				default:
					return "GL";
			}
		}

		/// <summary>
		/// A checked sentence whose talker is allowed is enabled and nothing else happens.
		/// Otherwise a disable is sent only if the receiver currently reports the sentence as on.
		/// The match is by sentence regardless of talker, hence the extra check for non-GP
		/// commands.
		/// </summary>
		private void InvalidateString(JascCommand command, HemisphereReceiver hemisphere, HemisphereNmeaSentenceParameter item,
			ICollection<HemisphereNmeaSentenceParameter> enabled, bool isEnabled)
		{
			if (item.IsChecked)
			{
				if (isEnabled)
				{
					EnableString(hemisphere, command, item);
					return;
				}
			}
			if (enabled.Contains(item))
			{
				if (!command.CommandId.Contains("GP"))
				{
					// Reached only when enabled is non-empty, which requires ActiveConfiguration
					// to be non-null and unexpired. Without this check a GN or GL disable would be
					// sent even when only the GP variant is active.
					var activeTalkers = GetEnabledSentencesWithTalker(hemisphere.ActiveConfiguration.Response);
					if (!activeTalkers.Any(sentence => command.CommandId.Contains(sentence)))
					{
						return;
					}
				}
				hemisphere.Logger.DebugFormatted("Disabling {0}", item.Message);
				command.AtRate(ReceiverUpdateRates.Zero);
				hemisphere.SendCommand(command);
			}
		}

		private static void EnableString(HemisphereReceiver hemisphere, JascCommand command, HemisphereNmeaSentenceParameter item)
		{
			// Enabling at rate zero would act as a disable, so a zero target is raised to one;
			// this changes the receiver's TargetUpdateRate for later sentences too.
			if (hemisphere.TargetUpdateRate == ReceiverUpdateRates.Zero)
			{
				hemisphere.TargetUpdateRate = ReceiverUpdateRates.One;
			}
			// The rate actually sent is capped per command id, so the logged target rate can be
			// higher than the one applied.
			command.AtRate(UpdateRateConfiguration.GetMaxAllowedRate(command.CommandId, hemisphere, hemisphere.TargetUpdateRate));
			hemisphere.Logger.InfoFormatted("Enabling {0} at {1}", item.Message, hemisphere.TargetUpdateRate);
			hemisphere.SendCommand(command);
		}

		///<inheritdoc/>
		public override void Refresh(IGnssReceiver receiver)
		{
			var hemisphere = (HemisphereReceiver)receiver;
			// Only a missing or expired configuration triggers a new JSHOW request; a fresh one is
			// reused as is.
			if (hemisphere.ActiveConfiguration == null || hemisphere.ActiveConfiguration.Expired)
			{
				receiver.SendCommand(HemisphereCommands.Jshow, true);
			}

			// didn't get an update from the command do not change items as we'll end up with incorrect configuration
			if (hemisphere.ActiveConfiguration == null)
			{
				IsEnabled = false;
				return;
			}

			Dictionary<JshowCommand.JshowType, List<JshowResponse>> configurationData = hemisphere.ActiveConfiguration.Response;
			List<HemisphereNmeaSentenceParameter> enabled = GetEnabledSentences(configurationData);
			foreach (HemisphereNmeaSentenceParameter item in Parameters.OfType<HemisphereNmeaSentenceParameter>())
			{
				// Parameters are matched by reference, which works because GetEnabledSentences
				// returns instances taken from Parameters.
				item.IsChecked = enabled.Contains(item);
			}
		}

		/// <summary>Gets the enabled messages with talker.</summary>
		/// <param name="configurationData">The configuration data.</param>
		protected List<string> GetEnabledSentencesWithTalker(Dictionary<JshowCommand.JshowType, List<JshowResponse>> configurationData)
		{
			// Returns raw talker-prefixed message names from ASC replies. Field 0 is the message,
			// field 1 the rate and the optional field 2 the port. A reply without a port field
			// counts as this port, and only rates above zero count. Substring matching against
			// every enum name can add the same message more than once.
			var enabled = new List<string>();
			var thisPort = string.Empty;
			if (configurationData.ContainsKey(JshowCommand.JshowType.ThisPort))
			{
				// With no ThisPort entry the port stays empty, so only replies lacking a port
				// field or carrying an empty port match.
				thisPort = configurationData[JshowCommand.JshowType.ThisPort].First().Data[0];
			}
			foreach (var ascValue in configurationData)
			{
				var commandType = ascValue.Key;
				if (commandType != JshowCommand.JshowType.Asc) continue;

				enabled.AddRange(
					ascValue.Value
					.Where(reply => reply.Data.Count >= 2)
					.Select(reply => new { reply, updateRate = reply.GetDouble(1) })
					.Select(a => new { a, isThisPort = a.reply.Data.Count <= 2 || a.reply.Data[2] == thisPort })
					.Where(a => a.a.updateRate > 0 && a.isThisPort)
					.Select(a => a.a.reply.Data[0])
					.SelectMany(message => this._values, (message, sentence) => new { message, sentence })
					.Where(a => a.message.ToUpper().Contains(a.sentence.ToString().ToUpper()))
					.Select(a => a.message));
			}
			return enabled;
		}

		/// <summary>
		/// Same filtering as GetEnabledSentencesWithTalker, but the message name is parsed through
		/// NmeaString.GetMessage as a "$name," header. It is then compared exactly,
		/// case-insensitively, to each enum name and mapped to that sentence's parameter.
		/// </summary>
		private List<HemisphereNmeaSentenceParameter> GetEnabledSentences(Dictionary<JshowCommand.JshowType, List<JshowResponse>> configurationData)
		{
			var enabled = new List<HemisphereNmeaSentenceParameter>();
			var thisPort = string.Empty;
			if (configurationData.ContainsKey(JshowCommand.JshowType.ThisPort))
			{
				thisPort = configurationData[JshowCommand.JshowType.ThisPort].First().Data[0];
			}
			foreach (var ascValue in configurationData)
			{
				var commandType = ascValue.Key;
				if (commandType != JshowCommand.JshowType.Asc) continue;

				enabled.AddRange(
					ascValue.Value
					.Where(reply => reply.Data.Count >= 2)
					.Select(reply => new { reply, updateRate = reply.GetDouble(1) })
					.Select(a => new { a, isThisPort = a.reply.Data.Count <= 2 || a.reply.Data[2] == thisPort })
					.Where(a => a.a.updateRate > 0 && a.isThisPort)
					.Select(a => a.a.reply.Data[0])
					.Select(activeString => NmeaString.GetMessage("$" + activeString + ","))
					.SelectMany(message => this._values, (message, sentence) => new { message, sentence })
					.Where(a => a.message.ToUpper() == a.sentence.ToString().ToUpper())
					.Select(a => this.Parameters.OfType<HemisphereNmeaSentenceParameter>().FirstOrDefault(p => p.Message == a.sentence)));
			}
			return enabled;
		}

		#endregion Methods 
	}

	public static class JshowCommandExtensions
	{
		#region Methods (6) 

		// Public Methods (6) 

		public static JshowResponse GetModes(this Dictionary<JshowCommand.JshowType, List<JshowResponse>> response)
		{
			if (response == null) return null;

			if (!response.ContainsKey(JshowCommand.JshowType.Modes))
			{
				return null;
			}
			var reply = response[JshowCommand.JshowType.Modes].FirstOrDefault();
			return reply;
		}

		/// <summary>
		/// Each reply field is looked up among the upper-case invariant-culture JMode names; fields
		/// with no exact match are dropped and order follows the reply.
		/// </summary>
		public static IList<JMode> GetEnabledModes(this Dictionary<JshowCommand.JshowType, List<JshowResponse>> response)
		{
			var reply = GetModes(response);
			if(reply == null) return null;

			var allModes = EnumExtensions.GetValues<JMode>().ToList();
			var allStringModes = allModes.Cast<object>().Select(mode => mode.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture)).ToList();
			var enabledModes = reply.Data.Select(mode => allStringModes.IndexOf(mode)).Where(enabledModeIndex => enabledModeIndex >= 0).Select(enabledModeIndex => allModes[enabledModeIndex]).ToList();
			return enabledModes;
		}

		/// <summary> Gets the modes. </summary>
		/// <param name="command">The command.</param>
		/// <param name="receiver">The receiver.</param>
		public static IList<JMode> GetEnabledModes(this JshowCommand command, IGnssReceiver receiver)
		{
			// The receiver is queried only when the command has no response yet; a failed send
			// returns null. A send that reports no error but leaves Response null also ends in
			// null through GetModes.
			if(command.Response == null)
			{
                var res = receiver.SendCommand(command, true);
                if (res.Exception != null)
				{
					receiver.Logger.Error("Failed to get receiver modes because command failed", res.Exception);
					return null;
				}
			}
			var reply = GetModes(command.Response);
			if(reply == null) return null;

			var allModes = EnumExtensions.GetValues<JMode>().ToList();
			var allStringModes = allModes.Cast<object>().Select(mode => mode.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture)).ToList();
			var enabledModes = reply.Data.Select(mode => allStringModes.IndexOf(mode)).Where(enabledModeIndex => enabledModeIndex >= 0).Select(enabledModeIndex => allModes[enabledModeIndex]).ToList();
			// GloOff and GpsOnly are treated as implying each other. Example: a reply listing only
			// GloOff yields [GloOff, GpsOnly].
			if (enabledModes.Contains(JMode.GloOff) && !enabledModes.Contains(JMode.GpsOnly))
			{
				enabledModes.Add(JMode.GpsOnly);
			}
			if (enabledModes.Contains(JMode.GpsOnly) && !enabledModes.Contains(JMode.GloOff))
			{
				enabledModes.Add(JMode.GloOff);
			}
			return enabledModes;
		}

		/// <summary>
		/// Empty string when there is no ThisPort entry; otherwise the first field of the first
		/// ThisPort reply, as used for port matching above.
		/// </summary>
		public static string GetThisPortName(this Dictionary<JshowCommand.JshowType, List<JshowResponse>> configurationData)
		{
			var thisPort = string.Empty;
			if (configurationData.ContainsKey(JshowCommand.JshowType.ThisPort))
			{
				thisPort = configurationData[JshowCommand.JshowType.ThisPort].First().Data[0];
			}
			return thisPort;
		}
		public static string GetThisPortName(this JshowCommand command)
		{
			// Unlike the dictionary overload, a command with no response yields null rather than
			// an empty string.
			if(command.Response == null)
			{
				return null;
			}
			return GetThisPortName(command.Response);
		}

		/// <summary>
		/// Null when the response has no Mask entry; otherwise the first field of the first Mask
		/// reply, read as an int.
		/// </summary>
		public static int? GetMask(this Dictionary<JshowCommand.JshowType, List<JshowResponse>> response)
		{
			if (response.ContainsKey(JshowCommand.JshowType.Mask))
			{
				var reply = response[JshowCommand.JshowType.Mask].FirstOrDefault();
				return reply.GetInt(0);
			}
			return null;
		}

		#endregion Methods 
	}
}
