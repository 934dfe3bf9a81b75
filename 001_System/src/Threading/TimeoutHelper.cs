/*
 * Computes how much of a millisecond timeout is left. It uses unsigned tick counts so that the
 * subtraction stays correct when TickCount wraps around.
 */
namespace System.Threading
{
    internal static class TimeoutHelper
    {
        public static UInt32 GetTime()
        {
            return (UInt32)Environment.TickCount;
        }

        public static int UpdateTimeOut(UInt32 startTime, int originalWaitMillisecondsTimeout)
        {
            // The timeout has already expired if the elapsed time is equal to or greater
            // than the total specified timeout, so we return zero in this case. This also
            // avoids problems related to 32-bit arithmetic overflow/underflow.
            UInt32 elapsedMilliseconds = GetTime() - startTime;
            if (elapsedMilliseconds > Int32.MaxValue)
            {
                // The elapsed time is too large, hence the remaining time is 
                // nonpositive for sure:
                return 0;
            }

            // Example: with start 1000, now 1500 and timeout 2000, elapsed is 500 and 1500
            // remains. A timeout of 400 gives -100, which is returned as 0.
            var remainingTime = originalWaitMillisecondsTimeout - (int)elapsedMilliseconds;
            return remainingTime <= 0 ? 0 : remainingTime;
        }
    }
}
