/*
 * Turns a failed native call's return value into a Win32Exception that carries the last Win32
 * error code. The int overload treats any nonzero value as failure, the bool overload treats false
 * as failure, and the IntPtr overload treats a null pointer as failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SELVEREN.Common
{
    public static class InteropHelper {
		public static void FailOnError (int returnValue)
		{
			if (returnValue != 0)
				throw new Win32Exception (Marshal.GetLastWin32Error());
		}
		public static void FailOnError (bool returnValue)
		{
			if (!returnValue)
				throw new Win32Exception (Marshal.GetLastWin32Error());
		}
		public static void FailOnError (IntPtr returnValue)
		{
			if (returnValue == IntPtr.Zero)
				throw new Win32Exception (Marshal.GetLastWin32Error());
		}  
    }
}
