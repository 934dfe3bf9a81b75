/*
 * Steady clock: Now adds the TickCount milliseconds elapsed since type initialization to the wall
 * time read then, so 5000 ticks later gives StartTime plus five seconds.
 */
namespace System
{
    public struct MobileDateTime
    {
        private static readonly int StartTicks;
        private static readonly DateTime StartTime;

        static MobileDateTime()
        {
            StartTicks = Environment.TickCount;
            StartTime = System.DateTime.Now;
        }

        public static DateTime Now
        {
            get
            {
                return StartTime.AddMilliseconds(Environment.TickCount - StartTicks);
            }
        }
    }
}
