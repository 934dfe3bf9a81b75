/*
 * Carries newly received satellite information to handlers, fixed at construction.
 */
using System;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Devices
{
    public class GnssSatelliteInfoReceivedEventArgs : EventArgs
    {
        public GnssSatelliteInfoReceivedEventArgs(GnssSatelliteInfo satelliteInfo)
        {
            SatelliteInfo = satelliteInfo;
        }

        public GnssSatelliteInfo SatelliteInfo { get; private set; }
    }
}
