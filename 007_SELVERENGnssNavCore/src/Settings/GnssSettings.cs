/*
 * Defines the three position display patterns and a GNSS settings object holding thresholds,
 * display choices and per-fix-quality error tables. Scalar settings keep nullable fields in which
 * null means unset, so each getter returns a default without storing it. LoadDefaults resets them
 * by clearing those fields. The two dictionaries are instead built on first read and cached, so
 * edits made to a returned dictionary persist. ConfigureTracker and GetFormattedPosition read the
 * resulting values to set up a tracker and to turn a point into display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;

namespace SELVEREN.GnssNav.Core.Settings
{



    /// <summary>
    /// Converts between the format enum and its fixed pattern strings. An enum value outside the
    /// three cases throws ArgumentOutOfRangeException.
    /// </summary>
    public static class PositionFormat
    {
        public enum PositionFormatEnum
        {
            DecimalDegrees,
            DegreesMinutes,
            DegreesMinutesSeconds
        }
        public const string DecimalDegrees = "DD.DDDDDD";
        public const string DegreesMinutes = "DD MM.MMMMM";
        public const string DegreesMinutesSeconds = "DD MM SS.SSS";

        public static string ToPositionFormatString(
            this PositionFormatEnum value)
        {
            switch (value)
            {
                case PositionFormatEnum.DecimalDegrees:
                    return DecimalDegrees;
                case PositionFormatEnum.DegreesMinutes:
                    return DegreesMinutes;
                case PositionFormatEnum.DegreesMinutesSeconds:
                    return DegreesMinutesSeconds;
                default:
                    throw new System.ArgumentOutOfRangeException("value");
            }
        }

        public static PositionFormatEnum FromString(
            string format)
        {
            // The input is upper-cased and matched by letter, with S checked before M. So "dd mm
            // ss.s" maps to seconds, "DD MM.MMMMM" maps to minutes, and "DD.DDDDDD" or any other
            // string without S or M maps to decimal degrees.
            format = format.ToUpper();
            if (format.Contains("S"))
                return PositionFormatEnum.DegreesMinutesSeconds;
            if (format.Contains("M"))
                return PositionFormatEnum.DegreesMinutes;
            return PositionFormatEnum.DecimalDegrees;
        }

    }
    public class GnssSettings
    {
        private GeoDistance? _arrivalDistanceThreshold;
        private int? _numberOfPointsToAverage;
        private Speed? _navigationSpeedThreshold;
        private bool? _showHemisphere;
        private string _positionStringFormat;
        private double? _pdopThreshold;
        private Dictionary<FixQuality, double> _gnssEpeSigma;
        private Dictionary<FixQuality, GnssErrorSourceSettings> _gnssUereSettings;



        public GnssSettings()
        {
            App.Logger.Debug("Constructing Gnss settings");
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Reuse)]
        public GeoDistance ArrivalDistanceThreshold
        {
            // An unset threshold reads as 3 through a new value on each read, which is why
            // clearing the field in LoadDefaults restores it.
            get { return _arrivalDistanceThreshold ?? new GeoDistance(3); }
            set { _arrivalDistanceThreshold = value; }
        }

        /// <summary>
        /// With Reuse, the JSON reader fills the dictionary that the getter returns instead of
        /// assigning a new one, and that dictionary already holds the defaults.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Reuse)]
        public Dictionary<FixQuality, double> GnssEpeSigma
        {
            get { return _gnssEpeSigma ?? (_gnssEpeSigma = GetGnssEpeSigmaDefaults()); }
            set { _gnssEpeSigma = value; }
        }

        /// <summary>
        /// Only GPS and DGPS get an entry, both 2. TryCalculateEstimatedErrors returns false for
        /// any fix quality missing from this table or from GnssUereSettings.
        /// </summary>
        public Dictionary<FixQuality, double> GetGnssEpeSigmaDefaults()
        {
            return
                new Dictionary<FixQuality, double>
                    {
                        {FixQuality.GPS, 2},
                        {FixQuality.DGPS, 2}
                    };
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Reuse)]
        public Dictionary<FixQuality, GnssErrorSourceSettings> GnssUereSettings
        {
            get { return _gnssUereSettings ?? (_gnssUereSettings = GetGnssUereDefaults()); }
            set { _gnssUereSettings = value; }
        }

        /// <summary>
        /// Each fix quality gets its own instance, and the DGPS entry uses smaller ionospheric and
        /// tropospheric values than the GPS entry.
        /// </summary>
        private Dictionary<FixQuality, GnssErrorSourceSettings> GetGnssUereDefaults()
        {
            var result =
                new Dictionary<FixQuality, GnssErrorSourceSettings>();
            var singleSettings = new GnssErrorSourceSettings
                                     {
                                         IonosphericEffect = 5,
                                         EphemerisErrors = 0,
                                         SatelliteClockErrors = 0,
                                         MultipathDistortion = 1,
                                         TroposphericEffects = 0.5,
                                         ReceiverNoise = 1
                                     };
            result.Add(FixQuality.GPS, singleSettings);
            var differentialSettings = new GnssErrorSourceSettings
                                           {
                                               IonosphericEffect = 0.4,
                                               EphemerisErrors = 0,
                                               SatelliteClockErrors = 0,
                                               MultipathDistortion = 1,
                                               TroposphericEffects = 0.2,
                                               ReceiverNoise = 1
                                           };
            result.Add(FixQuality.DGPS, differentialSettings);
            return result;
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Reuse)]
        public Speed NavigationSpeedThreshold
        {
            get { return _navigationSpeedThreshold ?? new Speed(.3); }
            set { _navigationSpeedThreshold = value; }
        }

        public double PdopThreshold
        {
            get { return _pdopThreshold ?? 5; }
            set { _pdopThreshold = value; }
        }

        public string PositionStringFormat
        {
            get { return _positionStringFormat ?? PositionFormat.DegreesMinutes; }
            set { _positionStringFormat = value; }
        }

        public bool ShowHemisphere
        {
            get { return _showHemisphere ?? true; }
            set { _showHemisphere = value; }
        }

        public int NumberOfPointsToAverage
        {
            get { return _numberOfPointsToAverage ?? 1; }
            set { _numberOfPointsToAverage = value; }
        }

        /// <summary>
        /// Adds the same " I" suffix that GetFormattedPosition appends when ShowHemisphere is true.
        /// </summary>
        public string PositionFormatWithIndicator
        {
            get { return ShowHemisphere ? (PositionStringFormat + " I") : PositionStringFormat; }
        }

        /// <summary>
        /// The dictionaries are replaced with new default instances rather than nulled. Either way
        /// the next read yields the defaults, while references kept from earlier reads still hold
        /// the old contents.
        /// </summary>
        public void LoadDefaults()
        {
            _arrivalDistanceThreshold = null;
            _numberOfPointsToAverage = null;
            _navigationSpeedThreshold = null;
            _showHemisphere = null;
            _positionStringFormat = null;
            _pdopThreshold = null;
            GnssUereSettings = GetGnssUereDefaults();
            GnssEpeSigma = GetGnssEpeSigmaDefaults();
        }

        /// <summary>
        /// Only the PDOP threshold is copied; no other GNSS setting is applied to the tracker.
        /// </summary>
        public void ConfigureTracker(GnssPositionTracker tracker)
        {
            tracker.PdopThreshold = PdopThreshold;
        }

        /// <summary>
        /// Returns a pair of display strings, Y first and X second, both built with one pattern
        /// chosen below.
        /// </summary>
        public Tuple<string, string> GetFormattedPosition(Point3D position)
        {
            string format;
            // Each of the three constants maps to itself, except that the seconds pattern gains a
            // fourth decimal. Any other stored pattern is replaced by the one on the
            // application-wide default GnssSettings, not the one on this instance.
            if (PositionStringFormat == PositionFormat.DecimalDegrees)
                format = PositionFormat.DecimalDegrees;
            else if (PositionStringFormat == PositionFormat.DegreesMinutes)
                format = PositionFormat.DegreesMinutes;
            else if (PositionStringFormat == PositionFormat.DegreesMinutesSeconds)
                format = "DD MM SS.SSSS";
            else
                format = Settings.AppSettings.Default.GnssSettings.PositionStringFormat;

            if (ShowHemisphere)
                format += " I";

            // A NaN coordinate is shown as "--" instead of being passed to the formatter.
            var y = !double.IsNaN(position.Y)
                        ? GnssPosition.ToString(
                            position.Y,
                            format,
                            CultureInfo.CurrentCulture,
                            false)
                        : "--";
            var x = !double.IsNaN(position.X)
                        ? GnssPosition.ToString(
                            position.X,
                            format,
                            CultureInfo.CurrentCulture,
                            true)
                        : "--";
            return Tuple.Create(y, x);
        }
    }
}
