using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.GnssNav.Core;
using SELVEREN.GnssNav.Core.Settings;

namespace SELVEREN.GIS.Positioning
{
    /// <summary>
    /// Extension methods for the GnssPosition class.
    /// </summary>
    public static class GnssPositionExtensions
    {
        /// <summary>
        /// Attempts to calculate the Estimated Position Errors for the current GNSS settings.
        /// </summary>
        /// <param name="position">The position for which we are calculating the EPE.</param>
        /// <returns>
        /// True if we were able to successfully calculate the error values, otherwise false.
        /// </returns>
        public static bool TryCalculateEstimatedErrors(this GnssPosition position)
        {
            if (position.Accuracy == null)
            {
                App.Logger.Warn("Accuracy must be set in order to calculate estimated errors");
                return false;
            }
            GnssErrorSourceSettings settings;
            double epeSigma;
            if (AppSettings.Default.GnssSettings.GnssUereSettings.TryGetValue(position.FixQuality, out settings)
                && AppSettings.Default.GnssSettings.GnssEpeSigma.TryGetValue(position.FixQuality, out epeSigma))
            {
                position.Accuracy.CalculateEstimatedErrors(settings, epeSigma);
                return true;
            }
            return false;
        }
    }
}
