/*
 * Turns native return values into exceptions. Each overload treats one failure convention, a
 * non-zero int, false, or a null pointer, as failure and throws a Win32Exception built from the
 * last Win32 error code. It should therefore be called right after the native call, before another
 * call can change that code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SELVEREN.Common
{
    public static class InteropHelper
    {
        public static void FailOnError(int returnValue)
        {
            if (returnValue != 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void FailOnError(bool returnValue)
        {
            const bool success = true;

            if (returnValue != success)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void FailOnError(IntPtr returnValue)
        {
            var nullReturned = IntPtr.Zero;

            if (returnValue == nullReturned)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
