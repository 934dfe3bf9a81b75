/*
 * Wraps a native Win32 event handle as a WaitHandle. The handle either comes from CreateEvent or
 * is adopted from the caller, and Close closes it in both cases. Waits go straight to
 * WaitForSingleObject and WaitForMultipleObjects instead of the base class.
 */
namespace System.Threading
{
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.InteropServices;
	using SELVEREN.CFX;
	
	public class NativeWaitHandle : WaitHandle
	{
		private IntPtr _handle;
		
		public NativeWaitHandle(IntPtr handle)
		{
			_handle = handle;
		}
		public NativeWaitHandle(bool initialState, EventResetMode mode, string name)
		{
			// A zero handle means CreateEvent failed, and the last Win32 error is turned into a
			// Win32Exception.
			_handle = NativeMethods.CreateEvent(IntPtr.Zero, mode == EventResetMode.ManualReset, initialState, name);
			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		public NativeWaitHandle(bool initialState, EventResetMode mode)
		{
			_handle = NativeMethods.CreateEvent(IntPtr.Zero, mode == EventResetMode.ManualReset, initialState, IntPtr.Zero);
			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		public override IntPtr Handle
		{
			get { return _handle; }
			set { _handle = value; }
		}
		public override void Close()
		{
			if (_handle != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(_handle);
				_handle = IntPtr.Zero;
			}
		}
		public bool Set()
		{
			return NativeMethods.EventModify(_handle, EventFlags.EVENT_SET);
		}
		public bool Reset()
		{
			return NativeMethods.EventModify(_handle, EventFlags.EVENT_RESET);
		}
		public override bool WaitOne()
		{
			return WaitOne(-1);
		}
		/// <summary>
		/// The timeout is rounded up to whole milliseconds, so 1.2 ms waits 2 ms.
		/// </summary>
		public bool WaitOne(TimeSpan timeout)
		{
			return WaitOne((int)Math.Ceiling(timeout.TotalMilliseconds));
		}
		public bool WaitOne(int millisecondsTimeout)
		{
			// True only for WAIT_OBJECT_0 (0). A timeout or a failed wait returns false. -1 is
			// INFINITE.
			return NativeMethods.WaitForSingleObject(_handle, millisecondsTimeout) == 0;
		}
		public override bool WaitOne(int millisecondsTimeout, bool exitContext)
		{
			// exitContext is ignored.
			return WaitOne(millisecondsTimeout);
		}
		public static int WaitAny(NativeWaitHandle[] handles)
		{
			return WaitAny(handles, -1);
		}
		public static int WaitAny(NativeWaitHandle[] handles, TimeSpan timeout)
		{
			return WaitAny(handles, (int)Math.Ceiling(timeout.TotalMilliseconds));
		}
		/// <summary>
		/// Returns the raw wait result: for a signalled handle this is its index in handles;
		/// otherwise it is a code such as WAIT_TIMEOUT.
		/// </summary>
		public static int WaitAny(NativeWaitHandle[] handles, int timeout)
		{
			var nativeWaitHandles = handles.Select(h => h.Handle).ToArray();
			return NativeMethods.WaitForMultipleObjects(nativeWaitHandles.Length, nativeWaitHandles, false, timeout);
		}
		protected override void Dispose(bool explicitDisposing)
		{
			if (explicitDisposing)
			{
				Close();
			}
		}
	}
}
