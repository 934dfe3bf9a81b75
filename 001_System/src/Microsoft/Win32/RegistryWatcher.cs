/*
 * Watches one registry key, optionally with its subtree, and raises RegistryChanged for each
 * change the system reports. The constructor opens the key, gets a change notification handle and
 * starts a background thread. That thread waits on the notification handle and a manual-reset
 * close event. On each signal it reads and walks the list of change records, then re-arms the
 * notification. Dispose signals the close event and joins the thread, and the thread itself closes
 * the notification handle and the key on its way out. Handlers therefore run on the watch thread,
 * not on the thread that created the watcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.Win32
{
    public sealed class RegistryWatcher : IDisposable
    {
        private readonly NativeWaitHandle _closeEvent;
        private readonly IntPtr _keyHandle;
        private readonly NativeWaitHandle _registryWatchEvent;
        private Thread _watchThread;

        public RegistryWatcher ( RegistryRoot root, string subKey, bool watchSubTree )
        {
            // A nonzero status from RegOpenKeyEx is thrown as a Win32Exception with that code,
            // before any thread is started.
            int result = SELVEREN.CFX.NativeMethods.RegOpenKeyEx ( GetRootHandle ( root ), subKey, 0, 0, out _keyHandle );
            if (result != 0)
            {
                throw new System.ComponentModel.Win32Exception ( result );
            }

            IntPtr registryWatchResult = SELVEREN.CFX.NativeMethods.CeFindFirstRegChange ( _keyHandle,
                watchSubTree,
                SELVEREN.CFX.RegNotifyFilter.REG_NOTIFY_CHANGE_NAME
                | SELVEREN.CFX.RegNotifyFilter.REG_NOTIFY_CHANGE_LAST_SET
                | SELVEREN.CFX.RegNotifyFilter.FILE_NOTIFY_CHANGE_CEGETINFO );

            if (registryWatchResult == new IntPtr ( -1 ))
            {
                throw new System.ComponentModel.Win32Exception ( Marshal.GetLastWin32Error () );
            }

            _registryWatchEvent = new NativeWaitHandle ( registryWatchResult );
            // Manual reset keeps the event signaled once set, so the watch loop still sees it if
            // it was busy raising events when Dispose ran.
            _closeEvent = new NativeWaitHandle ( false, EventResetMode.ManualReset );
            _watchThread = new Thread ( this.Watch )
                           {
                               IsBackground = true,
                               Priority = ThreadPriority.BelowNormal,
                               Name = "Registry Change Watching Thread"
                           };
            _watchThread.Start ();
        }

        /// <summary>
        /// Occurs when a registry key changes.
        /// </summary>
        public event EventHandler<RegistryChangedEventArgs> RegistryChanged;

        #region IDisposable Members

        public void Dispose ()
        {
            // Nulling the thread makes a second Dispose do nothing. Join blocks until the handler
            // that is running, if any, returns and the handles are closed.
            if (_watchThread != null)
            {
                _closeEvent.Set ();
                _watchThread.Join ();
                _watchThread = null;
            }
        }

        #endregion

        private static UIntPtr GetRootHandle ( RegistryRoot root )
        {
            switch (root)
            {
                case RegistryRoot.ClassesRoot:
                    return SELVEREN.CFX.NativeMethods.HKEY_CLASSES_ROOT;

                case RegistryRoot.CurrentUser:
                    return SELVEREN.CFX.NativeMethods.HKEY_CURRENT_USER;

                case RegistryRoot.LocalMachine:
                    return SELVEREN.CFX.NativeMethods.HKEY_LOCAL_MACHINE;

                case RegistryRoot.Users:
                    return SELVEREN.CFX.NativeMethods.HKEY_USERS;
            }
            // Values outside the four listed roots give a zero handle, which is passed to
            // RegOpenKeyEx unchanged.
            return UIntPtr.Zero;
        }

        private void RaiseRegistryChange ( RegistryChangedEventArgs args )
        {
            if (RegistryChanged != null)
            {
                RegistryChanged ( this, args );
            }
        }

        private void Watch ()
        {
            try
            {
                while (true)
                {
                    // Index 0 is a registry change and 1 is the close request; any other result
                    // just waits again.
                    int index = NativeWaitHandle.WaitAny ( new[] { _registryWatchEvent, _closeEvent } );
                    if (index == 0)
                    {
                        uint cbData, cbData2;
                        // The first call passes no buffer to learn the required size in cbData2;
                        // the second fills a buffer of that size.
                        int hr = SELVEREN.CFX.NativeMethods.CeRegGetNotificationInfo ( _registryWatchEvent.Handle,
                                                                                 0,
                                                                                 IntPtr.Zero,
                                                                                 0,
                                                                                 out cbData,
                                                                                 out cbData2 );
                        if (hr != 0 && cbData2 > 0)
                        {
                            IntPtr ptrData = Marshal.AllocHGlobal ( ( int )cbData2 );
                            try
                            {
                                hr = SELVEREN.CFX.NativeMethods.CeRegGetNotificationInfo ( _registryWatchEvent.Handle,
                                                                                     0,
                                                                                     ptrData,
                                                                                     cbData2,
                                                                                     out cbData,
                                                                                     out cbData2 );
                                if (hr != 0 && cbData > 0)
                                {
                                    IntPtr dataPtr = ptrData;
                                    while (dataPtr != IntPtr.Zero)
                                    {
                                        // Each record is read by offset: the next-record offset
                                        // at 0, the change mask at 4, the byte length of the key
                                        // name at 8, and the name itself from 12.
                                        uint notificationMask = ( uint )Marshal.ReadInt32 ( dataPtr, 4 );
                                        uint sizeData = ( uint )Marshal.ReadInt32 ( dataPtr, 8 );
                                        var pKey = new IntPtr ( dataPtr.ToInt64 () + 12 );

                                        // The length is in bytes, so a 14-byte name gives 7
                                        // characters.
                                        string subKey = Marshal.PtrToStringUni ( pKey, ( int )( sizeData / sizeof ( char ) ) );
                                        // Enum.ToObject keeps the mask as it is, so combined or
                                        // undefined bits still reach handlers.
                                        RaiseRegistryChange ( new RegistryChangedEventArgs ( ( RegistryChangeType )Enum.ToObject ( typeof ( RegistryChangeType ), notificationMask ), subKey ) );

                                        // A zero next-record offset ends the walk.
                                        int nextOffset = Marshal.ReadInt32 ( dataPtr, 0 );
                                        dataPtr = nextOffset == 0 ? IntPtr.Zero : new IntPtr ( dataPtr.ToInt64 () + nextOffset );
                                    }
                                }
                            }
                            finally
                            {
                                Marshal.FreeHGlobal ( ptrData );
                            }
                        }
                        // The notification is re-armed after every signal, even when no data could
                        // be read, so later changes are still reported.
                        SELVEREN.CFX.NativeMethods.CeFindNextRegChange ( _registryWatchEvent.Handle );
                    }
                    else if (index == 1)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // This finally block runs on the watch thread however the loop ends, including
                // when a handler throws, so the native handles are closed here and not in Dispose.
                SELVEREN.CFX.NativeMethods.CeFindCloseRegChange ( _registryWatchEvent.Handle );
                SELVEREN.CFX.NativeMethods.RegCloseKey ( _keyHandle );
            }
        }
    }
}
