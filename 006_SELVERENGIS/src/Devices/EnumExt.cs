/*
 * Flag test on enum values.
 */
namespace SELVEREN.GIS
{
    using System;

    public static class EnumExt
    {
        public static bool HasFlag(Enum value, Enum flag)
        {
            return value.HasFlag(flag);
        }
    }
}
