/*
 * Downgraded rates whose values equal their rate in hertz: 1, 2 and 5.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum DowngradedFeatures
    {
        OneHz = 1,
        TwoHz = 2,
        FiveHz = 5
    }
}
