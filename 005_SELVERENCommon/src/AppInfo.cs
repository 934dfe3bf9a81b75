/*
 * Interop declarations for native desktop Windows and Windows CE calls, together with the enums
 * and structs they marshal. BlendFunction and its byte enums build the AlphaBlend argument.
 * MsgQOptions and the queue entry points serve power notifications, DevicePowerState feeds
 * SetPowerRequirement, and InternetConnectionState receives the flags from
 * InternetGetConnectedState. Each DLL is resolved only when one of its members is first called.
 */
namespace SELVEREN.Common
{
    using System;
    using System.Runtime.InteropServices;
    using SELVEREN.Common.Core;
    using SELVEREN.Common.IO.Ports;
    using SELVEREN.Common.Logging;
	using SELVEREN.Common.Core.Units;

    internal enum AlphaFormat : byte
	{
        /// <summary>
        /// Set in BlendFunction.AlphaFormat when the source bitmap carries per-pixel alpha.
        /// </summary>
        AC_SRC_ALPHA = 1
    }

    internal enum BlendFlags: byte
	{
        Zero = 0
    }

    /// <summary>
    /// Field order and byte size match the native BLENDFUNCTION layout that AlphaBlend takes by
    /// value, so reordering or widening a field breaks the call.
    /// </summary>
    internal struct BlendFunction
	{
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
    }

    internal enum BlendOperation: byte
	{
        /// <summary>
        /// Written into BlendFunction.BlendOp; AlphaBlend accepts only this operation.
        /// </summary>
        AC_SRC_OVER = 0x00
    }

    /// <summary>
    /// The type of build for an application.
    /// </summary>
    public enum BuildType
	{
        /// <summary>
        /// Development build.
        /// </summary>
        Development = 0,
        /// <summary>
        /// Alpha build (for internal user).
        /// </summary>
        Alpha = 1,
        /// <summary>
        /// Beta test build (for external users).
        /// </summary>
        Beta = 2,
        /// <summary>
        /// Retail build (for external users).
        /// </summary>
        Release = 3,
    }

    /// <summary>
    /// SetPowerRequirement marshals this as U4, so Unspecified (-1) reaches native code as
    /// 0xFFFFFFFF.
    /// </summary>
    internal enum DevicePowerState : int
	{
        Unspecified = -1,        // Device is in unspecified state
        D0 = 0,                // Full On: full power, full functionality
        D1,                    // Low Power On: fully functional at low power/performance
        D2,                    // Standby: partially powered with automatic wake
        D3,                    // Sleep: partially powered with device initiated wake
        D4,                    // Off: unpowered
    }

	public enum Endianness
	{
		BigEndian,
		LittleEndian
	}

    /// <summary>
    /// The values are bit flags that combine, so a LAN connection through a proxy reports 0x2 | 0x4
    /// = 0x6. Test individual bits with &amp; rather than equality.
    /// </summary>
    [Flags]
    internal enum InternetConnectionState : int
	{
        INTERNET_CONNECTION_MODEM = 0x1,
        INTERNET_CONNECTION_LAN = 0x2,
        INTERNET_CONNECTION_PROXY = 0x4,
        INTERNET_RAS_INSTALLED = 0x10,
        INTERNET_CONNECTION_OFFLINE = 0x20,
        INTERNET_CONNECTION_CONFIGURED = 0x40
    }

    /// <summary>
    /// The layout mirrors the native message-queue options, and dwSize must hold the struct size
    /// before CreateMsgQueue. The bool field marshals as a four-byte BOOL.
    /// </summary>
    internal struct MsgQOptions
	{
        public uint dwSize;
        public uint dwFlags;
        public uint dwMaxMessages;
        public uint cbMaxMessage;
        public bool bReadAccess;
    }

    /// <summary>
    /// kernel32 and WININET are desktop DLLs, while coredll and aygshell belong to Windows CE. A
    /// call made on the other platform fails with DllNotFoundException or
    /// EntryPointNotFoundException.
    /// </summary>
    internal static class NativeMethods
	{
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        internal static extern bool GetVolumeInformation(
           String pathName,
           System.Text.StringBuilder volumeNameBuffer,
           UInt32 volumeNameSize,
           ref UInt32 volumeSerialNumber,
           ref UInt32 maximumComponentLength,
           ref UInt32 fileSystemFlags,
           System.Text.StringBuilder fileSystemNameBuffer,
           UInt32 fileSystemNameSize);

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wceinet/html/wce50lrfinternetgetconnectedstate.asp
        [DllImport("WININET", CharSet = CharSet.Auto)]
        internal static extern bool InternetGetConnectedState(
            ref InternetConnectionState lpdwFlags,
            Int32 dwReserved);

        /// <summary>
        /// Resets the system idle timer so the device does not suspend during activity.
        /// SHIdleTimerReset does the same for the shell's timer.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset")]
        internal static extern void SystemIdleTimerReset();

        [DllImport("coredll.dll", EntryPoint = "SetPowerRequirement", SetLastError = true)]
        internal static extern int SetPowerRequirement(
            [In, MarshalAs(UnmanagedType.BStr)] string DeviceName,
            [In, MarshalAs(UnmanagedType.U4)] DevicePowerState State,
            [In, MarshalAs(UnmanagedType.U4)] uint dwDeviceFlags,
            [In, MarshalAs(UnmanagedType.BStr)] string Name,
            [In, MarshalAs(UnmanagedType.U8)] ulong Reserved);

        /// <summary>
        /// Power notifications follow a fixed order. CreateMsgQueue comes first, then
        /// RequestPowerNotifications on that queue, then WaitForSingleObject and ReadMsgQueue to
        /// receive messages. StopPowerNotifications and CloseMsgQueue release both handles at the
        /// end.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateMsgQueue")]
        internal static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);
        [DllImport("coredll.dll", EntryPoint = "RequestPowerNotifications")]
        internal static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);
        [DllImport("coredll.dll", EntryPoint = "StopPowerNotifications")]
        internal static extern uint StopPowerNotifications(IntPtr handle);

        [DllImport("coredll.dll", EntryPoint = "GetSystemPowerState")]
        internal static extern UInt32 GetSystemPowerState(
            [Out, MarshalAs(UnmanagedType.LPTStr, SizeParamIndex = 1)] System.Text.StringBuilder pBuffer,
            [In, MarshalAs(UnmanagedType.U4)] uint Length,
            [Out, MarshalAs(UnmanagedType.U4)] out uint pFlags);

        [DllImport("coredll.dll", EntryPoint = "CloseMsgQueue")]
        internal static extern bool CloseMsgQueue(IntPtr handle);

        [DllImport("coredll.dll", EntryPoint = "ReadMsgQueue")]
        internal static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, int dwTimeout, ref uint pdwFlags);

        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject")]
        internal static extern UInt32 WaitForSingleObject(IntPtr handle, int wait);

        [DllImport("aygshell.dll", EntryPoint = "SHIdleTimerReset", SetLastError = true)]
        internal static extern void SHIdleTimerReset();

        [DllImport("coredll.dll")]
        internal static extern int AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest,
            int cyDest, IntPtr hdcSource, int xSrc, int ySrc, int cxSrc, int cySrc,
            BlendFunction blendFunction);
    }

	/// <summary>
	/// Values for BlendFunction.SourceConstantAlpha: 0 makes the source fully transparent, and 255
	/// leaves only its per-pixel alpha in effect.
	/// </summary>
	internal enum SourceConstancAlpha : byte
	{
        Transparent = 0,
        Opaque = 255
    }
}
