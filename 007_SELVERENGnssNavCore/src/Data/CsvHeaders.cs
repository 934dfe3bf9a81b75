/*
 * Column identifiers for CSV import and export. Unknown marks columns that could not be matched
 * and is left out of the default header order.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    /// <summary>
    /// Internal representation
    /// </summary>
    public enum CsvHeaders : int
    {
        Type,
        TimeStamp,
        Latitude,
        Longitude,
        Altitude,
        GeoidalAltitude,
        Speed,
        Heading,
        MagneticHeading,
        Hdop,
        Vdop,
        Pdop,
        FixQuality,
        FixType,
        SatellitesInFix,
        Description,
        Notes,
        Name,
        ElapsedTime,
        Unknown
    }
}
