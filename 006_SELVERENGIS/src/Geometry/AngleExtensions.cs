/*
 * Converts angles between degrees and radians.
 */
namespace SELVEREN.GIS.Geometry
{
    using System;

    /// <summary>
    /// Example: ToRadians turns 180 into Math.PI. Nothing wraps, so 540 gives 3π.
    /// </summary>
    public static class AngleExtensions
    {
        public static double ToRadians(this double degrees)
        {
            return degrees * Math.PI / 180;
        }

        public static double ToDegrees(this double radians)
        {
            // ToDegrees turns Math.PI back into 180.
            return radians * 180 / Math.PI;
        }
    }
}
