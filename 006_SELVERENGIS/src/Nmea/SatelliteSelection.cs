namespace SELVEREN.GIS.Nmea
{
    /// <summary>
    /// Defines satelite selection modes.
    /// </summary>
    public enum SatelliteSelection
    {
        /// <summary>
        /// Manual
        /// </summary>
        Manual=0,

        /// <summary>
        /// Automatic.
        /// </summary>
        Automatic
    }
}
