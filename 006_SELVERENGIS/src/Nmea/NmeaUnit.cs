namespace SELVEREN.GIS.Nmea
{
    public enum NmeaUnit
    {
        /// <summary>
        /// Altitude is measured in feet “F”.
        /// </summary>
        Feet,
        /// <summary>
        /// Altitude is measured in meters “M”.
        /// </summary>
        Meters,
        /// <summary>
        /// Unknown, error
        /// </summary>
        Unknown
    }
}
