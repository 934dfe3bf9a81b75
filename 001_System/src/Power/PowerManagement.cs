/*
 * Wraps native power calls: reading the system power state, resetting the idle timers to keep the
 * device awake, and requiring full power for the backlight. Each call logs through TraceLogger and
 * swallows every exception, so callers never see a failure.
 */
using System.Text;
using SELVEREN.Common;
using SELVEREN.CFX;
using NativeMethods = SELVEREN.CFX.NativeMethods;

namespace System.Power
{
    public static class PowerManagement
    {
        public static PowerState GetCurrentPowerState()
        {
            try
            {
                TraceLogger.WriteLine("Getting the current power state.");
                var stateFlags = new StringBuilder(1024);

                UInt32 flags;
                SELVEREN.Common.InteropHelper.FailOnError(
                    (int)NativeMethods.GetSystemPowerState(stateFlags, (UInt32)stateFlags.Capacity, out flags));

                // Keeps only bits 16 to 23 of the flags. Enum.ToObject accepts any value, so an
                // unlisted combination yields a PowerState that matches no named member.
                flags &= 0xFF0000;
                var state = (PowerState)Enum.ToObject(typeof(PowerState), flags);

                return state;
            }
            catch (Exception ex)
            {
                TraceLogger.WriteLine(String.Format("A failure occurred while getting the current power state: {0}", ex));

                // Any exception from the steps above ends here and is reported as Unknown instead
                // of being thrown.
                return PowerState.Unknown;
            }
        }

        public static void ResetIdleTimer()
        {
            try
            {
                TraceLogger.WriteLine("Resetting system idle timer.");
                // If this first reset throws, the second reset is skipped; both run only when the
                // first succeeds.
                NativeMethods.SystemIdleTimerReset();

                TraceLogger.WriteLine("Resetting sh idle timer.");
                NativeMethods.SHIdleTimerReset();
            }
            catch (Exception ex)
            {
                TraceLogger.WriteLine("A failure occurred while resetting the idle timer.");
                TraceLogger.WriteLine(ex);
            }
        }

        public static void SetBacklightOn()
        {
            try
            {
                TraceLogger.WriteLine("Forcing the backlight on.");
                NativeMethods.SetPowerRequirement(@"BKL1:", DevicePowerState.D0, 0x00000001, null, 0);
            }
            catch (Exception ex)
            {
                TraceLogger.WriteLine("A failure occurred while forcing the backlight on.");
                TraceLogger.WriteLine(ex);
            }
        }
    }
}
