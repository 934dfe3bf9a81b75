using System.Security.Permissions;

namespace System.Threading
{
    /// <summary>
    /// The exception that is thrown when one thread acquires a <see cref="NamedMutex"/> object
    /// that another thread has abandoned by exiting without releasing it.
    /// </summary>
    public class AbandonedNamedMutexException : SystemException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AbandonedNamedMutexException"/> class.
        /// </summary>
        public AbandonedNamedMutexException ()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbandonedNamedMutexException"/> class with a specified error
        /// message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public AbandonedNamedMutexException ( string message ) : base ( message )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbandonedNamedMutexException"/> class with an error message and
        /// an
        /// inner exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception. If the
        ///     <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a
        ///     <see langword="catch"/>
        /// block that handles the inner exception.
        /// </param>
        public AbandonedNamedMutexException ( string message, Exception innerException )
            : base ( message, innerException )
        {
        }

        /// <summary>
        /// Gets the mutex that was abandoned.
        /// </summary>
        public NamedMutex Mutex { get; internal set; }
    }
}
