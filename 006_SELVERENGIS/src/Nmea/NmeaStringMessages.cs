namespace SELVEREN.GIS.Nmea
{
    public static class NmeaStringMessages
    {
        public const string Gga = "GGA";
        public const string Gll = "GLL";
        public const string Gsa = "GSA";
        public const string Gsv = "GSV";
        public const string Rmc = "RMC";
        public const string Vtg = "VTG";
        public const string Zda = "ZDA";

        /// <summary>
        /// Included in NMEA 4.00  and over. Not included in HS25
        /// </summary>
        public const string Gns = "GNS";

        /// <summary>
        /// Included in NMEA 4.00 and over. Not included in HS25
        /// </summary>
        public const string Gbs = "GBS";

        /// <summary>
        /// Included in NMEA 4.00 and over. Not included in HS25
        /// </summary>
        public const string Rre = "RRE";

        /// <summary>
        /// Included in NMEA 4.00 and over. Not included in HS25
        /// </summary>
        public const string Gst = "GST";
    }
}
