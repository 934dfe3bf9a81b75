using System;
using System.Collections.Generic;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    /// <summary>
    ///<para>RRE - Range Residuals information.</para>
    ///<para>$-RRE,07,01,0.702,02,0.303,03,0.467,05,-0.512, ... , 69, 22.0, 91, 33.0 *hh<no><crlf></para>
    /// </para><para>Where:</para>
    ///<para>No. Name Length Unit Format Example Description</para>
    ///<para>1 Sentence Number of Satellites n/a N n/a GPS Satellites with valid measurements</para>
    ///<para>2 Satellite ID n/a n N-n/a GPS PRN (n) Satellite</para>
    ///<para>3 Range Residual 1 - 5 m D.DD 7.3 GPS Range residual, for satellites above 6° elevation, used in position calculation</para>
    /// <para>. . . more repeats of Satellite ID and Range Residual...</para>
    ///<para>n - 2 Horizontal Estimated Position Error 1-6 m. M/m D.DD-DDD.DD 123.3 M Estimated Position Error, Spherical Error Probable (50%), Horizontal (or northing) in meters</para>
    ///<para>n - 1 Vertical Estimated Position Error 1-6 m. M D.DD-DDD.DD 28.2 M Estimated Position Error, Vertical (or easting) in meters</para>
    /// </summary>
    public class NmeaStringRre : NmeaString
    {
        private readonly Dictionary<int, double> _rangeResiduals = new Dictionary<int, double>();

        public NmeaStringRre(string talker, string message, string data, int checksum) : base(talker, message, data, checksum) { }

        public Dictionary<int, double> RangeResiduals
        {
            get { return _rangeResiduals; }
        }

        protected override void ParseData(string[] data)
        {
            if (data.Length >= 3)
            {
                NumberOfSattelites = GetInt(data[0]);
                for (var i = 0; i < (NumberOfSattelites * 2); i += 2)
                {
                    var satellite = GetInt(data[1 + i]);
                    if (satellite != null && satellite != 0)
                    {
                        var value = GetDouble(data[2 + i]);
                        if (value != null)
                        {
                            _rangeResiduals.TryAdd(satellite.Value, value.Value);
                        }
                    }
                }
                HorizontalErrorEstimate = GetDouble(data[data.Length - 2]);
                VerticalErrorEstimate = GetDouble(data[data.Length - 1]);
            }
        }

        public double? VerticalErrorEstimate
        {
            get;
            set;
        }

        /// <summary>
        /// See class <see cref="GnssPosition.HorzDilutionOfPrecision"/> for horizontal accuracy.
        /// </summary>
        public double? HorizontalErrorEstimate { get; set; }

        public int? NumberOfSattelites { get; private set; }
    }
}
