/*
 * Where navigation along a feature begins: front, back or closest point.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    public enum NavigationStartPoint
    {
        Front,

        Back,

        Closest
    }
}
