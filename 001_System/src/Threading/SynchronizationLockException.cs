/*
 * Defines an exception derived from SystemException with the standard three constructors. The
 * parameterless one supplies a fixed message; the others pass the message and inner exception
 * straight to the base.
 */
using System.Runtime.InteropServices;

namespace System.Threading
{
    [Serializable]
    [ComVisible(true)]
    public class SynchronizationLockException : SystemException
    {
        public SynchronizationLockException()
            : base("Synchronization lock exception.")
        {
        }

        public SynchronizationLockException(String message)
            : base(message)
        {
        }

        public SynchronizationLockException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
