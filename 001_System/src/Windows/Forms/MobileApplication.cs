using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using JetBrains.Annotations;
using SELVEREN.CFX;
using SELVEREN.CFX.System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace System.Windows.Forms
{
    /// <summary>
    ///     <see cref="http://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/Application.cs"/>
    /// </summary>
    public sealed class MobileApplication
    {
        private static readonly ThreadLocal<ApplicationContext> Contexts = new ThreadLocal<ApplicationContext>();
        private static readonly Assembly EntryAssembly;
        private static readonly object FilterLock = new object();
        private static readonly List<SELVEREN.CFX.System.Windows.Forms.IMessageFilter> Filters = new List<SELVEREN.CFX.System.Windows.Forms.IMessageFilter>();
        private static readonly Dictionary<Guid, NamedMutex> SingleInstanceMutexes = new Dictionary<Guid, NamedMutex>();

        private static Dispatcher _dispatcher;

        static MobileApplication()
        {
            try
            {
                EntryAssembly = MobileAssembly.GetEntryAssembly();
                StartupPath = EntryAssembly.GetDirectory();
                ExecutablePath = EntryAssembly.GetFullPath();
                ProductName = EntryAssembly.GetCustomAttribute<AssemblyProductAttribute>(a => a.Product);
                CompanyName = EntryAssembly.GetCustomAttribute<AssemblyCompanyAttribute>(a => a.Company);
                ProductVersion = EntryAssembly.GetVersionEx();
                CommonAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}", CompanyName, ProductName).TrimStart('/', '\\'));
                MobileDirectory.SetCurrentDirectory(StartupPath);
            }
            catch
            {
                // ignore
            }

            _dispatcher = Dispatcher.Current;
        }

        /// <summary>
        ///     Occurs when the default instance of the <see cref="MobileApplication"/> class has stopped.
        /// </summary>
        public static event EventHandler ApplicationExit;

        /// <summary>
        ///     Occurs when a thread has stopped. This might not represent the final exit of the application.
        /// </summary>
        public static event EventHandler ThreadExit;

        /// <summary>
        ///     Occurs when an untrapped thread exception is thrown.
        /// </summary>
        public static event ThreadExceptionEventHandler ThreadException;

        /// <summary>
        ///     Gets the path for the application data that is shared among
        ///     all users.
        /// </summary>
        [PublicAPI]
        public static string CommonAppDataPath { get; private set; }

        /// <summary>
        ///     Gets the name of the company associated with the application..
        /// </summary>
        [PublicAPI]
        public static string CompanyName { get; private set; }

        /// <summary>
        ///     Gets the <see cref="Dispatcher"/> that is attached to the UI thread.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get { return _dispatcher ?? Dispatcher.Current; }
        }

        /// <summary>
        ///     Gets the path for the executable file that started the application.
        /// </summary>
        [PublicAPI]
        public static string ExecutablePath { get; private set; }

        /// <summary>
        ///     Gets the content orientation of the current visual interface.
        /// </summary>
        /// <returns>
        ///     The content orientation of the visual interface.The default is <see cref="FormOrientation.Portrait"/>.
        /// </returns>
        [PublicAPI]
        public static FormOrientation FormOrientation
        {
            get { return SystemSettings.ScreenOrientation.ToOrientation(); }
        }

        /// <summary>
        ///     Gets the product name associated with this application.
        /// </summary>
        [PublicAPI]
        public static string ProductName { get; private set; }

        /// <summary>
        ///     Gets the product version associated with this application.
        /// </summary>
        [PublicAPI]
        public static VersionEx ProductVersion { get; private set; }

        /// <summary>
        ///     Gets or sets the orientation for drawing elements within the application.
        /// </summary>
        public static ScreenOrientation ScreenOrientation
        {
            get { return SystemSettings.ScreenOrientation; }
            set { SystemSettings.ScreenOrientation = value; }
        }

        /// <summary>
        ///     Gets the path for the executable file that started the application, not include the executable name.
        /// </summary>
        [PublicAPI]
        public static string StartupPath { get; private set; }

        /// <summary>
        ///     Adds a message filter to monitor Windows messages as they are routed to
        ///     their destinations.
        /// </summary>
        /// <param name="messageFilter">
        ///     The implementation of the <see cref="IMessageFilter"/> interface
        ///     to install.
        /// </param>
        [PublicAPI]
        public static void AddMessageFilter([NotNull] SELVEREN.CFX.System.Windows.Forms.IMessageFilter messageFilter)
        {
            lock (FilterLock)
                Filters.Add(messageFilter);
        }

        /// <summary>
        ///     Processes all Windows messages currently in the message queue.
        /// </summary>
        [PublicAPI]
        public static void DoEvents()
        {
            while (NativeMethods.PeekMessage(out var message, IntPtr.Zero, 0, 0, 0))
            {
                if (!PumpMessage())
                {
                    NativeMethods.PostQuitMessage(0);
                    break;
                }
            }
        }

        /// <summary>
        ///     Informs all message pumps that they must terminate, and then closes all
        ///     application windows after the messages have been processed.
        /// </summary>
        [PublicAPI]
        public static void Exit()
        {
            lock (Contexts.SyncRoot)
            {
                foreach (var form in Contexts.Select(pair => pair.Value.MainForm))
                    form.BeginInvoke(new Action(form.Close));
            }
        }

        /// <summary>
        ///     Informs all message pumps that they must terminate.
        /// </summary>
        [PublicAPI]
        public static void ExitThread()
        {
            NativeMethods.PostQuitMessage(0);
        }

        /// <summary>
        ///     Locks single-instance access of this application or open form.
        /// </summary>
        /// <param name="instanceId">
        ///     Specifies the instance identifier of the application.
        /// </param>
        /// <returns>
        ///     Succeed is true, failed is false.
        /// </returns>
        [PublicAPI]
        public static bool LockSingleInstance(Guid instanceId)
        {
            var mutex = new NamedMutex(false, instanceId.ToString());
            try
            {
                var locked = mutex.WaitOne(TimeSpan.Zero, true);
                if (!locked)
                {
                    mutex.Close();
                    return false;
                }
            }
            catch (AbandonedNamedMutexException e)
            {
                if (e.Mutex != null) e.Mutex.ReleaseMutex();
                var locked = mutex.WaitOne(TimeSpan.Zero, true);
                if (!locked)
                {
                    mutex.Close();
                    return false;
                }
            }

            SingleInstanceMutexes.TryAdd(instanceId, mutex);
            return true;
        }

        /// <summary>
        ///     Removes a message filter from the message pump of the application.
        /// </summary>
        /// <param name="messageFilter">
        ///     The implementation of <see cref="IMessageFilter"/> to remove.
        /// </param>
        [PublicAPI]
        public static void RemoveMessageFilter([NotNull] SELVEREN.CFX.System.Windows.Forms.IMessageFilter messageFilter)
        {
            lock (FilterLock)
                if (Filters.Contains(messageFilter))
                    Filters.Remove(messageFilter);
        }

        /// <summary>
        ///     Begins running a standard application message loop on the current thread,
        ///     and makes the specified form visible.
        /// </summary>
        /// <param name="form">
        ///     A <see cref="Form"/> that represents the form to make visible.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="form"/> is null.
        /// </exception>
        [PublicAPI]
        public static void Run([NotNull] Form form)
        {
            if (form == null) throw new ArgumentNullException("form");

            RunApplication(new ApplicationContext(form));
        }

        /// <summary>
        ///     Unlocks single-instance of this application or open form.
        /// </summary>
        /// <param name="instanceId">
        ///     Specifies the instance identifier of the application.
        /// </param>
        [PublicAPI]
        public static void UnlockSingleInstance(Guid instanceId)
        {
            if (!SingleInstanceMutexes.TryGetValue(instanceId, out var mutex))
                return;

            mutex.ReleaseMutex();
            mutex.Close();
            SingleInstanceMutexes.Remove(instanceId);
        }

        private static bool PumpMessage()
        {
            // get message from queue
            if (!NativeMethods.GetMessage(out var message, IntPtr.Zero, 0, 0))
                return false;

            var handled = false;

            // pre-dispatch to any message filter.
            SELVEREN.CFX.System.Windows.Forms.IMessageFilter[] filters;
            lock (FilterLock)
                filters = Filters.ToArray();

            {
                var winMessage = message.ToMessage();
                foreach (var filter in filters)
                {
                    handled = filter.PreFilterMessage(ref winMessage);
                    if (handled) break;
                }

                if (!handled)
                {
                    // dispatch the message
                    try
                    {
                        NativeMethods.TranslateMessage(ref message);
                        NativeMethods.DispatchMessage(ref message);
                    }
                    catch (Exception exception)
                    {
                        if (Dispatcher.Current.Invoking)
                        {
                            if (!Dispatcher.Current.HandleUnhandledException(exception))
                                throw;
                        }
                        else
                        {
                            var handledOnThread = RaiseThreadException(exception);
                            if (!handledOnThread) throw;
                        }
                    }
                }
            }

            return true;
        }

        private static bool RaiseThreadException(Exception exception)
        {
            var threadException = ThreadException;

            if (threadException != null)
            {
                threadException(null, new ThreadExceptionEventArgs(exception));
                return true;
            }

            return false;
        }

        private static void RaiseApplicationExit()
        {
            ApplicationExit?.Invoke(null, EventArgs.Empty);
        }

        private static void RaiseThreadExit()
        {
            ThreadExit?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        ///     Begins running a standard message loop for a thread-specific application
        ///     context, and makes the main form of the context visible.
        /// </summary>
        /// <param name="context">
        ///     A <see cref="ApplicationContext"/> that represents the thread-specific
        ///     application context.
        /// </param>
        private static void RunApplication([NotNull] ApplicationContext context)
        {
            lock (Contexts.SyncRoot)
            {
                if (Contexts.Value != null)
                    throw new InvalidOperationException("This thread is already running a message pump.");

                SynchronizationContext.SetSynchronizationContext(new ControlSynchronizationContext(context.MainForm));
                Dispatcher.Current.SetContext(SynchronizationContext.Current);
                if (Contexts.Count == 0) _dispatcher = Dispatcher.Current;
                Contexts.SetValue(context);
                context.ThreadExit += WhenThreadExitOccurs;
            }

            context.MainForm.Visible = true;
            while (PumpMessage())
            {
            }

            RaiseThreadExit();

            var applicationExit = false;
            lock (Contexts.SyncRoot)
            {
                Contexts.ClearValue();
                if (Contexts.Count == 0)
                    applicationExit = true;
            }

            if (applicationExit)
            {
                if (SoftInputPanel.Default.IsVisible) SoftInputPanel.Default.Hide();
                RaiseApplicationExit();
            }
        }

        private static void WhenThreadExitOccurs([CanBeNull] object sender, [CanBeNull] EventArgs e)
        {
            NativeMethods.PostQuitMessage(0);
        }
    }
}
