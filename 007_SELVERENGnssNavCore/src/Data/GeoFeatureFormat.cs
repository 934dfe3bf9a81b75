/*
 * File formats a geo feature can be saved in: KML, CSV or KMZ.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    public enum GeoFeatureFormat
    {
        Kml,
        Csv,
        Kmz
    }
}
