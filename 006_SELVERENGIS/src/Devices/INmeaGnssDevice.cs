/*
 * Extends IGnssDevice with NMEA events: GGA sentences, every received sentence, and sentences
 * failing checksum or parsing.
 */
using System;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices
{
    public interface INmeaGnssDevice : IGnssDevice
    {
        event EventHandler<NmeaEventArgs> GgaReceived;
        event EventHandler<NmeaEventArgs> NmeaChecksumFailed;
        event EventHandler<NmeaEventArgs> NmeaParseFailed;
        event EventHandler<NmeaEventArgs> NmeaReceived;
    }
}
