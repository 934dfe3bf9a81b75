using System;

namespace SELVEREN.Common.Web
{
    /// <summary>
    /// Exception thrown when the web server is unavailable but expected to 
    /// be available.
    /// </summary>
    public class WebServerUnavailableException : Exception
    {
        /// <summary>
        /// Creates an instance of the <see cref="WebServerUnavailableException"/>
        /// class.
        /// </summary>
        public WebServerUnavailableException()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="WebServerUnavailableException"/>
        /// class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public WebServerUnavailableException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="WebServerUnavailableException"/>
        /// class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, 
        /// or a null reference if no inner exception is specified.</param>
        public WebServerUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
