/*
 * Power states as single bits 16 through 23, so they combine with bitwise or; All is their union,
 * 0xFF0000.
 */
namespace System.Power
{
    public enum PowerState : uint
    {
        Unknown = 0,
        On = 65536U,
        Off = 131072U,
        Critical = 262144U,
        Boot = 524288U,
        Idle = 1048576U,
        Suspend = 2097152U,
        Unattended = 4194304U,
        Reset = 8388608U,
        All = 16711680U
    }
}
