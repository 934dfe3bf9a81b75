/*
 * Reads a DOP and active satellites sentence: the selection mode, the fix type, up to twelve PRNs
 * of the satellites used in the fix (empty fields skipped) and the position, horizontal and
 * vertical dilutions of precision.
 */
using System.Collections.Generic;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringGsa : NmeaString
    {
        private readonly List<int> _satellitesInUse = new List<int>();

        public NmeaStringGsa(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        public SatelliteSelection SatelliteSelection { get; private set; }
        public FixType FixType { get; private set; }
        public IEnumerable<int> SatellitesInUse
        {
            get { return _satellitesInUse; }
        }
        public double? Pdop { get; private set; }
        public double? Hdop { get; private set; }
        public double? Vdop { get; private set; }

        protected override void ParseData(string[] data)
        {
            if (data.Length < 17)
                return;

            SatelliteSelection = GetMode1(data[0]);
            FixType = GetMode2(data[1]);
            for (var i = 2; i < 14; i++)
            {
                int? prn = GetInt(data[i]);
                if (prn.HasValue)
                    _satellitesInUse.Add(prn.Value);
            }
            Pdop = GetDouble(data[14]);
            Hdop = GetDouble(data[15]);
            Vdop = GetDouble(data[16]);
        }
    }
}
