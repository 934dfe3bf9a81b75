/*
 * Shows which NMEA talker prefixes a Hemisphere receiver emits as checkable parameters, one for
 * each talker value except Gn, and keeps them in step with the receiver. Refresh reads the
 * receiver's JSHOW reply and locks the GLONASS option when the active subscription has no GLONASS
 * feature. It then checks the GPS or GLONASS parameter for each ASC entry that belongs to the
 * current port. Save reads back the GLONASS parameter and, only when it is both checked and
 * editable, sends two JMode commands, so it depends on the IsEditable flag that Refresh may clear.
 */
using System;
using System.Linq;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class NmeaTalkerConfiguration : ReceiverConfiguration, IPersistableConfiguration
    {
        public NmeaTalkerConfiguration() : base(9)
        {
            DisplayName = "Active GNSS Constellations";
            Description = "Sets the active constellations and Talker ID prefixes for enabled NMEA sentences";

            // GetValues enumerates the NmeaTalker values. Gn is skipped, so every lookup below
            // that matches "Gl or Gn" resolves to the single Gl parameter.
            var constellations = NmeaTalker.Gl.GetValues<NmeaTalker>();
            foreach (NmeaTalker t in constellations)
            {
                if (t != NmeaTalker.Gn)
                {
                    Parameters.Add(new NmeaTalkerParameter(this, t));
                }
            }
        }

        public override void Save(IGnssReceiver receiver)
        {
            // Commands are sent only when GLONASS is checked. With GLONASS unchecked, Save leaves
            // the receiver untouched.
            if (IsGlonassEnabled)
            {
                NmeaTalkerParameter param = Parameters.OfType<NmeaTalkerParameter>().
                                           FirstOrDefault(p => p.Value == NmeaTalker.Gl || p.Value == NmeaTalker.Gn);
                // IsEditable is false when the last Refresh found no GLONASS subscription and no
                // GLONASS output. In that case nothing is sent and only an error is logged.
                if (param.IsEditable)
                {
                    // The disabled GloOff command is sent before the disabled GpsOnly command, and
                    // each call passes true as the second SendCommand argument.
                    JModeCommand command = new JModeCommand(JMode.GloOff).AsDisabled();
                    receiver.SendCommand(command, true);

                    command = new JModeCommand(JMode.GpsOnly).AsDisabled();
                    receiver.SendCommand(command, true);
                }
                else
                {
                    receiver.Logger.Error("Glonass talker should not be enabled when the parameter is not editable");
                }
            }

        }

        public bool IsGlonassEnabled
        {
            get { return GlonassEnabledParameter.IsChecked; }
        }

        public bool IsGpsEnabled
        {
            get { return GpsEnabledParameter.IsChecked; }
        }

        public NmeaTalkerParameter GpsEnabledParameter
        {
            get
            {
                return Parameters.OfType<NmeaTalkerParameter>().
                                  First(p => p.Value == NmeaTalker.Gp);
            }
        }

        public NmeaTalkerParameter GlonassEnabledParameter
        {
            get
            {
                // First throws InvalidOperationException if no matching parameter exists. The
                // constructor always adds the Gl entry this finds.
                return Parameters.OfType<NmeaTalkerParameter>().
                                  First(p => p.Value == NmeaTalker.Gl || p.Value == NmeaTalker.Gn);
            }
        }


        public override void Refresh(IGnssReceiver receiver)
        {
            // Refresh only accepts a HemisphereReceiver, because the cast throws for any other
            // IGnssReceiver.
            HemisphereReceiver rec = (HemisphereReceiver) receiver;
            JshowCommand res = rec.InvalidateConfiguration();

            // A missing JSHOW reply leaves every parameter exactly as it was before the call.
            if (res == null)
            {
                receiver.Logger.Warn("Failed to refresh nmea talker configuration because jshow command did not reply");
                return;
            }

            bool glonasEnabled = false;
            // An unknown subscription is treated as allowing GLONASS. The option is locked only
            // when a subscription is known and lacks the Glonass flag.
            if (rec.ActiveSubscription != null)
            {
                SubscriptionFeatures features = rec.ActiveSubscription.GetFeatureSubscriptions();
                if (features.HasFlag(SubscriptionFeatures.Glonass))
                {
                    glonasEnabled = true;
                }
            }
            else
            {
                receiver.Logger.Warn("Could not determine active subscription info, showing GLONASS option anyway");
                glonasEnabled = true;
            }

            if (!glonasEnabled)
            {
                NmeaTalkerParameter param = Parameters.OfType<NmeaTalkerParameter>().
                                                        FirstOrDefault(
                                                            p => p.Value == NmeaTalker.Gl || p.Value == NmeaTalker.Gn);
                if (param != null)
                {
                    param.IsChecked = false;
                    param.IsEditable = false;
                }
            }

            //parse data
            if (!res.Response.ContainsKey(JshowCommand.JshowType.Asc))
            {
                foreach (NmeaTalkerParameter param in Parameters.OfType<NmeaTalkerParameter>())
                {
                    param.IsChecked = false;
                }
                return;
            }

            var asc = res.Response[JshowCommand.JshowType.Asc];
            bool gp = false, gl = false;
            var thisPortResult = string.Empty;
            if (res.Response.ContainsKey(JshowCommand.JshowType.ThisPort))
            {
                // Takes the first data item of the first THISPORT response as the name of the
                // current port. It stays empty when the reply has no THISPORT section.
                thisPortResult = res.Response[JshowCommand.JshowType.ThisPort].First().Data[0];
            }

            foreach (var response in asc)
            {
                if (response.Data.Count <= 0)
                    continue;

                var data = response.Data[0];
                // Entries with two or fewer data items carry no port field and count as the
                // current port. For example, an entry with three items whose third differs from
                // the THISPORT value is skipped.
                var port = response.Data.Count > 2 ? response.Data[2] : thisPortResult;
                if(thisPortResult != port)
                    continue;

                // GP is tested first. An entry containing both "GP" and "GL" therefore counts only
                // as GPS.
                if (data.Contains("GP"))
                {
                    var gpParam = Parameters.OfType<NmeaTalkerParameter>().First(c => c.Value == NmeaTalker.Gp);
                    gpParam.IsChecked = true;
                    gp = true;
                }
                else if (data.Contains("GN") || data.Contains("GL"))
                {
                    gl = true;
                    var glParam = Parameters.OfType<NmeaTalkerParameter>().First(c => c.Value == NmeaTalker.Gl);
                    glParam.IsChecked = true;
                }

                // Once both talkers have been seen, the remaining ASC entries cannot change the
                // result.
                if (gp && gl)
                {
                    break;
                }
            }

            // Unchecking happens after the loop, so a parameter stays checked only if some
            // matching entry was found in this refresh.
            if (!gp)
            {
                var paramGp = Parameters.OfType<NmeaTalkerParameter>().First(c => c.Value == NmeaTalker.Gp);
                paramGp.IsChecked = false;
            }

            if (!gl)
            {
                var paramGl = Parameters.OfType<NmeaTalkerParameter>().First(c => c.Value == NmeaTalker.Gl);
                paramGl.IsChecked = false;
                // With no GLONASS output, the editable state set by the subscription check above
                // stays as it is.
                return;
            }

            // GLONASS output exists despite the subscription. The option is made editable again,
            // so it stays checked and Save can act on it.
            if (!glonasEnabled)
            {
                var param = Parameters.OfType<NmeaTalkerParameter>().
                                       FirstOrDefault(p => p.Value == NmeaTalker.Gl || p.Value == NmeaTalker.Gn);
                receiver.Logger.Warn("Subscription states there is no Glonass, but there are Glonass messages enabled");
                if (param != null)
                {
                    param.IsEditable = true;
                }
            }
        }

        public void OnPersistData(ISettingStore settingStorage)
        {
            
        }

        public void OnRefresh(ISettingStore settingStore)
        {
            
        }
    }
}
