/*
 * Carries NMEA data to handlers: the parsed sentence when there is one, the raw lines it came
 * from, and a message that describes the data.
 */
using System;
using System.Collections.Generic;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices
{
    public class NmeaEventArgs : EventArgs
    {
        public NmeaEventArgs(NmeaString nmeaString, List<string> nmeaStrings)
        {
            NmeaString = nmeaString;
            NmeaStrings = nmeaStrings;
        }

        public NmeaString NmeaString { get; private set; }

        public List<string> NmeaStrings { get; private set; }

        public string Message { get; set; }
    }
}
