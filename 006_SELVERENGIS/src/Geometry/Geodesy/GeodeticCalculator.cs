/*
 * Geodesic problems on an ellipsoid, handed on to GeographicLib: the direct problem (where a start
 * point, a bearing and a distance lead) and the inverse problem (the distance between two points).
 */
using GeographicLib;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    public static class GeodeticCalculator
    {
        public static GlobalCoordinates CalculateEndingGlobalCoordinates(Ellipsoid ellipsoid, GlobalCoordinates start, Angle startBearing, double distance)
        {
            double latitude, longitude;
            new Geodesic(ellipsoid.SemiMajorAxis, ellipsoid.Flattening).Direct(
                start.Latitude.Degrees, start.Longitude.Degrees, startBearing.Degrees, distance, out latitude, out longitude);
            return new GlobalCoordinates(new Angle(latitude), new Angle(longitude));
        }

        /// <summary>
        /// Measures between two positions on the ellipsoid raised by their mean elevation, so that
        /// points high above it lie farther apart.
        /// </summary>
        public static GeodeticMeasurement CalculateGeodeticMeasurement(Ellipsoid ellipsoid, GlobalPosition start, GlobalPosition end)
        {
            double meanElevation = (start.Elevation + end.Elevation) / 2;
            double distance;
            new Geodesic(ellipsoid.SemiMajorAxis + meanElevation, ellipsoid.Flattening).Inverse(
                start.Coordinates.Latitude.Degrees, start.Coordinates.Longitude.Degrees,
                end.Coordinates.Latitude.Degrees, end.Coordinates.Longitude.Degrees, out distance);
            return new GeodeticMeasurement(distance, end.Elevation - start.Elevation);
        }
    }
}
