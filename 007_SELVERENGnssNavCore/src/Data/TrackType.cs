/*
 * Two kinds of track: a track or a line string.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    public enum TrackType
    {
        Track,
        LineString
    }
}
