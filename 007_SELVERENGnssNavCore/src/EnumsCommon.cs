/*
 * Shared enums for the GPS device connection kind and for ascending or descending sort orders.
 */
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.Common;


namespace SELVEREN.GnssNav.Core
{
    public enum GpsDeviceType
    {
        Internal,
        Serial,
        Bluetooth
    }


    public enum SortOrder
    {
        AzAscending,
        AzDescending,
        TimeAscending,
        TimeDescending
    }
}
