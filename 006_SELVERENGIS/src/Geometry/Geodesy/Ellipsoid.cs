/*
 * A reference ellipsoid given by its semi-major axis in meters and its flattening.
 */
using System;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    [Serializable]
    public class Ellipsoid
    {
        public static readonly Ellipsoid WGS84 = new Ellipsoid(6378137.0, 1 / 298.257223563);

        public Ellipsoid(double semiMajorAxis, double flattening)
        {
            SemiMajorAxis = semiMajorAxis;
            Flattening = flattening;
        }

        public double SemiMajorAxis { get; private set; }

        public double Flattening { get; private set; }

        public double SemiMinorAxis
        {
            get { return SemiMajorAxis * (1 - Flattening); }
        }
    }
}
