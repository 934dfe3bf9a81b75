using System.Linq;

namespace SELVEREN.GIS.Nmea
{
    public class NmeaSatellite
    {
        public NmeaSatellite(int? prn, double? elevation, double? azimuth, int? snr)
        {
            PRN = prn;
            Elevation = elevation;
            Azimuth = azimuth;
            SNR = snr;
        }

        /// <summary>
        /// PRN number of satellite. PRN number may be in the range of 1 to 32.
        /// </summary>
        public int? PRN { get; private set; }

        /// <summary>
        /// Elevation in degrees, 90 maximum.
        /// </summary>
        public double? Elevation { get; private set; }

        /// <summary>
        /// Azimuth, degrees from true north, 000 to 359.
        /// </summary>
        public double? Azimuth { get; private set; }

        /// <summary>
        /// SNR, 00-99 dB (null when not tracking).
        /// </summary>
        public int? SNR { get; private set; }
    }
}
