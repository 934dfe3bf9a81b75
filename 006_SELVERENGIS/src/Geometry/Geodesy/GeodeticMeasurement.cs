/*
 * The result of a geodetic measurement between two positions: the distance along the ellipsoid and
 * the change in elevation, which together give the straight point-to-point distance.
 */
using System;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    [Serializable]
    public class GeodeticMeasurement
    {
        public GeodeticMeasurement(double ellipsoidalDistance, double elevationChange)
        {
            EllipsoidalDistance = ellipsoidalDistance;
            ElevationChange = elevationChange;
        }

        public double EllipsoidalDistance { get; private set; }

        public double ElevationChange { get; private set; }

        public double PointToPointDistance
        {
            get { return Math.Sqrt(EllipsoidalDistance * EllipsoidalDistance + ElevationChange * ElevationChange); }
        }
    }
}
