/*
 * Receiver environments numbered from 1, so the zero default matches no member.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum ReceiverEnvironment
    {
        OpenSky = 1,
        Forest = 2,
        Fast = 3,
        Custom = 4
    }
}
