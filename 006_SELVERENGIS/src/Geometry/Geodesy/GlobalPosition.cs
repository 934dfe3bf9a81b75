/*
 * Coordinates on the ellipsoid with an elevation above it in meters.
 */
using System;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    [Serializable]
    public struct GlobalPosition
    {
        public GlobalPosition(GlobalCoordinates coordinates, double elevation)
        {
            Coordinates = coordinates;
            Elevation = elevation;
        }

        public GlobalCoordinates Coordinates { get; private set; }

        public double Elevation { get; private set; }
    }
}
