/*
 * Declares the platform invoke entry points this library calls on Windows CE: kernel,
 * synchronization, message queue, power, input panel and registry calls in coredll.dll, process
 * and module snapshots in toolhelp.dll, and the GDI+ flat API in gdiplus.dll. Most imports come in
 * create, use and release sets, and the caller owns each returned handle until it passes it to the
 * matching close or delete call. The managed helpers at the end build fixed pseudo-handles for the
 * current process and thread. They also read the current process and thread identifiers from a
 * kernel data page whose base address GetPUserKData picks from the processor architecture reported
 * by GetSystemInfo.
 */
namespace SELVEREN.CFX
{
  using global::System;
  using global::System.Drawing;
  using global::System.Drawing.Drawing2D;
  using global::System.Drawing.Imaging;
  using static global::System.MobileEnvironment;
  using global::System.Runtime.CompilerServices;
  using global::System.Runtime.InteropServices;
  using global::System.Runtime.InteropServices.ComTypes;
  using global::System.Text;
  using global::SELVEREN.Common;

  /// <summary>
  /// Holds only static members; the private constructor below stops anyone from creating an
  /// instance.
  /// </summary>
  internal class NativeMethods
  {
    /// <summary>
    /// Base addresses of the kernel data page read by GetCurrentProcessID and GetCurrentThreadID.
    /// GetPUserKData returns the ARM value when GetSystemInfo reports ARM, and the x86 value for
    /// every other architecture.
    /// </summary>
    private const uint PUserKDataARM = 0xFFFFC800;
    private const uint PUserKDataX86 = 0x00005800;
    /// <summary>
    /// Slot indices into the handle table that starts SYSHANDLE_OFFSET bytes into the kernel data
    /// page. Each slot is one 32-bit value, so the process slot is 2 * 4 = 8 bytes into the table.
    /// </summary>
    private const int SH_CURPROC = 2;
    private const int SH_CURTHREAD = 1;
    private const int SH_WIN32 = 0;
    /// <summary>
    /// Byte distance from the kernel data base address to the start of the handle table. The two ID
    /// readers add it before applying the slot offset.
    /// </summary>
    private const uint SYSHANDLE_OFFSET = 4;
    /// <summary>
    /// Added to a slot index to form a pseudo-handle: 64 + 2 = 66 for the current process and 64 +
    /// 1 = 65 for the current thread.
    /// </summary>
    private const int SYS_HANDLE_BASE = 64;

    /// <summary>
    /// Predefined registry root keys, typed as UIntPtr so they can be passed directly as the first
    /// argument of RegOpenKeyEx below.
    /// </summary>
    internal static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000);
    internal static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
    internal static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
    internal static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003);

    /// <summary>
    /// Returns a semaphore handle, or IntPtr.Zero on failure with the error kept for
    /// Marshal.GetLastWin32Error. The handle is released through ReleaseSemaphore and freed with
    /// CloseHandle.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern IntPtr CreateSemaphore(
      IntPtr lpSemaphoreAttributes, 
      int lInitialCount,
      int lMaximumCount, 
      string lpName);

    /// <summary>
    /// Adds lReleaseCount to the semaphore's count and writes the count it had before the call into
    /// previousCount.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool ReleaseSemaphore(
      IntPtr handle,
      int lReleaseCount, 
      out int previousCount);

    /// <summary>
    /// Fills SYSTEM_INFO. GetPUserKData calls it each time it runs, only to read the processor
    /// architecture.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern void GetSystemInfo(out SYSTEM_INFO lpSystemInfo);

    /// <summary>
    /// Waits on every handle in the array or on any one of them, as chosen by waitAll. The count
    /// must not exceed the array length, because the native side reads count entries.
    /// </summary>
    [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
    public static extern int WaitForMultipleObjects(
      Int32 count,
      IntPtr[] handle,
      bool waitAll,
      Int32 milliseconds);

    /// <summary>
    /// Blends a region of the source device context onto the destination. The BlendFunction struct
    /// is passed by value, as the native signature expects.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern int AlphaBlend(
      IntPtr hdcDest,
      int xDest,
      int yDest,
      int cxDest,
      int cyDest,
      IntPtr hdcSource,
      int xSrc,
      int ySrc,
      int cxSrc,
      int cySrc,
      BlendFunction blendFunction);

    /// <summary>
    /// Ends a registry change watch that was started with CeFindFirstRegChange.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int CeFindCloseRegChange(IntPtr hChangeHandle);

    /// <summary>
    /// Starts watching hKey, and its subtree when bWatchSubTree is set, for the changes selected by
    /// the filter. The returned handle can be waited on, then re-armed with CeFindNextRegChange
    /// after each signal, and it must finally be passed to CeFindCloseRegChange.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern IntPtr CeFindFirstRegChange(
      IntPtr hKey, 
      [MarshalAs(UnmanagedType.Bool)]bool bWatchSubTree,
      RegNotifyFilter dwNotifyFilter);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int CeFindNextRegChange(IntPtr hChangeHandle);

    /// <summary>
    /// Copies details of pending registry changes into the caller's unmanaged buffer of
    /// nBufferLength bytes. It reports the bytes written and the bytes still available, so a caller
    /// can grow the buffer and retry.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int CeRegGetNotificationInfo(
      IntPtr hChangeHandle,
      uint dwFlags,
      IntPtr lpBuffer,
      uint nBufferLength,
      out uint lpBytesReturned,
      out uint lpBytesAvailable);

    /// <summary>
    /// Frees kernel handles such as the semaphores, mutexes and events created here. Snapshots,
    /// message queues and registry watches have their own close calls.
    /// </summary>
    [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CloseHandle(IntPtr hObject);

    /// <summary>
    /// Closes a queue from CreateMsgQueue. Power notifications that use the queue should be stopped
    /// first with StopPowerNotifications.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern bool CloseMsgQueue(IntPtr handle);

    /// <summary>
    /// Frees a snapshot taken by CreateToolhelp32Snapshot once the First and Next enumeration is
    /// done.
    /// </summary>
    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CloseToolhelp32Snapshot(IntPtr hSnapshot);

    /// <summary>
    /// Creates a point-to-point message queue configured by MsgQOptions. The handle is read with
    /// ReadMsgQueue, can be handed to RequestPowerNotifications, and is closed with CloseMsgQueue.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

    /// <summary>
    /// Captures the processes or modules selected by dwFlags, the latter for th32ProcessID. Walk it
    /// with Process32First or Module32First followed by the Next call, and set the entry's size
    /// field before the First call, as the Toolhelp API expects.
    /// </summary>
    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateToolhelp32Snapshot(
      ToolHelpSnapshotOptions dwFlags,
      uint th32ProcessID);

    /// <summary>
    /// Sends a message taken by GetMessage or PeekMessage to its window procedure. In a message
    /// loop it follows TranslateMessage.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern IntPtr DispatchMessage([In] ref NativeMessage lpmsg);

    /// <summary>
    /// Blocks until a message arrives and returns false when it takes the quit message posted by
    /// PostQuitMessage, which ends a message loop.
    /// </summary>
    [DllImport("coredll.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    /// <summary>
    /// Writes the module's path into lpFilename. nSize should equal the builder's capacity, because
    /// the native side writes up to that many characters and returns the length.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int GetModuleFileName(
      IntPtr hModule,
      StringBuilder lpFilename,
      int nSize);

    /// <summary>
    /// Writes the current power state name into a builder of Length characters and returns its
    /// flags through pFlags.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern uint GetSystemPowerState(StringBuilder pBuffer, uint Length, out uint pFlags);

    /// <summary>
    /// Imported from kernel32.dll rather than coredll.dll. Both name buffers are StringBuilders
    /// whose sizes are passed as the matching size arguments, and the ref values are filled in on
    /// return.
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern bool GetVolumeInformation(
                        string pathName,    // address of root directory of the file system
                        StringBuilder volumeNameBuffer,   // address of name of the volume
                        uint volumeNameSize,   // length of lpVolumeNameBuffer
                        ref uint volumeSerialNumber,   // address of volume serial number
                        ref uint maximumComponentLength,   // address of system's maximum
                                                       // filename length
                        ref uint fileSystemFlags,   // address of file system flags
                        StringBuilder fileSystemNameBuffer,  
                        uint fileSystemNameSize   // length of file system name buffer
                        );

    /// <summary>
    /// Reads the first module of a snapshot. Module32Next then advances through the rest using the
    /// same entry, and it returns false once no modules remain.
    /// </summary>
    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool Module32First(IntPtr hSnapshot, ref MODULEENTRY32 lpme);

    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool Module32Next(IntPtr hSnapshot, ref MODULEENTRY32 lpme);

    /// <summary>
    /// Unlike GetMessage, returns at once with false when no message is waiting. wRemoveMsg decides
    /// whether the message found is removed from the queue.
    /// </summary>
    [DllImport("coredll.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool PeekMessage(
      out NativeMessage lpMsg, 
      IntPtr hWnd, 
      uint wMsgFilterMin, 
      uint wMsgFilterMax, 
      uint wRemoveMsg);

    /// <summary>
    /// Posts a quit message, so the next GetMessage on this thread returns false with nExitCode.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern void PostQuitMessage(int nExitCode);

    /// <summary>
    /// Reads the first process of a snapshot into the entry. Process32Next reuses the same entry
    /// and returns false after the last process.
    /// </summary>
    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool Process32First(IntPtr hSnapshot, [In, Out] ref PROCESSENTRY32 lppe);

    [DllImport("toolhelp.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool Process32Next(IntPtr hSnapshot, [In, Out] ref PROCESSENTRY32 lppe);

    /// <summary>
    /// Copies one message into lpBuffer, waiting up to dwTimeout milliseconds. lpNumRead receives
    /// the byte count and pdwFlags the message flags.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern bool ReadMsgQueue(
        IntPtr hMsgQ,
        byte[] lpBuffer,
        uint cbBufSize,
        ref uint lpNumRead,
        int dwTimeout,
        ref uint pdwFlags);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int RegCloseKey(IntPtr hKey);

    /// <summary>
    /// Opens lpSubKey under one of the root keys above. The handle written to phkResult must be
    /// closed with RegCloseKey, and it can also be passed to CeFindFirstRegChange.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern bool ReleaseMutex(IntPtr hMutex);

    /// <summary>
    /// Routes the power events chosen by Flags into the queue hMsgQ as messages. The returned
    /// handle is later passed to StopPowerNotifications.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);

    /// <summary>
    /// Writes the path of the requested folder into lpszPath, and creates the folder first when
    /// fCreate is true.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, SpecialMobileFolder nFolder, [MarshalAs(UnmanagedType.Bool)] bool fCreate);

    [DllImport("aygshell.dll", SetLastError = true)]
    internal static extern void SHIdleTimerReset();

    /// <summary>
    /// Holds a device at a minimum power state. The returned value identifies the requirement for
    /// the matching release call.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int SetPowerRequirement(string DeviceName, DevicePowerState State, uint dwDeviceFlags, string Name, ulong Reserved);

    /// <summary>
    /// Fills SIPINFO for the input panel. The struct is passed by ref, so its size field can be set
    /// before the call.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool SipGetInfo(ref SIPINFO sipInfo);

    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool SipShowIM(uint dwFlag);

    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool SipGetCurrentIM(out Guid clsid);

    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool SipSetCurrentIM(ref Guid clsid);

    /// <summary>
    /// Calls the delegate once for each input method. The delegate must stay referenced until
    /// SipEnumIM returns.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int SipEnumIM([MarshalAs(UnmanagedType.FunctionPtr)] SipEnumIMProc pEnumIMProc);

    /// <summary>
    /// Ends notifications started by RequestPowerNotifications.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern uint StopPowerNotifications(IntPtr handle);

    [DllImport("coredll.dll")]
    internal static extern void SystemIdleTimerReset();

    [DllImport("coredll.dll")]
    internal static extern IntPtr TranslateMessage([In] ref NativeMessage lpmsg);

    /// <summary>
    /// Two overloads differ only in the timeout type and in SetLastError. Passing an int selects
    /// this one, so Marshal.GetLastWin32Error is not kept after it.
    /// </summary>
    [DllImport("coredll.dll")]
    internal static extern uint WaitForSingleObject(IntPtr handle, int wait);

    /// <summary>
    /// The uint overload keeps the last error for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int GetSystemMetrics(SystemMetric nIndex);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern IntPtr FindWindow(string caption, string className);

    [DllImport("coredll.dll")]
    internal static extern IntPtr GetWindow(IntPtr hWnd, GetWindowFlags uCmd);

    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern bool ShowWindow(IntPtr hwnd, ShowWindowFlags state);

    /// <summary>
    /// Pass IntPtr.Zero as lpName for an unnamed event. The other overload takes a string name,
    /// marshalled as a BSTR.
    /// </summary>
    [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateEvent(
      IntPtr lpEventAttributes, 
      [MarshalAs(UnmanagedType.Bool)] bool bManualReset, 
      [MarshalAs(UnmanagedType.Bool)] bool InitialState, 
      IntPtr lpName);

    /// <summary>
    /// The name is marshalled as a BSTR, whose pointer refers to the wide character data, so a
    /// named event can be created or opened.
    /// </summary>
    [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr CreateEvent(
      IntPtr lpEventAttributes, 
      [MarshalAs(UnmanagedType.Bool)] bool bManualReset, 
      [MarshalAs(UnmanagedType.Bool)] bool InitialState, 
      [MarshalAs(UnmanagedType.BStr)] string lpName);

    /// <summary>
    /// Sets, resets or pulses an event, depending on EventFlags, which is sent as an unsigned
    /// 32-bit value.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EventModify(
      IntPtr hEvent, 
      [MarshalAs(UnmanagedType.U4), In] EventFlags dEvent);

    /// <summary>
    /// Must succeed before any Gdip call below. The token it returns is the only argument
    /// GdiplusShutdown takes, so it has to be kept until shutdown.
    /// </summary>
    [DllImport("gdiplus.dll", CharSet = CharSet.Unicode)]
    internal static extern GraphicsStatus GdiplusStartup(
      out IntPtr token,
      ref StartupInput input,
      out StartupOutput output);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern void GdiplusShutdown(
      IntPtr token);

    /// <summary>
    /// Creates a pen from an ARGB color and a width in the given unit. Every object created by the
    /// Gdip calls in this class has a matching delete or dispose call here, GdipDeletePen in this
    /// case, and each call reports failure through GraphicsStatus rather than by throwing.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreatePen1(
      int color,
      float width,
      GraphicsUnitPlus unit,
      out IntPtr pen);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeletePen(
      IntPtr pen);

    /// <summary>
    /// Wraps an existing device context. The graphics handle must be freed with GdipDeleteGraphics,
    /// and the device context itself is left to the caller.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateFromHDC(
      IntPtr hdc,
      out IntPtr graphics);

    /// <summary>
    /// Lends the graphics object's device context. It has to be returned with GdipReleaseDC before
    /// the graphics object is used again.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetDC(
      IntPtr graphics,
      out IntPtr hdc);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipReleaseDC(
      IntPtr graphics,
      IntPtr hdc);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetSmoothingMode(
      IntPtr graphics,
      out SmoothingMode smootingMode);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipSetSmoothingMode(
      IntPtr graphics,
      SmoothingMode smootingMode);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawEllipseI(
      IntPtr graphics,
      IntPtr pen,
      int x,
      int y,
      int width,
      int height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawEllipse(
      IntPtr graphics,
      IntPtr pen,
      float x,
      float y,
      float width,
      float height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawLinesI(
      IntPtr graphics,
      IntPtr pen,
      Point[] points,
      int count);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawLineI(
      IntPtr graphics,
      IntPtr pen,
      int x1,
      int y1,
      int x2,
      int y2);
    
    /// <summary>
    /// Creates an empty path that the GdipAddPath calls grow. It is then drawn with GdipDrawPath or
    /// filled with GdipFillPath, and freed with GdipDeletePath.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreatePath(
      FillMode fillMode,
      out IntPtr path);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeletePath(
      IntPtr path);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathEllipse(
      IntPtr path,
      float x,
      float y,
      float width,
      float height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathEllipseI(
      IntPtr path,
      int x,
      int y,
      int width,
      int height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathLine(
      IntPtr path,
      float x1,
      float y1,
      float x2,
      float y2);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathLine2(
      IntPtr path,
      PointF[] points,
      int count);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathPolygon(
      IntPtr path,
      PointF[] points,
      int count);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathRectangle(
      IntPtr path,
      float x,
      float y,
      float width,
      float height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipAddPathRectangleI(
      IntPtr path,
      int x,
      int y,
      int width,
      int height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawPath(
      IntPtr graphics,
      IntPtr pen,
      IntPtr path);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipFillPath(
      IntPtr graphics,
      IntPtr brush,
      IntPtr path);

    /// <summary>
    /// Creates a brush for GdipFillPath, GdipFillRectangle and GdipDrawString, later freed with
    /// GdipDeleteBrush.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateSolidFill(
      int argb,
      out IntPtr brush);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeleteBrush(
      IntPtr brush);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCloneBrush(
      IntPtr brush,
      out IntPtr cloneBrush);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateFont(
      IntPtr fontFamily,
      float emSize,
      FontStyle style,
      GraphicsUnitPlus unit,
      out IntPtr font);

    /// <summary>
    /// Draws the first length characters of the string inside layoutRectangle. In the GDI+ flat
    /// API, a length of -1 means the string is read up to its terminating null.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawString(
      IntPtr graphics,
      [MarshalAs(UnmanagedType.LPWStr)]    
      string format,
      int length,
      IntPtr font,
      ref RectangleF layoutRectangle,
      IntPtr stringFormat,
      IntPtr brush);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeleteFont(
      IntPtr font);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeleteGraphics(
      IntPtr graphics);

    /// <summary>
    /// Creates an identity matrix. GdipGetWorldTransform writes into a matrix that already exists
    /// rather than returning a new one, so a matrix from here is needed first.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateMatrix(
      out IntPtr matrix);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateMatrix2(
      float m11,
      float m12,
      float m21,
      float m22,
      float dx,
      float dy,
      out IntPtr matrix);

    /// <summary>
    /// Builds the transform that maps the rectangle onto the parallelogram given by three
    /// destination points.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateMatrix3(
      ref RectangleF rect,
      PointF[] dstplg,
      out IntPtr matrix);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateMatrix3I(
      ref Rectangle rect,
      Point[] dstplg,
      out IntPtr matrix);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCloneMatrix(
      IntPtr matrix,
      out IntPtr cloneMatrix);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDeleteMatrix(
      IntPtr matrix);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipSetWorldTransform(
      IntPtr graphics,
      IntPtr matrix);

    /// <summary>
    /// Copies the current world transform into the caller's matrix, which must come from one of the
    /// GdipCreateMatrix calls.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetWorldTransform(
      IntPtr graphics,
      IntPtr matrix);

    /// <summary>
    /// Loads an image file into an image handle that must be freed with GdipDisposeImage. Its size
    /// can be read through GdipGetImageWidth and GdipGetImageHeight.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipLoadImageFromFile(
      string filename,
      out IntPtr image);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipLoadImageFromStream(
      IStream stream,
      out IntPtr image);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetImageWidth(
      IntPtr image,
      out uint width);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetImageHeight(
      IntPtr image,
      out uint height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCloneImage(
      IntPtr image,
      out IntPtr cloneImage);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDisposeImage(
      IntPtr image);

    /// <summary>
    /// Wraps pixel memory at scan0, with stride bytes between the starts of rows, as a bitmap in
    /// the given pixel format.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipCreateBitmapFromScan0(
      int width,
      int height,
      int stride,
      PixelFormat format,
      IntPtr scan0,
      out IntPtr bitmap);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawImage(
      IntPtr graphics,
      IntPtr image,
      float x,
      float y);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawImageI(
      IntPtr graphics,
      IntPtr image,
      int x,
      int y);
    
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawImageRect(
      IntPtr graphics,
      IntPtr image,
      float x,
      float y,
      float width,
      float height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawImageRectI(
      IntPtr graphics,
      IntPtr image,
      int x,
      int y,
      int width,
      int height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGraphicsClear(
      IntPtr graphics,
      int color);

    /// <summary>
    /// Returns a graphics object that draws into the image. It is freed with GdipDeleteGraphics
    /// before the image is disposed.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetImageGraphicsContext(
      IntPtr image,
      out IntPtr graphics);

    /// <summary>
    /// Scales the source rectangle into the destination rectangle. Callers that need no image
    /// attributes or abort callback pass IntPtr.Zero for the last three arguments.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipDrawImageRectRectI(
      IntPtr graphics,
      IntPtr image,
      int dstx,
      int dsty,
      int dstwidth,
      int dstheight, 
      int srcx,
      int srcy,
      int srcwidth,
      int srcheight,
      GraphicsUnit srcUnit,
      IntPtr imageAttributes,
      IntPtr callback,
      IntPtr callbackData);

    /// <summary>
    /// Copies the clip into a region that the caller has already created.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetClip(
      IntPtr graphics,
      IntPtr region);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetClipBoundsI(
      IntPtr graphics,
      out Rectangle rect);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipGetVisibleClipBoundsI(
      IntPtr graphics,
      out Rectangle rect);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipFillRectangle(
      IntPtr graphics,
      IntPtr brush,
      float x,
      float y,
      float width,
      float height);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipFillRectangleI(
      IntPtr graphics,
      IntPtr brush,
      int x,
      int y,
      int width,
      int height);

    /// <summary>
    /// Rotates the current world transform by angle degrees. The order argument decides whether the
    /// rotation is applied before or after the existing transform.
    /// </summary>
    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipRotateWorldTransform(
      IntPtr graphics,
      float angle,
      MatrixOrder order);

    [DllImport("gdiplus.dll", SetLastError = true)]
    internal static extern GraphicsStatus GdipRotateMatrix(
      IntPtr matrix,
      float angle,
      MatrixOrder order);

    #region wrapper functions
    /// <summary>
    /// Every member is static, so instances are never needed.
    /// </summary>
    private NativeMethods()
    {
    }
    
    /// <summary>
    /// Needs no system call, because the handle is a fixed value: SYS_HANDLE_BASE plus the process
    /// slot, 64 + 2 = 66.
    /// </summary>
    internal static IntPtr GetCurrentProcessHandle()
    {
      return new IntPtr(SYS_HANDLE_BASE + SH_CURPROC);
    }

    internal static uint GetCurrentProcessID()
    {
      // Reads the process slot of the handle table. On x86 that is 0x5800 + 4 + 8 = 0x580C. On ARM
      // the base first casts to a negative int, and adding the uint offset widens the sum to long,
      // giving -14336 + 4 = -14332, which IntPtr accepts as address 0xFFFFC804 before the 8-byte
      // slot offset is added.
      uint pProcess = (uint)Marshal.ReadInt32(new IntPtr((int)GetPUserKData() + SYSHANDLE_OFFSET), SH_CURPROC * sizeof(uint));
      return pProcess;
    }

    internal static IntPtr GetCurrentThreadHandle()
    {
      // Like GetCurrentProcessHandle, but using the thread slot: 64 + 1 = 65.
      return new IntPtr(SYS_HANDLE_BASE + SH_CURTHREAD);
    }

    internal static int GetCurrentThreadID()
    {
      // Offset sizeof(uint), that is 4, is slot SH_CURTHREAD times the 4-byte slot width, so on
      // x86 the value comes from 0x5800 + 4 + 4 = 0x5808.
      int pThread = Marshal.ReadInt32(new IntPtr((int)GetPUserKData() + SYSHANDLE_OFFSET), sizeof(uint));
      return pThread;
    }

    private static uint GetPUserKData()
    {
      // GetSystemInfo is called again on every use, so each ID read costs an extra native call.
      SYSTEM_INFO sysInfo = new SYSTEM_INFO();
      NativeMethods.GetSystemInfo(out sysInfo);

      // Only ARM gets its own base address. Every other architecture value falls through to the
      // x86 address.
      if (sysInfo.wProcessorArch == ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
      {
        return PUserKDataARM;
      }
      return PUserKDataX86;
    }
    #endregion
  }
}
