/*
 * Bit flags for subscription features; each is a distinct bit, so several combine with OR and are
 * tested with AND, while None (0) means no features.
 */
using System;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    [Flags]
    public enum SubscriptionFeatures
    {
        None = 0x00,
        TwentyHertz = 0x01,
        EDif = 0x02,
        RtkRoverBaseRawOut = 0x04,
        RtkBaseRawOut = 0x08,
        RawOut = 0x10,
        L2 = 0x20,
        Glonass = 0x40
    }
}
