/*
 * Checks GreatCircle distance, bearing, destination point and cross-track error between known
 * places. It also checks how longitudes wrap across ±180° and how angles are normalised.
 */
extern alias lib;
using lib::SELVEREN.GIS.Geometry;
using lib::SELVEREN.GIS.Positioning;
using System.Linq;
using Xunit;

namespace SELVEREN.Tests.Part006
{
    public class Geodesy006
    {
        static readonly Point3D Berlin = new Point3D(13.405, 52.52, 34), Paris = new Point3D(2.3522, 48.8566, 35);

        [Fact]
        public void MeasuresDistanceBearingDestinationAndCrossTrack()
        {
            // One degree of longitude on the equator is 111319.49 m. The same arc length is built
            // from EarthRadius further down as 2πR/360.
            Assert.Equal(111319.49, GreatCircle.GetDistance(new Point2D(0, 0), new Point2D(1, 0)).Meters, 2);
            Assert.Equal(878446, GreatCircle.GetDistance(Berlin, Paris).Meters, 0);
            Assert.Equal(246.74, GreatCircle.GetBearing(Berlin, Paris), 2);
            Assert.InRange(GreatCircle.GetDistance3D(Berlin, Paris).Meters, 879690, 879710);

            // The destination keeps the start altitude of 7.
            GnssPosition east = GreatCircle.GetDestinationCoordinate(new Point3D(0, 0, 7), 90, 111319.49);
            Assert.Equal(1, east.Longitude, 6);
            Assert.Equal(0, east.Latitude, 9);
            Assert.Equal(7, east.SeaLevelAltitude);
            Point2D geodesic = GreatCircle.GetDestinationCoordinateGeodesic(new Point2D(0, 0), 90, 111319.49);
            Assert.Equal(1, geodesic.X, 6);

            // The point lies 0.01° north of the eastward line and gives a negative error. The next
            // line's point lies south of it and gives a positive one. 0.01° of arc is about 1113.2
            // m.
            Assert.Equal(-1113.2, GreatCircle.GetCrossTrackError(new Point2D(0, 0), new Point2D(1, 0), new Point2D(0.5, 0.01)).Meters, 1);
            Assert.Equal(1113.2, GreatCircle.GetCrossTrackError(new Point2D(0, 0), new Point2D(1, 0), new Point2D(0.5, -0.01)).Meters, 1);
        }

        [Fact]
        public void WrapsLongitudesAndAngles()
        {
            // 179.9 plus one degree is 180.9, which wraps to -179.1.
            Assert.Equal(-179.1, GreatCircle.GetDestinationCoordinate(new Point2D(179.9, 0), 90, 1.0 / 360 * 2 * System.Math.PI * GreatCircle.EarthRadius).Longitude, 9);
            Assert.Equal(-179.1, GreatCircle.GetDestinationCoordinateGeodesic(new Point2D(179.9, 0), 90, 111319.49).X, 4);
            // The two points are one degree apart across the antimeridian, not 359 degrees.
            Assert.Equal(111319.49, GreatCircle.GetDistance(new Point2D(179.5, 0), new Point2D(-179.5, 0)).Meters, 2);
            // Each angle maps into [0, 360): -30 → 330, -400 + 720 → 320, -720 → 0, 725 - 720 → 5.
            Assert.Equal(new[] { 330.0, 320, 0, 5 }, new[] { -30.0, -400, -720, 725 }.Select(GreatCircle.NormalizeAngle));
            // 90 - 135 = -45, which normalises to 315.
            Assert.Equal(315, GreatCircle.BearingToCartesianAngle(135));
        }
    }
}
