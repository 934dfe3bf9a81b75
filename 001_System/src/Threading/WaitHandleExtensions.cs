/*
 * Adds a timeout-only WaitOne overload that forwards with exitContext set to false.
 */
namespace System.Threading
{
    public static class WaitHandleExtensions
    {
        public static bool WaitOne(this WaitHandle waitHandle, int millisecondsTimeout)
        {
            return waitHandle.WaitOne(millisecondsTimeout, false);
        }
    }
}
