/*
 * Wraps an NMEA sentence of any type, passing its talker, message, data and checksum unchanged to
 * the NmeaString base.
 */
namespace SELVEREN.GIS.Nmea
{
    using System;

    public class GenericNmeaString : NmeaString
    {
        public GenericNmeaString(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        protected override void ParseData(string[] data)
        {
            throw new NotImplementedException();
        }
    }
}
