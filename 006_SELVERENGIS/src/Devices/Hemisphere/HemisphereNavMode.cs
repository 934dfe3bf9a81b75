/*
 * Navigation mode codes 0 to 7, from no fix through 2D/3D fixes with or without differential to
 * RTK and manual.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum HemisphereNavMode
    {
        NoFix = 0x00,
        Fix2DNoDiff = 0x01,
        Fix3DNoDiff = 0x02,
        Fix2DDiff = 0x03,
        Fix3DDiff = 0x04,
        RtkFloat = 0x05,
        RtkFixed = 0x06,
        Manual = 0x07
    }
}
