/*
 * Wraps several Windows CE services for handheld apps. PowerNotifier opens a native message queue,
 * asks the OS to post power notifications into it, and runs a background thread that waits on
 * either that queue or a quit event, raising PowerStateChanged only when the decoded state differs
 * from the last one. Dispatcher keeps one instance per managed thread id in a shared, locked
 * dictionary and runs delegates through that instance's synchronization context, sending context
 * failures through a filter event and then an exception event. The remaining types wrap a native
 * GDI+ pen, copy and list folder trees, schedule tasks onto the current context and turn a raw
 * native message into a forms Message.
 */
using Microsoft.WindowsCE.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace System.Power
{
    public class PowerNotifier : IDisposable
    {
        /// <summary>
        /// Handle of the queue that receives power notifications; it is zero before Enable and
        /// after DetachFromPowerNotification.
        /// </summary>
        private IntPtr _messageQueueHandle;
        private NativeWaitHandle _messageQueueEvent;
        /// <summary>
        /// Manual-reset event that tells the monitor thread to leave its loop; it stays signaled
        /// once set, so the thread still sees it if it is checked late.
        /// </summary>
        private NativeWaitHandle _quitEvent;

        private Thread _messageThread;
        private IntPtr _powerNotificationHandle;

        public event EventHandler<PowerStateChangedEventArgs> PowerStateChanged;

        public PowerState CurrentPowerState { get; private set; }

        /// <summary>
        /// The order matters: the queue and the quit event must exist before the thread starts,
        /// because ProcessMessageQueue builds its wait array from them on entry.
        /// </summary>
        public void Enable()
        {
            // Seeds the state, so the first notification raises an event only if it reports a
            // different state.
            CurrentPowerState = PowerManagement.GetCurrentPowerState();

            AttachToPowerNotification();

            _quitEvent = new NativeWaitHandle(false, EventResetMode.ManualReset);

            _messageThread = new Thread(ProcessMessageQueue) { Name = "Power Notification Monitor" };
            _messageThread.Start();
        }

        public void Disable()
        {
            // Signals the monitor thread; that thread then releases the queue, the notification
            // request and both events itself in its finally block.
            var quitEvent = _quitEvent;
            if (quitEvent != null)
            {
                quitEvent.Set();
            }

            if (_messageThread != null)
            {
                // Waits at most 3000 ms, so Disable can return while the thread is still cleaning
                // up.
                _messageThread.Join(3000);
            }
        }

        /// <summary>
        /// Keeps only bits 16 to 23 of the flags and casts that value to PowerState. For example,
        /// 0x00120001 becomes 0x00120000. If none of those bits are set, the result is Unknown.
        /// </summary>
        private static PowerState GetPowerState(uint flag)
        {
            flag = flag & 0xFF0000;

            var powerState = flag != 0 ? (PowerState)Enum.ToObject(typeof(PowerState), flag) : PowerState.Unknown;

            return powerState;
        }

        private void AttachToPowerNotification()
        {
            SELVEREN.Common.MsgQOptions messageQueueOptions = new SELVEREN.Common.MsgQOptions();
            messageQueueOptions.dwSize = (uint)Marshal.SizeOf(messageQueueOptions);
            messageQueueOptions.dwFlags = 0;
            // At most 20 messages can wait in the queue. 0x2710 is 10000 bytes per message, the
            // same size as the read buffer in ProcessMessageQueue.
            messageQueueOptions.dwMaxMessages = 20;
            messageQueueOptions.cbMaxMessage = 0x2710;
            // Opens the queue for reading only; the OS is the writer once notifications are
            // requested.
            messageQueueOptions.bReadAccess = true;
            SELVEREN.Common.InteropHelper.FailOnError(_messageQueueHandle = SELVEREN.CFX.NativeMethods.CreateMsgQueue("AspectPowerNotification", ref messageQueueOptions));

            // uint.MaxValue sets every bit of the notification mask, so no notification kind is
            // filtered out.
            SELVEREN.Common.InteropHelper.FailOnError(_powerNotificationHandle = SELVEREN.CFX.NativeMethods.RequestPowerNotifications(_messageQueueHandle, uint.MaxValue));

            // Wraps the queue handle as a waitable object; it is signaled when a message is
            // waiting.
            _messageQueueEvent = new NativeWaitHandle(_messageQueueHandle);
        }

        /// <summary>
        /// Runs on the monitor thread when it exits. Each handle is released only if it is still
        /// set and is then cleared, so a second call only logs.
        /// </summary>
        private void DetachFromPowerNotification()
        {
            if (_powerNotificationHandle != IntPtr.Zero)
            {
                SELVEREN.CFX.NativeMethods.StopPowerNotifications(_powerNotificationHandle);
                TraceLogger.WriteLine("Power notification successfully stopped.");

                _powerNotificationHandle = IntPtr.Zero;
            }
            else
            {
                TraceLogger.WriteLine("Unable to stop power notifications due to an invalid handle.");
            }

            if (_messageQueueHandle != IntPtr.Zero)
            {
                SELVEREN.CFX.NativeMethods.CloseMsgQueue(_messageQueueHandle);
                TraceLogger.WriteLine("Message queue successfully closed");

                _messageQueueHandle = IntPtr.Zero;
            }
            else
            {
                TraceLogger.WriteLine("Unable to close message queue for power notifications due to invalid handle.");
            }

            if (_messageQueueEvent != null)
            {
                _messageQueueEvent = null;
            }

            if (_quitEvent != null)
            {
                _quitEvent.Close();
                _quitEvent = null;
            }
        }

        private void ProcessMessageQueue()
        {
            // Large enough for the largest message the queue was created to accept.
            byte[] buffer = new byte[10000];
            uint bytesRead = 0;
            uint messageFlags = 0;
            // The order of this array fixes the meaning of WaitAny's result: 0 means a message is
            // waiting, 1 means quit was requested.
            NativeWaitHandle[] waitHandles = new NativeWaitHandle[] { _messageQueueEvent, _quitEvent };

            try
            {
                while (true)
                {
                    int waitHandle = NativeWaitHandle.WaitAny(waitHandles);

                    if (waitHandle == 0)
                    {
                        // The -1 timeout would wait forever, but the queue event is already
                        // signaled, so a message is waiting. A failed read throws and ends the
                        // loop.
                        SELVEREN.Common.InteropHelper.FailOnError(SELVEREN.CFX.NativeMethods.ReadMsgQueue(_messageQueueHandle, buffer, (uint)buffer.Length, ref bytesRead, -1, ref messageFlags));
                        // Reads the little-endian 32-bit value at byte offset 4 of the message,
                        // which the code treats as the power flags.
                        uint powerNotificationFlags = BitConverter.ToUInt32(buffer, 4);
                        if (powerNotificationFlags != 0)
                        {
                            PowerState powerState = GetPowerState(powerNotificationFlags);
                            // Repeated notifications for the same state are dropped, so
                            // subscribers see only real transitions.
                            if (powerState != CurrentPowerState)
                            {
                                CurrentPowerState = powerState;
                                // Raised on the monitor thread, not on a UI thread, so handlers
                                // that touch controls must marshal the call themselves.
                                RaisePowerStateChanged(powerState);
                            }
                        }
                    }
                    else if (waitHandle == 1)
                    {
                        break;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                // Any failure stops monitoring for good. The thread logs the error and cleans up,
                // and nothing restarts it.
                TraceLogger.WriteLine(string.Format("Unexpected failure of power message queue processing: Error Code: {0}; Native Error Code: {1}", ex.ErrorCode, ex.NativeErrorCode));
                TraceLogger.WriteLine(ex);
            }
            catch (Exception ex)
            {
                TraceLogger.WriteLine("Unexpected failure of power message queue processing.");
                TraceLogger.WriteLine(ex);
            }
            finally
            {
                DetachFromPowerNotification();
            }
        }

        private void RaisePowerStateChanged(PowerState powerState)
        {
            // A local copy keeps a handler that unsubscribes between the null check and the call
            // from causing a null invocation.
            var testHandler = PowerStateChanged;
            if (testHandler != null)
            {
                testHandler(this, new PowerStateChangedEventArgs(powerState));

                // Logged only when someone was listening and after every handler has returned.
                TraceLogger.WriteLine(string.Format("Power state changed to {0}.", powerState));
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose stops the monitor; the finalizer path does nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disable();
            }
        }
        #endregion
    }
}

namespace System.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// A single lock guards the shared per-thread registry, because Current and
        /// SetCurrentDispatcher can run on any thread.
        /// </summary>
        private static readonly object DispatcherLock = new object();
        /// <summary>
        /// Keyed by ManagedThreadId, so each managed thread has at most one dispatcher in the
        /// registry.
        /// </summary>
        private static readonly Dictionary<int, Dispatcher> Dispatchers = new Dictionary<int, Dispatcher>();
        private SynchronizationContext _context = null;



        private Dispatcher(SynchronizationContext context)
        {
            SetContext(context);
        }

        /// <summary>
        /// Unsubscribes from the old context before switching. Without this, a replaced context
        /// would keep calling this dispatcher's failure handler.
        /// </summary>
        internal void SetContext(SynchronizationContext context)
        {
            if (_context != null)
            {
                _context.SynchronizationFailure -= this.WhenSynchronizationFailureOccurs;
            }

            _context = context;

            if (_context != null)
                _context.SynchronizationFailure += this.WhenSynchronizationFailureOccurs;
        }

        /// <summary>
        /// Whatever HandleUnhandledException decides is written back so the context knows whether
        /// the exception was dealt with.
        /// </summary>
        private void WhenSynchronizationFailureOccurs(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = this.HandleUnhandledException(e.Exception);
        }

        public static event EventHandler<DispatcherSetEventArgs> DispatcherSet;

        public event DispatcherUnhandledExceptionEventHandler UnhandledException;

        public event DispatcherUnhandledExceptionFilterEventHandler UnhandledExceptionFilter;

        /// <summary>
        /// Creates a dispatcher for the calling thread the first time it is read and returns the
        /// same instance afterwards, unless SetCurrentDispatcher replaces it.
        /// </summary>
        public static Dispatcher Current
        {
            get
            {
                Dispatcher dispatcher;
                lock (DispatcherLock)
                {
                    var threadID = Thread.CurrentThread.ManagedThreadId;
                    if (!Dispatchers.TryGetValue(threadID, out dispatcher))
                    {
                        dispatcher = new Dispatcher(new SynchronizationContext());
                        Dispatchers.Add(threadID, dispatcher);
                    }
                }

                return dispatcher;
            }
        }

        internal bool Invoking
        {
            // False when there is no context; otherwise it reports the context's Syncronizing
            // flag.
            get { return _context != null ? _context.Syncronizing : false; }
        }

        public static void SetCurrentDispatcher(Dispatcher dispatcher)
        {
            var threadID = Thread.CurrentThread.ManagedThreadId;
            lock (DispatcherLock)
            {
                // Runs under the lock so it cannot race with Current creating an entry for the
                // same thread.
                Dispatchers.Override(threadID, dispatcher);
            }

            // Reads Current after the lock is released, so the event carries whatever the registry
            // now holds for this thread.
            RaiseDispatcherChanged(new DispatcherSetEventArgs(threadID, Dispatcher.Current));
        }

        /// <summary>
        /// Queues the delegate through the context's Post and returns without waiting for it to
        /// run.
        /// </summary>
        public void BeginInvoke(Delegate method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (_context == null)
            {
                throw new InvalidOperationException("The dispatcher does not have a synchronization context.");
            }

            _context.Post(PostCallback, method);
        }

        public void BeginInvoke(Action action)
        {
            this.BeginInvoke((Delegate)action);
        }

        /// <summary>
        /// True only when the caller runs on the thread id recorded by this dispatcher's context.
        /// </summary>
        public bool CheckAccess()
        {
            return _context.ThreadId == Thread.CurrentThread.ManagedThreadId;
        }

        public void Invoke(Action action)
        {
            this.Invoke((Delegate)action);
        }

        /// <summary>
        /// Same checks as BeginInvoke, but it uses Send, which does not return until the delegate
        /// has run.
        /// </summary>
        public void Invoke(Delegate method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (_context == null)
            {
                throw new InvalidOperationException("The dispatcher does not have a synchronization context.");
            }

            _context.Send(PostCallback, method);
        }

        /// <summary>
        /// Shared by Post and Send. DynamicInvoke passes no arguments, so the delegate must take no
        /// parameters. A state that is not a Delegate is ignored.
        /// </summary>
        private static void PostCallback(object state)
        {
            var callback = state as Delegate;
            if (callback != null)
            {
                callback.DynamicInvoke();
            }
        }

        private static void RaiseDispatcherChanged(DispatcherSetEventArgs args)
        {
            EventHandler<DispatcherSetEventArgs> handler = DispatcherSet;

            if (handler != null)
            {
                handler(null, args);
            }
        }

        /// <summary>
        /// Filter first, then handle. For example, if the filter leaves RequestCatch false, the
        /// method returns true and UnhandledException is never raised. If RequestCatch is true, the
        /// result is whatever Handled holds after the UnhandledException handlers run.
        /// </summary>
        internal bool HandleUnhandledException(Exception exception)
        {
            DispatcherUnhandledExceptionFilterEventArgs filterArgs = new DispatcherUnhandledExceptionFilterEventArgs(this, exception);
            RaiseUnhandledExceptionFilter(filterArgs);

            if (filterArgs.RequestCatch)
            {
                DispatcherUnhandledExceptionEventArgs args = new DispatcherUnhandledExceptionEventArgs(this, exception);
                RaiseUnhandledException(args);

                return args.Handled;
            }
            else
                return true;
        }

        private void RaiseUnhandledExceptionFilter(DispatcherUnhandledExceptionFilterEventArgs args)
        {
            DispatcherUnhandledExceptionFilterEventHandler handler = this.UnhandledExceptionFilter;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void RaiseUnhandledException(DispatcherUnhandledExceptionEventArgs args)
        {
            DispatcherUnhandledExceptionEventHandler handler = this.UnhandledException;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    /// <summary>
    /// Base for event data that carries the Dispatcher involved. The internal constructor means
    /// only this library creates instances.
    /// </summary>
    public class DispatcherEventArgs : System.EventArgs
    {
        internal DispatcherEventArgs(Dispatcher dispatcher)
        {
            this.Dispatcher = dispatcher;
        }

        public System.Threading.Dispatcher Dispatcher { get; private set; }
    }
}

namespace System.Drawing
{
    /// <summary>
    /// Encapsulates a GDI+ pen, which defines particular colors, widths, and styles of lines.
    /// </summary>
    public sealed class PenPlus : GraphicsPlusBase
    {
        /// <summary>
        /// Native GDI+ pen handle set once by the constructor. PenHandle exposes it to code in this
        /// library.
        /// </summary>
        private readonly IntPtr _penHandle;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="PenPlus &gt;"/> with the specified color and width.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="width"></param>
        public PenPlus(Color color, float width)
            : this(color, width, GraphicsUnitPlus.Pixel)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PenPlus &gt;"/> with the specified color and width.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="width"></param>
        /// <param name="graphicsUnit"></param>
        public PenPlus(Color color, float width, GraphicsUnitPlus graphicsUnit)
        {
            // ToArgb packs the color into one 32-bit ARGB integer. The width is measured in
            // graphicsUnit, which the two-argument constructor sets to Pixel.
            GraphicsStatus status = SELVEREN.CFX.NativeMethods.GdipCreatePen1((int)(ColorTranslator.ToArgb(color)), width, graphicsUnit, out _penHandle);
            ThrowIfStatusError(status, "Could not create a pen.");
        }
        #endregion

        #region Properties
        internal IntPtr PenHandle { get { return _penHandle; } }
        #endregion

        #region IDispose
        /// <summary>
        /// Deletes the native pen only on an explicit dispose that has not already run and only for
        /// a non-zero handle; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing &&
                !this.Disposed &&
                _penHandle != IntPtr.Zero
                )
            {
                GraphicsStatus status = SELVEREN.CFX.NativeMethods.GdipDeletePen(_penHandle);
                ThrowIfStatusError(status, "Could not delete a pen.");
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}

namespace System.IO
{
    public static class MobileDirectory
    {
        /// <summary>
        /// A plain stored string, null until SetCurrentDirectory sets it. It is not checked against
        /// the file system.
        /// </summary>
        private static string _currentDirectory;

        public static void CopyDirectory(string path, string destination)
        {
            CopyDirectory(path, destination, false);
        }

        /// <summary>
        /// If the source is missing, this throws FileNotFoundException. Otherwise it creates the
        /// destination if needed, lists the whole tree first, then rebuilds it under the
        /// destination.
        /// </summary>
        public static void CopyDirectory(string path, string destination, bool overwrite)
        {
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("The source directory does not exist.");
            }
            else if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            // Both lists are taken before any copying, so folders and files created inside the
            // destination during the copy are not picked up again if it lies within the source.
            var directories = GetDirectories(path, true);
            var files = GetFiles(path, true);

            // Folders are created before any file is copied, so every target file's parent folder
            // already exists.
            foreach (var directory in directories)
            {
                // Maps each source path to its target by swapping path for destination. For
                // example, with path \A and destination \B, the folder \A\x becomes \B\x.
                var directoryPath = destination + directory.Substring(path.Length);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }

            foreach (var file in files)
            {
                var filePath = destination + file.Substring(path.Length);
                // An existing target file is left as it is unless overwrite is true.
                if (overwrite || !File.Exists(filePath))
                {
                    File.Copy(file, filePath, overwrite);
                }
            }
        }

        public static void CreateDirectory(string path, bool recursive)
        {
            if (recursive)
            {
                CreateDirectoryRecursive(path);
            }
            else
            {
                Directory.CreateDirectory(path);
            }
        }

        public static string GetCurrentDirectory()
        {
            return _currentDirectory;
        }

        /// <summary>
        /// With recursive set, the pattern is applied at every level, and a folder that fails it is
        /// neither returned nor searched below.
        /// </summary>
        public static string[] GetDirectories(string path, string searchPattern, bool recursive)
        {
            if (recursive)
            {
                return RecurseDirectories(path, searchPattern).ToArray();
            }
            else
            {
                return Directory.GetDirectories(path, searchPattern);
            }
        }

        public static string[] GetDirectories(string path, bool recursive)
        {
            return GetDirectories(path, "*", recursive);
        }

        /// <summary>
        /// With recursive set, the pattern filters files only; every subfolder is searched whatever
        /// its name.
        /// </summary>
        public static string[] GetFiles(string path, string searchPattern, bool recursive)
        {
            if (!recursive)
            {
                return Directory.GetFiles(path, searchPattern);
            }
            else
            {
                return GetFilesRecursive(path, searchPattern);
            }
        }

        public static string[] GetFiles(string path, bool recursive)
        {
            return GetFiles(path, "*", recursive);
        }

        public static void SetCurrentDirectory(string currentDirectory)
        {
            _currentDirectory = currentDirectory;
        }

        /// <summary>
        /// Walks up from path until it finds a folder that exists, then creates the missing ones
        /// top-down. For example, with only \A present, \A\B\C gives the list [\A\B, \A\B\C] and
        /// creates them in that order.
        /// </summary>
        private static void CreateDirectoryRecursive(string path)
        {
            var pathsToCreate = new List<string>();

            var pathToTest = path;

            while (!String.IsNullOrEmpty(pathToTest) && !Directory.Exists(pathToTest))
            {
                // Inserting at the front puts the parents ahead of their children in the creation
                // order.
                pathsToCreate.Insert(0, pathToTest);

                // At a root, GetDirectoryName yields null or empty, which ends the loop.
                pathToTest = Path.GetDirectoryName(pathToTest);
            }

            foreach (var p in pathsToCreate)
            {
                Directory.CreateDirectory(p);
            }
        }

        private static string[] GetFilesRecursive(string path, string searchPattern)
        {
            var filesToReturn = new List<string>(Directory.GetFiles(path, searchPattern));

            var directories = Directory.GetDirectories(path);

            foreach (var dir in directories)
            {
                filesToReturn.AddRange(GetFilesRecursive(dir, searchPattern));
            }

            return filesToReturn.ToArray();
        }

        /// <summary>
        /// Depth-first and pre-order: each folder appears in the list just before its own
        /// descendants.
        /// </summary>
        private static List<string> RecurseDirectories(string path, string searchPattern)
        {
            var directories = new List<string>();

            foreach (var directoryPath in Directory.GetDirectories(path, searchPattern))
            {
                directories.Add(directoryPath);
                directories.AddRange(RecurseDirectories(directoryPath, searchPattern));
            }

            return directories;
        }
    }
}

namespace System.Threading.Tasks
{
    internal class SynchronizationContextTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// The context captured at construction. Every task queued here runs through it, whatever
        /// thread later queues the task.
        /// </summary>
        private readonly SynchronizationContext _context;

        public SynchronizationContextTaskScheduler()
        {
            // Must be built on a thread that already has a context; otherwise construction throws.
            var current = SynchronizationContext.Current;

            if (current == null)
            {
                throw new InvalidOperationException("The current synhronization context it null.");
            }

            _context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Reports 1 because tasks run one at a time through the single captured context.
        /// </summary>
        public override int MaximumConcurrencyLevel
        {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Posts the task and returns at once; PostCallback runs it later on the context.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            _context.Post(PostCallback, task);
        }

        /// <summary>
        /// Queued tasks are held by the context, not by this scheduler, so an empty list is
        /// returned.
        /// </summary>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return new List<Task>();
        }

        protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviuslyQueued)
        {
            // Inline execution is tried only when the caller is already on the captured context.
            if (_context == SynchronizationContext.Current)
            {
                return TryExecuteTask(task);
            }
            
            return false;
        }

        private void PostCallback(object state)
        {
            var task = state as Task;

            if (task != null)
            {
                TryExecuteTask(task);
            }
        }
    }
}

namespace SELVEREN.CFX
{
    /// <summary>
    /// Defines a native Windows Message.
    /// </summary>
    internal struct NativeMessage
    {
        /// <summary>
        /// This represents the handle of the window that the message has been posted to.
        /// </summary>
        public IntPtr hwnd;
        /// <summary>
        /// This represents the message. Window Messages are documented in the MSDN library. You may also view more about Window Messages in the Platform SDK.
        /// </summary>
        public UInt32 message;
        /// <summary>
        /// The WParam value is defined differently by each Windows Message type. It is used to convey information and data about the message.
        /// </summary>
        public IntPtr wParam;
        /// <summary>
        /// The LParam value is defined differently by each Windows Message type. It is used to convey information and data about the message.
        /// </summary>
        public IntPtr lParam;
        /// <summary>
        /// This represents the time in which the message has be posted.
        /// </summary>
        public UInt32 time;
        /// <summary>
        /// This presents the position of the cursor when the message has been posted, in screen coordinates.
        /// </summary>
        public Point pt;

        /// <summary>
        /// Builds a Message from the window handle, message id, wParam and lParam, and casts the id
        /// from unsigned to signed. The time and pt fields are not carried over.
        /// </summary>
        public Message ToMessage()
        {
            return Message.Create(this.hwnd, (int)this.message, this.wParam, this.lParam);
        }
    }
}
