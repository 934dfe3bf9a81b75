/*
 * Represents a GNSS fix as a 3D point: latitude is stored in Y, longitude in X and sea-level
 * altitude in Z, with fix quality, fix type, dilution accuracy, speed, headings, satellite count,
 * a UTC timestamp and a receive time added on top. Positions are built from numbers, from
 * NMEA-style degree-minute strings with a hemisphere, or by copying another position, and Average
 * merges a collection into one position. The static ToString turns decimal degrees into text
 * driven by a D/M/S/I format string. TryParse reads such text back through a Start, Degrees,
 * Minutes, Seconds, End state machine. The instance ToString overloads join latitude and longitude
 * with ", ", using the resource hemisphere letters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SELVEREN.Gis.Properties;
using SELVEREN.GIS.Devices;
using SELVEREN.GIS.Units;

namespace SELVEREN.GIS.Positioning
{
    /// <summary>
    /// A 3D point which also holds the fix information of a GNSS position.
    /// </summary>
    public class GnssPosition : Geometry.Point3D
    {
        /// <summary>
        /// Added to the minute value before truncation in the formatter, so a minute a few
        /// ten-billionths short of a whole number counts as that whole minute; it is a decimal so
        /// it mixes with the decimal arithmetic there.
        /// </summary>
        public static readonly decimal Epsilon = (decimal)0.00000000005;
        /// <summary>
        /// Default format used by the parameterless ToString for both axes: whole degrees, the
        /// decimal separator, then nine fractional digits of degrees.
        /// </summary>
        public const string StringFormat = "DD.DDDDDDDDD";
        /// <summary>
        /// Valid direction indicators used with the I format specifier.
        /// </summary>
        private static readonly List<string> ValidDirectionIndicators = new List<string> { "N", "S", "E", "W", Resources.Abr_N, Resources.Abr_E, Resources.Abr_S, Resources.Abr_W };
        /// <summary>
        /// Valid format specifiers given to ToString.
        /// </summary>
        private static readonly List<string> ValidFormatCharacters = new List<string>() { "D", "M", "S", ".", "I", " ", "°", Environment.NewLine, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator };
        /// <summary>
        /// Backing field for TimeStamp; its setter stores only UTC or null values here.
        /// </summary>
        private DateTime? _timeStamp;
        /// <summary>
        /// Set to DateTime.UtcNow by the string constructor, copied by InitializeFromGeoPosition,
        /// and read by GetElapsedTime.
        /// </summary>
        private DateTime? _receiveTime;
        /// <summary>
        /// Which part of the number TryParse is currently collecting digits for; the parser only
        /// ever moves it forward.
        /// </summary>
        private enum ParseState
        {
            Start,
            Degrees,
            Minutes,
            Seconds,
            /// <summary>
            /// Reached after a closing '"' or a separating space after seconds; digits that arrive
            /// in this state are ignored.
            /// </summary>
            End
        };
        /// <summary>
        /// Creates a new instance fo the GpsLocation class.
        /// </summary>
        public GnssPosition(double latitude, double longitude, double altitude)
            : this(null, latitude, longitude, altitude)
        { }
        /// <summary>
        /// The base point takes x, y, z, so longitude is passed first; altitude becomes Z and
        /// therefore SeaLevelAltitude.
        /// </summary>
        public GnssPosition(DateTime? utcTime, double latitude, double longitude, double altitude)
            : base(longitude, latitude, altitude)
        {
            // Assigned through the property so a local or unspecified-kind time is converted to
            // UTC.
            this.TimeStamp = utcTime;
            this.SeaLevelAltitude = altitude;
            // Accuracy starts as the Empty instance here, whereas the parameterless constructor
            // leaves it null.
            this.Accuracy = GnssPositionAccuracy.Empty;
        }

        /// <summary>
        /// Creates a new instanced of the GpsLocation class.
        /// </summary>
        public GnssPosition(DateTime utcTime, string latitude, string longitude, Direction northSouth, Direction eastWest, double altitude)
        {
            // Needs at least two latitude and three longitude degree digits; shorter strings
            // return at once and leave coordinates, timestamp and accuracy at their defaults.
            if (latitude.Length < 2 || longitude.Length < 3)
                return;
            // Only this constructor stamps the receive time, so GetElapsedTime can be called on
            // positions built from strings without setting ReceiveTime first.
            _receiveTime = DateTime.UtcNow;
            // NMEA-style ddmm.mmmm and dddmm.mmmm: the first two or three characters are whole
            // degrees and the rest decimal minutes, read with the invariant culture so '.' is the
            // separator. For example "4807.038" gives 48 degrees and 7.038 minutes.
            int latDeg = Convert.ToInt32(latitude.Substring(0, 2), CultureInfo.InvariantCulture);
            double latMin = Convert.ToDouble(latitude.Substring(2), CultureInfo.InvariantCulture);
            int longDeg = Convert.ToInt32(longitude.Substring(0, 3), CultureInfo.InvariantCulture);
            double longMin = Convert.ToDouble(longitude.Substring(3), CultureInfo.InvariantCulture);

            // 48 degrees and 7.038 minutes become 48 + 7.038 / 60 = 48.1173.
            Latitude = DegreesMinutesToDecimal(latDeg, latMin);
            Longitude = DegreesMinutesToDecimal(longDeg, longMin);
            // Hemisphere is applied after the conversion: southern latitudes and western
            // longitudes become negative.
            if (northSouth == Direction.South)
                Latitude = Latitude * -1;
            if (eastWest == Direction.West)
                Longitude = Longitude * -1;

            TimeStamp = utcTime;
            SeaLevelAltitude = altitude;
            Accuracy = GnssPositionAccuracy.Empty;
        }
        /// <summary>
        /// Copies every property through InitializeFromGeoPosition; a null argument throws a
        /// NullReferenceException there.
        /// </summary>
        public GnssPosition(GnssPosition geoPosition)
        {
            this.InitializeFromGeoPosition(geoPosition);
        }
        /// <summary>
        /// Used by Average with an object initializer; TimeStamp, ReceiveTime and Accuracy stay
        /// null.
        /// </summary>
        public GnssPosition()
        {
        }
        /// <summary>
        /// Can be null for positions made by the parameterless constructor, which is why Average
        /// checks it.
        /// </summary>
        public GnssPositionAccuracy Accuracy { get; set; }
        public FixQuality FixQuality { get; set; }
        public FixType FixType { get; set; }
        public double? GeoidalAltitude { get; set; }
        /// <summary>
        /// Latitude and Longitude are views onto Y and X of the base point, so base geometry and
        /// equality see the same values.
        /// </summary>
        public double Latitude { get { return Y; } set { Y = value; } }
        public double Longitude { get { return X; } set { X = value; } }
        public double? MagneticHeading { get; set; }
        /// <summary>
        /// How many satellites are currently in "view", which does not necessarily tell us how many of which are used in solution.
        /// </summary>
        public int SatellitesInFix { get; set; }
        /// <summary>
        /// Sea-level altitude is the Z of the base point.
        /// </summary>
        public double SeaLevelAltitude { get { return Z; } set { Z = value; } }
        public Speed? Speed { get; set; }
        /// <summary>
        /// Gets or sets the UTC timestamp of the position.
        /// </summary>
        public DateTime? TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                // DateTime.ToUniversalTime treats an Unspecified kind as local time, so such
                // values are shifted by the local offset.
                if (value.HasValue && value.Value.Kind != DateTimeKind.Utc)
                {
                    value = value.Value.ToUniversalTime();
                }
                _timeStamp = value;
            }
        }
        /// <summary>
        /// Gets or sets the receive time of the position, which is the time the position was received from GPS
        /// </summary>
        public DateTime? ReceiveTime { 
            // Unlike TimeStamp, the value is stored as given, without conversion to UTC.
            get { return _receiveTime; }
            set { _receiveTime = value; }
        }
        /// <summary>
        /// Writes the field directly, to the same effect as the public setter.
        /// </summary>
        internal void SetRawReceiveTime(DateTime receiveTime)
        {
            _receiveTime = receiveTime;
        }
        /// <summary>
        /// Subtracts from DateTime.UtcNow, so the result is only meaningful when the receive time
        /// was recorded in UTC; the numeric constructors never set it, and this throws until it is
        /// set.
        /// </summary>
        public TimeSpan GetElapsedTime()
        {
            if (_receiveTime.HasValue)
            {
                return DateTime.UtcNow - _receiveTime.Value;
            }
            else{
                throw new InvalidOperationException("No Receive time set to compute elapsed time");
            }
        }
        public double? TrueHeading { get; set; }
        /// <summary>
        /// Requires base equality first, then exact double equality of latitude and longitude, plus
        /// equal Speed and TimeStamp; fix quality, fix type, headings, accuracy and altitudes other
        /// than through the base are not compared.
        /// </summary>
        protected bool Equals(GnssPosition other)
        {
            // this checks distance (accuracy)
            if (!base.Equals(other))
            {
                return false;
            }
            if (!Latitude.Equals(other.Latitude))
            {
                return false;
            }
            if (!Longitude.Equals(other.Longitude))
            {
                return false;
            }
            if (!Speed.Equals(other.Speed))
            {
                return false;
            }
            if (!TimeStamp.Equals(other.TimeStamp))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Exact runtime types must match, so an instance of a subclass is never equal to a plain
        /// GnssPosition.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((GnssPosition)obj);
        }
        /// <summary>
        /// Mixes the same fields that Equals compares, multiplying by 397 and XOR-ing each in;
        /// unchecked lets the multiplication wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Longitude.GetHashCode();
                hashCode = (hashCode * 397) ^ Latitude.GetHashCode();
                hashCode = (hashCode * 397) ^ Speed.GetHashCode();
                hashCode = (hashCode * 397) ^ TimeStamp.GetHashCode();
                return hashCode;
            }
        }
        /// <summary>
        /// Resolves to the static object.Equals, which returns true for two nulls and false for one
        /// null before calling the override.
        /// </summary>
        public static bool operator ==(GnssPosition left, GnssPosition right)
        {
            return Equals(left, right);
        }
        public static bool operator !=(GnssPosition left, GnssPosition right)
        {
            return !Equals(left, right);
        }


        /// <summary>
        /// Averages a collection of GpsLocations.
        /// </summary>
        /// <param name="positionsToAverage">The collection of GpsLocations to average.</param>
        /// <remarks>
        /// Accuracy is set by taking the best Horizontal, Vertical, and Positional dilution, not by averaging
        /// the accuracy in latitude and longitude.
        /// </remarks>
        public static GnssPosition Average(ICollection<GnssPosition> positionsToAverage)
        {
            // A null or empty collection yields null rather than an exception.
            if (positionsToAverage == null || positionsToAverage.Count == 0)
                return null;

            double newLat = 0;
            double newLong = 0;
            double newElevation = 0;
            double geoidalElevation = 0;
            // Starting at MaxValue lets any real dilution win the comparison; a kind that no
            // position supplies stays at MaxValue and later becomes null.
            double bestHorizAccuracy = double.MaxValue;
            double bestVertAccuracy = double.MaxValue;
            double bestPosAccuracy = double.MaxValue;
            Speed newSpeed = new Speed();
            int bestSatellite = 0;          // Guaranteed to find at least one.
            int geoidCount = 0;
            // Counts the positions that carried a speed, so speed is averaged only over those.
            int mohUsed = 0;
            // Each heading kind gets its own AngularMovingAverage sized to the collection; only
            // non-null headings are added, and the result is read from Average.
            AngularMovingAverage trueMa = new AngularMovingAverage(positionsToAverage.Count);
            AngularMovingAverage magneticMa = new AngularMovingAverage(positionsToAverage.Count);

            foreach (GnssPosition location in positionsToAverage)
            {
                // Latitude, longitude and sea-level altitude are summed for every position and
                // later divided by the full count.
                newLat += location.Latitude;
                newLong += location.Longitude;
                newElevation += location.SeaLevelAltitude;
                if (location.SatellitesInFix > bestSatellite)
                    bestSatellite = location.SatellitesInFix;
                // Geoidal altitude is averaged only over the positions that have one.
                if (location.GeoidalAltitude != null)
                {
                    geoidalElevation += location.GeoidalAltitude.Value;
                    geoidCount++;
                }
                if (location.TrueHeading != null)
                    trueMa.AddAngle(location.TrueHeading.Value);
                if (location.MagneticHeading != null)
                    magneticMa.AddAngle(location.MagneticHeading.Value);
                if (location.Speed != null)
                {
                    newSpeed += location.Speed.Value;
                    mohUsed++;
                }

                // Keeps the smallest non-null value for each dilution kind; for example horizontal
                // dilutions 1.2, 0.9 and null give 0.9.
                if (location.Accuracy != null)
                {
                    if (location.Accuracy.HorizontalDilution != null && location.Accuracy.HorizontalDilution < bestHorizAccuracy && location.Accuracy.HorizontalDilution != null)
                        bestHorizAccuracy = location.Accuracy.HorizontalDilution.Value;
                    if (location.Accuracy.VerticalDilution != null && location.Accuracy.VerticalDilution < bestVertAccuracy && location.Accuracy.VerticalDilution != null)
                        bestVertAccuracy = location.Accuracy.VerticalDilution.Value;
                    if (location.Accuracy.PositionalDilution != null && location.Accuracy.PositionalDilution < bestPosAccuracy && location.Accuracy.PositionalDilution != null)
                        bestPosAccuracy = location.Accuracy.PositionalDilution.Value;
                }
            }

            // Plain arithmetic means: latitudes 10.0 and 10.2 average to 10.1.
            newLat = newLat / positionsToAverage.Count;
            newLong = newLong / positionsToAverage.Count;
            newElevation = newElevation / positionsToAverage.Count;

            // Fix quality and type are kinds, not amounts: the most frequent one is taken, and of
            // equally frequent ones the latest.
            FixQuality newFixQuality = positionsToAverage.Reverse().GroupBy(p => p.FixQuality).OrderByDescending(g => g.Count()).First().Key;
            // Reversing puts the latest position first; GroupBy keeps groups in first-appearance
            // order and OrderByDescending is stable, so a tie goes to the group seen first. For
            // example A, B, A, B reverses to B, A, B, A, and B wins the 2-to-2 tie.
            FixType newFixType = positionsToAverage.Reverse().GroupBy(p => p.FixType).OrderByDescending(g => g.Count()).First().Key;

            double? newGeoidal = null;
            // One NaN among the geoidal altitudes makes the sum NaN, and the result is then left
            // null.
            if (geoidCount > 0 && !double.IsNaN(geoidalElevation))
                newGeoidal = (geoidalElevation / geoidCount);

            double? newHorizAccuracy = null;
            // A best value of zero or below, or the untouched MaxValue, gives no accuracy figure
            // for that kind.
            if (bestHorizAccuracy > 0 && bestHorizAccuracy < double.MaxValue)
                newHorizAccuracy = bestHorizAccuracy;

            double? newVertAccuracy = null;
            if (bestVertAccuracy > 0 && bestVertAccuracy < double.MaxValue)
                newVertAccuracy = bestVertAccuracy;

            double? newPosAccuracy = null;
            if (bestPosAccuracy > 0 && bestPosAccuracy < double.MaxValue)
                newPosAccuracy = bestPosAccuracy;

            GnssPositionAccuracy newAccuracy = new GnssPositionAccuracy(newHorizAccuracy, newVertAccuracy, newPosAccuracy);

            Speed? newSpeedValue;
            // Mean over the positions that had a speed: 2 m/s and 4 m/s plus one null average to 3
            // m/s.
            if (mohUsed > 0)
                newSpeedValue = new Speed(newSpeed.MetersPerSecond / mohUsed);
            else
                newSpeedValue = null;

            // TimeStamp is taken from the last element in enumeration order, and ReceiveTime is
            // left unset on the result.
            GnssPosition returnPosition = new GnssPosition()
            {
                Latitude = newLat,
                Longitude = newLong,
                SeaLevelAltitude = newElevation,
                GeoidalAltitude = newGeoidal,
                Speed = newSpeedValue,
                Accuracy = newAccuracy,
                TrueHeading = trueMa.Average,
                MagneticHeading = magneticMa.Average,
                FixType = newFixType,
                FixQuality = newFixQuality,
                SatellitesInFix = bestSatellite,
                TimeStamp = positionsToAverage.Last().TimeStamp,
            };

            return returnPosition;
        }
        /// <summary>
        /// Used to get a string representation of a GpsPosition, to a specific format.
        /// </summary>
        /// <param name="position">The value to convert to a string.</param>
        /// <param name="format">A format string.</param>
        /// <param name="formatProvider">Provides culture specific formatting information.</param>
        /// <param name="isLongitude">If the value is a longitude, set to true, and use the East West indicators appropriately.</param>
        /// <returns>A string representation of the position value formatted using the <paramref name="format"/> and <paramref name="formatProvider"/> passed in.</returns>
        public static string ToString(double position, string format, IFormatProvider formatProvider, bool isLongitude)
        {
            // Literal N/S or E/W letters are used here, whereas the instance methods take the
            // resource abbreviations; the negative indicator is passed before the positive one.
            char charIndicator1 = isLongitude ? 'E' : 'N';
            char charIndicator2 = isLongitude ? 'W' : 'S';
            return GnssPosition.ToString(format, formatProvider, position, charIndicator2, charIndicator1);
        }

        /// <summary>
        /// Provides string formatting of a set of decimal degrees.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="formatProvider">Provides further culture dependent formatting.</param>
        /// <param name="decimalDegrees">The decimalDegrees which will be formatted into a string.</param>
        /// <param name="negativeIndicator">A character which indicates a negative number.</param>
        /// <param name="positiveIndicator">A character which indicates a positive number.</param>
        public static string ToString(string format, IFormatProvider formatProvider, double decimalDegrees, char negativeIndicator, char positiveIndicator)
        {

            // The original casing is kept because a lowercase letter after '.' switches the
            // fraction to general ("G") formatting; all checks below use the uppercased copy.
            string actualFormat = format;
            format = format.ToUpper(CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
            }


            // Any whitespace is allowed; every other character must be D, M, S, '.', I, a space,
            // '°', a newline or the current culture's decimal separator.
            foreach (char formatChar in format)
            {
                if (!char.IsWhiteSpace(formatChar) && !ValidFormatCharacters.Contains(formatChar.ToString()))
                {
                    throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
                }
            }

            // All format strings must start with D or I (if we are in direction indicator mode)
            if (!format.StartsWith("D") && !format.StartsWith("I"))
            {
                throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
            }

            // 'I' asks for a hemisphere letter instead of a sign.
            int indicatorCount = 0;
            foreach (char formatChar in format)
            {
                if (formatChar == 'I')  // I in the format string means print the [NSEW] indicator instead of a - or +.
                    indicatorCount++;
            }

            // Only allowed to use the direction indicator character one time in the format.
            if (indicatorCount > 1)
            {
                throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
            }

            // Run-length state: previousChar is the uppercased letter of the current run,
            // previousFormatChar its original-case first character and repeated its length; '0'
            // means no run has started yet.
            StringBuilder stringBuilder = new StringBuilder(30);
            char previousChar = '0';
            char previousFormatChar = '0';
            int repeated = 0;
            // A NaN value produces null instead of text.
            if (double.IsNaN(decimalDegrees))
            { return null; }
            // We might need to round, but we can't use Math.Round as it will change the characteristic (whole number part)
            // of the double that we passed in.  .ToString() however can round, but we don't want to use it, because it will 
            // possibly change our value from double to scientific notation (1.02E-10).  So we'll 
            // use the conversion to decimal, and then we can use the decimal ToString.
            decimal roundableDegrees;
            // Infinities and magnitudes beyond the range of decimal overflow here, and the method
            // returns null for them.
            try
            {
                roundableDegrees = Convert.ToDecimal(decimalDegrees);
            }
            catch (OverflowException)
            {
                return null;
            }
            // A '.' that is the last character of the format leaves no digits to show and is
            // rejected.
            int indexOfDot = format.IndexOf('.');

            bool containsDecimal = !(indexOfDot == -1);
            if (containsDecimal && indexOfDot >= format.Length - 1)
            {
                throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
            }

            // Counts the D, M or S letters right after the dot; that count is the number of
            // fractional digits shown, e.g. 4 for "DD.DDDD".
            int roundingPlaces = 0;
            while ((indexOfDot + 1 + roundingPlaces < format.Length) && ((format[indexOfDot + 1 + roundingPlaces] == 'D') || (format[indexOfDot + 1 + roundingPlaces] == 'M') || (format[indexOfDot + 1 + roundingPlaces] == 'S')))
            {
                roundingPlaces++;
            }
            // round to the shown fraction first, so that a fraction rounding up carries into the whole units (seconds round half to even, as below)
            decimal shownUnitsPerDegree = format.Contains("S") ? 3600 : format.Contains("M") ? 60 : 1;
            // With "D M S.SS", 10.123456 degrees times 3600 is 36444.4416 seconds, rounded to
            // 36444.44 and divided back, so the split below yields 7 minutes 24.44 seconds.
            // Rounding here lets 59.999 seconds carry into the next minute rather than print as
            // 60.
            if (containsDecimal && !char.IsLower(actualFormat[indexOfDot + 1]))    // a lower case fraction shows significant digits ("G") instead
                roundableDegrees = System.Math.Round(roundableDegrees * shownUnitsPerDegree, roundingPlaces, shownUnitsPerDegree == 3600 ? MidpointRounding.ToEven : MidpointRounding.AwayFromZero) / shownUnitsPerDegree;

            // for rounding, for example 6 decimal like 128.00027E should be rounded to 28 seconds
            bool appendExponent = false;
            // '0' means unset; it becomes the first non-whitespace format character after the dot
            // run.
            char exponentSymbol = '0';
            // Truncates toward zero and keeps the sign, so -0.5 degrees gives 0, which is why the
            // degree case adds the negative sign itself.
            decimal decimalDegree = (int)roundableDegrees;

            // The fraction is always non-negative: -12.75 gives 0.75, which is 45 minutes.
            decimal fractionalDegree = System.Math.Abs(roundableDegrees) - System.Math.Abs(decimalDegree);
            decimal decimalMinute = fractionalDegree * 60;


            int minutes = (int)decimalMinute;

            // Added to fix IOP Test Failure 1.1.1.1-64
            // Because of rounding, we should read 39.4166666666 decimal degrees as 39 degrees, 24.4999999997 minutes.
            // Added "Epsilon" and now it reads 39 degrees 25 minutes
            if ((int)(decimalMinute + Epsilon) != minutes)
            {
                minutes = (int)(decimalMinute + Epsilon);
                decimalMinute = (fractionalDegree * 60) + Epsilon;
            }

            // Seconds come from what is left of the minute, rounded to the shown places;
            // leftOversSecond holds only their fraction, for the digits after the separator.
            decimal fractionalMinute = System.Math.Abs(decimalMinute) - System.Math.Abs(minutes);
            decimal decimalSecond = fractionalMinute * 60;
            decimalSecond = System.Math.Round(decimalSecond, roundingPlaces);
            int seconds = (int)decimalSecond;

            decimal leftOversSecond = (System.Math.Abs(decimalSecond) - System.Math.Abs(seconds));

            // End Addition

            bool optDots = format.Contains("M");
            bool optDotdots = format.Contains("S");
            bool iFlag = format.Contains("I");

            if (optDotdots && !optDots)
            {
                throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
            }

            int lengthString = format.Length;
            int formatPos = 0;
            foreach (char formatChar in format)
            {
                // The same position in the original-case format, used to tell lowercase fraction
                // runs apart.
                char stringChar = actualFormat[formatPos]; 
                formatPos++;

                // The last character also flushes, so the final run is written inside the loop;
                // once the dot has been written and exponentSymbol is set, every character
                // flushes.
                if (previousChar != formatChar || formatPos == lengthString || (appendExponent && exponentSymbol != '0'))
                {
                    // format string out of sync with input string
                    if (previousChar != '0' && repeated != 0)
                    {

                        if (!char.IsWhiteSpace(formatChar))    //was support for M.mm
                        {
                            if (appendExponent && exponentSymbol == '0')
                            {
                                switch (formatChar)
                                {
                                    case 'D': break;
                                    case 'M': break;
                                    case 'S': break;
                                    case 'I': break;
                                    default:
                                        throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
                                }
                                exponentSymbol = formatChar;
                            }
                            else if (appendExponent)
                            {
                                if (formatChar != 'D' || formatChar != 'M' || formatChar != 'S' || formatChar != 'I')
                                    throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
                            }
                        }
                        // The stored original character equals the lowercase of the run letter
                        // only when the run was written in lowercase, e.g. "DD.ddd", which gives
                        // the general format; uppercase gives fixed-point "N".
                        string numberFormatString = (previousFormatChar == char.ToLower(previousChar)) ? "G" : "N";
                        switch (previousChar)
                        {
                            case 'D':
                                if (appendExponent)
                                {
                                    // After the dot, the degree fraction is written as digits by
                                    // SmartAppend and then the degree sign.
                                    SmartAppend(fractionalDegree, numberFormatString, roundingPlaces, stringBuilder, formatProvider);
                                    stringBuilder.Append("°");
                                }
                                else
                                {
                                    if (!iFlag && decimalDegree == 0 && decimalDegrees < 0)
                                        stringBuilder.Append(NumberFormatInfo.GetInstance(formatProvider).NegativeSign);
                                    stringBuilder.Append(iFlag ? Math.Abs(decimalDegree).ToString(formatProvider) : decimalDegree.ToString(formatProvider));
                                    if (optDots)
                                        stringBuilder.Append('°');
                                }
                                break;

                            case 'M':
                                if (appendExponent)
                                {
                                    SmartAppend(fractionalMinute, numberFormatString, roundingPlaces, stringBuilder, formatProvider);
                                    stringBuilder.Append('\'');
                                }
                                else
                                {
                                    // Minutes are built from the absolute fraction, so they never
                                    // carry a sign.
                                    stringBuilder.Append(minutes.ToString(formatProvider));
                                    if (optDotdots)
                                        stringBuilder.Append('\'');
                                }
                                break;

                            case 'S':
                                if (appendExponent)
                                {   // appendExponent is setted to true when '.' is reached on the format
                                    SmartAppend(leftOversSecond, numberFormatString, roundingPlaces, stringBuilder, formatProvider);
                                    stringBuilder.Append('"');
                                }
                                else
                                {                                    
                                    // With a dot the whole seconds are written here and the
                                    // fraction follows later; without one, seconds were already
                                    // rounded to zero places above, so rounding again yields the
                                    // same whole number.
                                    if (containsDecimal)
                                        stringBuilder.Append(seconds.ToString(formatProvider));
                                    else
                                        stringBuilder.Append(Math.Round(decimalSecond).ToString(formatProvider));     // if format does not contain '.'
                                }
                                break;
                            case '.':
                                if (appendExponent)
                                {
                                    throw new ArgumentException(Resources.GnssPosition_InvalidFormatString, "format");
                                }
                                // The separator comes from the provider's NumberFormatInfo, or '.'
                                // when it returns none; from here on D, M and S runs write
                                // fractions, and a second dot run throws.
                                NumberFormatInfo numberFormat = (NumberFormatInfo)formatProvider.GetFormat(typeof(NumberFormatInfo));
                                if (numberFormat != null)
                                    stringBuilder.Append(numberFormat.NumberDecimalSeparator);
                                else
                                    stringBuilder.Append('.');
                                appendExponent = true;
                                break;
                            case 'I':   //negative/positive indicator
                                // The hemisphere is chosen from the sign of the original double.
                                stringBuilder.Append(decimalDegrees < 0 ? negativeIndicator : positiveIndicator);
                                break;
                            default:
                                // Spaces, '°' and other separators are copied once, so a run of
                                // three spaces prints one space.
                                stringBuilder.Append(previousChar);
                                break;
                        }
                    }
                    // Start the next run with the character just read.
                    previousFormatChar = stringChar;
                    previousChar = formatChar;
                    repeated = 1;
                }
                else
                {
                    repeated++;
                }
            }
            if (previousChar == 'I')
            {
                stringBuilder.Append(decimalDegrees < 0 ? negativeIndicator : positiveIndicator);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// This works similar to double.TryParse(...):  mimicks its behavior.  if successful it populates the double out param.
        /// If not successful it returns false and sets the out "value" parameter to double.NaN to mimic double.TryParse.
        /// </summary>
        /// <param name="stringValue">The string to convert to a formatted string.</param>
        /// <param name="format">The format.</param>
        /// <param name="point">The double value out param, set to the correct "double" value if successful, set to double.NaN if not.</param>
        /// <param name="cultureInfo"></param>
        /// <returns>true if successfull, false if not.</returns>
        public static bool TryParse(string stringValue, string format, out double point, CultureInfo cultureInfo)
        {
            format = format.ToUpper();
            if (string.IsNullOrEmpty(stringValue))
            {
                point = double.NaN;
                return false;
            }

            if (string.IsNullOrEmpty(format))
            {
                point = double.NaN;
                return false;
            }

            // Unlike the formatter, whitespace gets no exemption here, so only the listed space
            // and newline pass.
            foreach (char formatChar in format)
            {
                if (!ValidFormatCharacters.Contains(formatChar.ToString()))
                {
                    point = double.NaN;
                    return false;
                }
            }

            // All format strings must start with D or I (if we are in direction indicator mode)
            if (!format.StartsWith("D") && !format.StartsWith("I"))
            {
                point = double.NaN;
                return false;
            }

            int indicatorCount = 0;
            foreach (char formatChar in format)
            {
                if (formatChar == 'I')  // I in the format string means print the [NSEW] indicator instead of a - or +.
                    indicatorCount++;
            }

            // Only allowed to use the direction indicator character one time in the format.
            if (indicatorCount > 1)
            {
                point = double.NaN;
                return false;
            }

            // Flags: M permits minute digits and S permits second digits; beyond that the format
            // does not steer the parse.
            bool containsDots = format.Contains("M");
            bool doubleDotted = format.Contains("S");
            bool iFlag = format.Contains("I");

            if (doubleDotted && !containsDots)
            {
                point = double.NaN;
                return false;
            }

            // Digits are gathered as text for each part and parsed only after the whole input has
            // been read.
            string sdd = string.Empty;  // decimal degrees
            string smm = string.Empty;  // minutes
            string sss = string.Empty;  // seconds
            // Remembers the previous character to collapse repeated spaces and to tell a space
            // after '°' or an apostrophe from a separating space.
            char prevchar = '\0';
            string directionIndicator = string.Empty;

            ParseState parseState = ParseState.Start;

            // With format "DD MM SS", the input "12° 30' 36"" fills sdd "12", smm "30" and sss
            // "36", giving 12 + 30/60 + 36/3600 = 12.51; "12 30 36" gives the same result because
            // each space advances the part.
            foreach (char stringChar in stringValue)
            {
                bool skip = false;
                if (char.IsDigit(stringChar))
                {
                    switch (parseState)
                    {
                        // Digits after the end state are ignored.
                        case ParseState.End: break;
                        case ParseState.Start:
                            parseState = ParseState.Degrees;
                            sdd += stringChar;
                            break;
                        case ParseState.Degrees:
                            sdd += stringChar;
                            break;
                        case ParseState.Minutes:
                            // Minute digits are rejected unless the format contains M.
                            if (containsDots == true)
                                smm += stringChar;
                            else
                            {
                                point = double.NaN;
                                return false;
                            }
                            break;
                        case ParseState.Seconds:
                            if (doubleDotted)
                                sss += stringChar;
                            else
                            {
                                point = double.NaN;
                                return false;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else if (stringChar == '°')
                {
                    if (parseState == ParseState.Degrees)
                        parseState = ParseState.Minutes;
                    else
                    {
                        point = double.NaN;
                        return false;
                    }
                }
                else if ((stringChar == ' '))
                {
                    // Consecutive spaces count as one separator.
                    if (prevchar == ' ')
                        continue;
                    switch (parseState)
                    {
                        case ParseState.End: break;
                        case ParseState.Start:
                            parseState = ParseState.Degrees;
                            break;
                        case ParseState.Degrees:
                            parseState = ParseState.Minutes;
                            break;
                        case ParseState.Minutes:
                            // A space right after '°' only pads the text and does not end the
                            // minutes.
                            if (prevchar != '°')
                                parseState = ParseState.Seconds;
                            break;
                        case ParseState.Seconds:
                            // Likewise, a space right after an apostrophe does not end the
                            // seconds.
                            if (prevchar != '\'')
                                parseState = ParseState.End;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else if (stringChar == '\'')
                {
                    if (parseState == ParseState.Minutes)
                        parseState = ParseState.Seconds;
                    else
                    {
                        point = double.NaN;
                        return false;
                    }
                }
                else if (stringChar == '"')
                {
                    if (parseState == ParseState.Seconds)
                        parseState = ParseState.End;
                    else
                    {
                        point = double.NaN;
                        return false;
                    }
                }
                else
                {
                    // Other characters accumulate across iterations, so multi-character indicators
                    // can build up; skip keeps the pending text from being checked at the end of
                    // this step.
                    directionIndicator += stringChar;
                    skip = true;

                    if (iFlag && ValidDirectionIndicators.Contains(directionIndicator))
                    {
                        int? signMultiplier = DirectionIndicatorToInt(directionIndicator);

                        if (signMultiplier != null && signMultiplier < 0)
                        {
                            if (string.IsNullOrEmpty(sdd))
                            {
                                sdd += cultureInfo.NumberFormat.NegativeSign;
                            }
                            else
                            {
                                sdd = sdd.Insert(0, cultureInfo.NumberFormat.NegativeSign);
                            }
                        }
                        directionIndicator = string.Empty;  // have to clear out in case the input started with "0N"
                    }
                    else
                    {
                        // With I, an explicit negative sign is rejected because the sign must come
                        // from the letter.
                        if (iFlag && directionIndicator == cultureInfo.NumberFormat.NegativeSign)
                        {
                            point = double.NaN;
                            return false;
                        }

                        switch (parseState)
                        {
                            case ParseState.End: break;
                            case ParseState.Start:
                            case ParseState.Degrees:
                                // In the degree part, a negative sign or decimal separator joins
                                // the degree text; the separator is allowed only in plain
                                // decimal-degree formats without M or S.
                                if (directionIndicator == cultureInfo.NumberFormat.NegativeSign)
                                {
                                    sdd += directionIndicator;
                                    directionIndicator = string.Empty;
                                }
                                else if (directionIndicator == cultureInfo.NumberFormat.NumberDecimalSeparator)
                                {
                                    if (doubleDotted || containsDots)
                                    {
                                        point = double.NaN;
                                        return false;
                                    }

                                    sdd += directionIndicator;
                                    directionIndicator = string.Empty;
                                }

                                break;

                            // In the minute or second part, the decimal separator becomes part of
                            // that number.
                            case ParseState.Minutes:
                                if (directionIndicator == cultureInfo.NumberFormat.NumberDecimalSeparator)
                                {
                                    smm += directionIndicator;
                                    directionIndicator = string.Empty;
                                }

                                break;
                            case ParseState.Seconds:
                                if (directionIndicator == cultureInfo.NumberFormat.NumberDecimalSeparator)
                                {
                                    sss += directionIndicator;
                                    directionIndicator = string.Empty;
                                }

                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }

                // After a digit, symbol or space, any pending text that is not whitespace rejects
                // the input, so "12x5" fails.
                if (!skip)
                {
                    if (directionIndicator != string.Empty && directionIndicator.Length > 0)
                    {
                        foreach (char c in directionIndicator)
                        {
                            if (!char.IsWhiteSpace(c))
                            {
                                point = double.NaN;
                                return false;
                            }
                        }
                    }
                    directionIndicator = string.Empty;
                }

                prevchar = stringChar;
            }

            // pick up the NE W leftover
            if (!string.IsNullOrEmpty(directionIndicator))
            {
                // Non-whitespace text left at the end rejects the input.
                foreach (char c in directionIndicator)
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        point = double.NaN;
                        return false;
                    }
                }
            }

            // Degree digits are required; a lone negative sign is not enough.
            if (string.IsNullOrEmpty(sdd) || sdd == cultureInfo.NumberFormat.NegativeSign)
            {
                point = double.NaN;
                return false;
            }

            double tdd;
            // The degree text, including any sign or separator, is converted by
            // SafeParse.TryParseDouble.
            if (!System.SafeParse.TryParseDouble(sdd, out tdd))
            {
                point = double.NaN;
                return false;
            }

            // The prefix check catches "-0", where the parsed value is zero and not below zero;
            // "-0 30" therefore still gives -0.5.
            int sign = 1;
            if (tdd < 0 || sdd.StartsWith(cultureInfo.NumberFormat.NegativeSign))
            {
                sign = -1;
            }

            double tmm;
            // If the format has M but no minute digits were read, the result is the degrees alone;
            // seconds are read only when minutes are present.
            if (containsDots && !string.IsNullOrEmpty(smm))
            {
                if (!System.SafeParse.TryParseDouble(smm, out tmm))
                {
                    point = double.NaN;
                    return false;
                }
                if (doubleDotted && !string.IsNullOrEmpty(sss))
                {
                    double tss;
                    if (!System.SafeParse.TryParseDouble(sss, out tss))
                    {
                        point = double.NaN;
                        return false;
                    }

                    // Minutes and seconds take the degree sign: "-12 30" gives -12 + (30/60)(-1) =
                    // -12.5.
                    point = tdd + ((tmm / 60) * sign) + ((tss / 60 / 60) * sign);
                    return true;
                }

                point = tdd + ((tmm / 60) * sign);
                return true;
            }

            point = tdd;
            return true;
        }

        /// <summary>
        /// Provides a basic representation of the coordinate.
        /// </summary>
        /// <returns>A basic representation of the coordinates.</returns>
        public override string ToString()
        {
            // Both axes use StringFormat in the current culture.
            return ToString(GnssPosition.StringFormat, GnssPosition.StringFormat);
        }

        /// <summary>
        /// Copy the passed in <see cref="GnssPosition"/> value into this <see cref="GnssPosition"/>.
        /// </summary>
        /// <param name="position">The PositionValue to copy.</param>
        public void InitializeFromGeoPosition(GnssPosition position)
        {
            // TimeStamp goes through its setter and is converted to UTC, while ReceiveTime is
            // copied as it is.
            TimeStamp = position.TimeStamp;
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            SeaLevelAltitude = position.SeaLevelAltitude;
            GeoidalAltitude = position.GeoidalAltitude;
            Accuracy = position.Accuracy;
            Speed = position.Speed;
            TrueHeading = position.TrueHeading;
            FixQuality = position.FixQuality;
            MagneticHeading = position.MagneticHeading;
            SatellitesInFix = position.SatellitesInFix;
            FixType = position.FixType;
            ReceiveTime = position.ReceiveTime;
        }
        /// <summary>
        /// Provides a string representation of the location, with the latitude and longitude separated by a comma.
        /// </summary>
        /// <param name="latFormat">The format string to output the latitude location to.</param>
        /// <param name="lngFormat">The format string to output the longitude location to.</param>
        /// <returns>The latitude and longitude converted to strings to the specified format.</returns>
        public string ToString(string latFormat, string lngFormat)
        {
            // Latitude comes first, then ", " and the longitude, both in the current culture.
            return string.Format("{0}, {1}", ToStringLatitude(latFormat, CultureInfo.CurrentCulture),
                ToStringLongitude(lngFormat, CultureInfo.CurrentCulture));
        }
        public string ToString(string format)
        {
            return string.Format("{0}, {1}", ToStringLatitude(format, CultureInfo.CurrentCulture),
                ToStringLongitude(format, CultureInfo.CurrentCulture));
        }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("{0}, {1}", ToStringLatitude(format, formatProvider),
                ToStringLongitude(format, formatProvider));
        }
        public string ToStringLatitude(string format, IFormatProvider formatProvider)
        {
            // The first characters of the resource abbreviations serve as the negative (south) and
            // positive (north) indicators.
            return ToString(format, formatProvider, Latitude, Resources.Abr_S.ToCharArray()[0], Resources.Abr_N.ToCharArray()[0]);
        }
        public string ToStringLongitude(string format, IFormatProvider formatProvider)
        {
            // West is the negative indicator and east the positive one.
            return ToString(format, formatProvider, Longitude, Resources.Abr_W.ToCharArray()[0], Resources.Abr_E.ToCharArray()[0]);
        }
        /// <summary>
        /// Degrees plus minutes over 60: 48 and 7.038 give 48.1173.
        /// </summary>
        private static double DegreesMinutesToDecimal(int degrees, double minutes)
        {
            return degrees + (minutes / 60);
        }

        /// <summary>
        /// Uppercases the input and compares it with the resource abbreviations: +1 for north or
        /// east, -1 for south or west, null for anything else.
        /// </summary>
        private static int? DirectionIndicatorToInt(string unknownChars)
        {
            string direction = unknownChars.ToUpper();

            if (direction.Equals(Resources.Abr_N) || direction.Equals(Resources.Abr_E))
            {
                return 1;
            }
            else if (direction.Equals(Resources.Abr_W) || direction.Equals(Resources.Abr_S))
            {
                return -1;
            }

            return null;
        }

        /// <summary>
        /// Writes the digits after a separator that the caller has already appended: it formats a
        /// fraction below one and drops its leading "0.", or removes that separator again when
        /// there is nothing to show.
        /// </summary>
        private static void SmartAppend(decimal decimalValue, string formatType, int decimalPlaces, StringBuilder stringBuilder, IFormatProvider formatProvider)
        {
            // Builds a standard format such as "N9" or "G9" from the type and place count; for
            // example 0.125 with "N3" gives "0.125", which is then appended as "125".
            string stringDecimalValue = decimalValue.ToString(string.Format(formatProvider, @"{1}{0}", decimalPlaces, formatType));
            if (stringDecimalValue.Length > 2)  // if a decimal part of that different from zero exist
                if (stringDecimalValue.Contains("E-"))
                {
                    // The general format can yield scientific notation for very small values; the
                    // digits after "E-" give the exponent.
                    int expIndex = stringDecimalValue.IndexOf("E-", StringComparison.Ordinal);
                    try
                    {
                        string expValue = stringDecimalValue.Substring(expIndex + 2);
                        // If the exponent is larger than the places shown, no digit would be
                        // visible, so the separator just appended is removed.
                        if (Convert.ToInt32(expValue) > decimalPlaces)
                            stringBuilder.Remove(stringBuilder.Length - 1, 1);
                        else
                        {
                            // Builds a custom format "#." followed by one '#' per place; for
                            // example 0.05 with two places formats as ".05", and "05" is appended
                            // once the dot is removed.
                            string decimalFormatter = @"#.";
                            for (int i = 0; i < decimalPlaces; i++)
                            {
                                decimalFormatter += "#";
                            }
                            stringDecimalValue = decimalValue.ToString(decimalFormatter, formatProvider).Replace(".", string.Empty);
                            stringBuilder.Append(stringDecimalValue);
                        }
                    }
                    catch (System.FormatException) { }
                    catch (System.ArgumentOutOfRangeException) { }
                    catch (System.OverflowException) { }
                }
                else
                {
                    //we assume it is not greater then zero, as if it was the .ToString(...) would print the respective formatting of that value
                    stringDecimalValue = stringDecimalValue.Substring(2); // skips the "0." part
                    // Only the digits after the stripped "0." are appended.
                    stringBuilder.Append(stringDecimalValue);
            }
            else
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
        }
    }
}
