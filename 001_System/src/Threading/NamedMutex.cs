using SELVEREN.CFX;
using System.Runtime.InteropServices;
namespace System.Threading
{
    /// <summary>
    /// Represents a named mutex.
    /// </summary>
    public sealed class NamedMutex : WaitHandle
    {
        const int MutexAlreadyExists = 183;
        readonly bool _createdNew;

        /// <summary>
        /// Open the named mutex.
        /// </summary>
        /// <param name="initiallyOwned">Whether the calling thread initially owns the mutex.</param>
        /// <param name="name">The name of the mutex.</param>
        /// <param name="createdNew">value set to true if the mutex was created, false if it was open.</param>
        /// <remarks>If your application can't read createdNew you are doing it wrong.</remarks>
        public NamedMutex(bool initiallyOwned, string name, out bool createdNew)
            : this(initiallyOwned, name)
        {
            createdNew = _createdNew;
        }

        /// <summary>
        /// Open the named mutex.
        /// </summary>
        /// <param name="initiallyOwned">Whether the calling thread initially owns the mutex.</param>
        /// <param name="name">The name of the mutex.</param>
        /// <remarks>If you're application needs to know if it was the first to open the mutex do not use this constructor.</remarks>
        public NamedMutex(bool initiallyOwned, string name)
        {
            IntPtr handle = NativeMethods.CreateMutex(IntPtr.Zero, initiallyOwned, name);

            if (handle == IntPtr.Zero)
                throw new ApplicationException("Failure creating mutex: " + Marshal.GetLastWin32Error().ToString("X"));

            _createdNew = Marshal.GetLastWin32Error() != MutexAlreadyExists;

            Handle = handle;
        }

        /// <summary>
        /// Open an unnamed mutex.
        /// </summary>
        /// <param name="initiallyOwned">Whether the calling thread initially owns the mutex.</param>
        public NamedMutex(bool initiallyOwned)
            : this(initiallyOwned, null)
        { }

        /// <summary>
        /// Open an unnamed, not owned mutex.
        /// </summary>
        public NamedMutex()
            : this(false, null)
        {
        }

        /// <summary>
        /// Create NamedMutex from mutex handle.
        /// </summary>
        /// <param name="mutex">A mutex handle.</param>
        internal NamedMutex(IntPtr mutex)
        {
            _createdNew = false;
            Handle = mutex;
        }

        public static NamedMutex OpenExisting(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (name.Length < 1)
                throw new ArgumentException("name is a zero-length string.");
            if (name.Length > 260)
                throw new ArgumentException("name is longer than 260 characters.");

            bool unused;
            var result = new NamedMutex(false, name, out unused);
            if (!unused)
                return result;

            result.Dispose(true);
            throw new WaitHandleCannotBeOpenedException();
        }

        /// <summary>
        /// Close the mutex.
        /// </summary>
        public override void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override bool WaitOne()
        {
            return base.WaitOne(Timeout.Infinite, false);
        }

        public override bool WaitOne(System.Int32 millisecondsTimeout, bool exitContext)
        {
            UInt32 result = NativeMethods.WaitForSingleObject(Handle, millisecondsTimeout);

            // WAIT_TIMEOUT = 258
            if (result == 258)
            {
                return false;
            }
            // WAIT_ABANDONED = 128
            if (result == 128)
            {
                throw new AbandonedNamedMutexException { Mutex = this };
            }
            // WAIT_OBJECT_0 = 0
            return true;
        }

        /// <summary>
        /// Release the mutex.
        /// </summary>
        /// <exception cref="Exception">If the invoking thread doesn't own the mutex.</exception>
        public void ReleaseMutex()
        {
            if (!NativeMethods.ReleaseMutex(Handle))
                throw new ApplicationException("The calling thread does not own the mutex.");
        }

        public Boolean WaitOne(TimeSpan timeout, bool exitContext)
        {
            return WaitOne((int) timeout.TotalMilliseconds, exitContext);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            if (Handle != InvalidHandle)
                NativeMethods.CloseHandle(Handle);
            Handle = InvalidHandle;

            base.Dispose(explicitDisposing);
        }
    }
}
