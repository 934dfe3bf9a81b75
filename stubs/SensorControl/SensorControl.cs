/*
 * Stand-in for the device's native sensor driver (\Windows\jssensor.dll), which this platform lacks: it
 * holds the process-wide magnetic declination, and has no listener to remove.
 */
namespace SELVEREN.Sensors
{
    internal static class SensorControl
    {
        public static double MagneticDeclination { get; set; }

        public static void RemoveListener()
        {
        }
    }
}
