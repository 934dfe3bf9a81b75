/*
 * The structs, enums and callback that the coredll, toolhelp and gdiplus declarations in
 * NativeMethods marshal. Layouts and values follow the Windows CE and GDI+ headers.
 */
namespace SELVEREN.CFX
{
  using global::System;
  using global::System.Runtime.InteropServices;
  using global::System.Runtime.InteropServices.ComTypes;

  /// <summary>
  /// Plain codes, not flags: pass exactly one value.
  /// </summary>
  internal enum EventFlags : uint
  {
    EVENT_PULSE = 1,
    EVENT_RESET = 2,
    EVENT_SET = 3
  }

  /// <summary>
  /// Input to GDI+ startup; the bool fields marshal as 4-byte Win32 BOOLs by default, which keeps
  /// the layout matching the native struct.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct StartupInput
  {
    public int GdiplusVersion;
    public IntPtr DebugEventCallback;
    public bool SuppressBackgroundThread;
    public bool SuppressExternalCodecs;
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct StartupOutput
  {
    public IntPtr NotificationHook;
    public IntPtr NotificationUnhook;
  }

  [Flags]
  internal enum SIPFFLAGS : uint
  {
    SIPF_OFF = 0,
    SIPF_ON = 1,
    SIPF_DOCKED = 2,
    SIPF_LOCKED = 4
  }

  internal enum SipShowIMFlags : uint
  {
    SIPF_OFF = 0,
    SIPF_ON = 1
  }

  /// <summary>
  /// cbSize must hold the marshalled size of this struct before the native call, as the Windows
  /// size-prefixed struct convention requires.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SIPINFO
  {
    public uint cbSize;
    public SIPFFLAGS fdwFlags;
    public RECT rcVisibleDesktop;
    public RECT rcSipRect;
    public uint dwImDataSize;
    public IntPtr pvImData;
  }

  /// <summary>
  /// A delegate handed to native code as a callback must stay referenced by managed code for as
  /// long as native code may call it, or the garbage collector can reclaim it.
  /// </summary>
  internal delegate int SipEnumIMProc(IntPtr pIMInfo);

  internal enum ProcessorArchitecture : ushort
  {
    PROCESSOR_ARCHITECTURE_INTEL = 0,
    PROCESSOR_ARCHITECTURE_MIPS = 1,
    PROCESSOR_ARCHITECTURE_SHX = 4,
    PROCESSOR_ARCHITECTURE_ARM = 5
  }

  [StructLayout(LayoutKind.Sequential)]
  internal struct SYSTEM_INFO
  {
    /// <summary>
    /// ushort to match the 16-bit native field; an unlisted architecture still marshals, just
    /// without a named value.
    /// </summary>
    public ProcessorArchitecture wProcessorArch;
    public ushort wReserved;
    public uint dwPageSize;
    public IntPtr lpMinimumApplicationAddress;
    public IntPtr lpMaximumApplicationAddress;
    /// <summary>
    /// Pointer-sized, so its width follows the process bitness.
    /// </summary>
    public IntPtr dwActiveProcessorMask;
    public uint dwNumberOfProcessors;
    public uint dwProcessorType;
    public uint dwAllocationGranularity;
    public ushort wProcessorLevel;
    public ushort wProcessorRevision;
  }

  /// <summary>
  /// Set dwSize to the marshalled size before the first snapshot call; szExeFile is stored inline
  /// as 260 UTF-16 characters, that is 520 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct PROCESSENTRY32
  {
    public uint dwSize;
    public uint cntUsage;
    public uint th32ProcessID;
    public uint th32DefaultHeapID;
    public uint th32ModuleID;
    public uint cntThreads;
    public uint th32ParentProcessID;
    public int pcPriClassBase;
    public uint dwFlags;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string szExeFile;
    public uint th32MemoryBase;
    public uint th32AccessKey;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct MODULEENTRY32
  {
    public uint dwSize;
    public uint th32ModuleID;
    public uint th32ProcessID;
    public uint GlblcntUsage;
    public uint ProccntUsage;
    public IntPtr modBaseAddr;
    public uint modBaseSize;
    public IntPtr hModule;
    /// <summary>
    /// Inline strings: szModule takes 256 UTF-16 characters (512 bytes) and szExePath 260 (520
    /// bytes), so the struct size depends on both SizeConst values.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szModule;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string szExePath;
    public uint dwFlags;
  }

  /// <summary>
  /// Flags combine by OR, for example TH32CS_SNAPPROCESS | TH32CS_SNAPNOHEAPS gives 0x40000002.
  /// </summary>
  [Flags]
  internal enum ToolHelpSnapshotOptions : uint
  {
    TH32CS_SNAPHEAPLIST = 0x1,
    TH32CS_SNAPPROCESS = 0x2,
    TH32CS_SNAPTHREAD = 0x4,
    TH32CS_SNAPMODULE = 0x8,
    TH32CS_SNAPNOHEAPS = 0x40000000,
    TH32CS_GETALLMODS = 0x80000000
  }

  /// <summary>
  /// Combined by OR to choose which registry changes a notification waits for.
  /// </summary>
  [Flags]
  internal enum RegNotifyFilter : uint
  {
    REG_NOTIFY_CHANGE_NAME = 0x1,
    REG_NOTIFY_CHANGE_ATTRIBUTES = 0x2,
    REG_NOTIFY_CHANGE_LAST_SET = 0x4,
    REG_NOTIFY_CHANGE_SECURITY = 0x8,
    FILE_NOTIFY_CHANGE_CEGETINFO = 0x80000000
  }

  internal enum SystemMetric
  {
    SM_CYMENU = 15
  }

  internal enum GetWindowFlags
  {
    GW_HWNDFIRST = 0,
    GW_HWNDLAST = 1,
    GW_HWNDNEXT = 2,
    GW_HWNDPREV = 3,
    GW_OWNER = 4,
    GW_CHILD = 5
  }

  internal enum ShowWindowFlags
  {
    SW_HIDE = 0,
    SW_SHOW = 5
  }
}
