using System;

namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// A license response exception.
    /// </summary>
    public class LicenseResponseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResponseException"/> class.
        /// </summary>
        public LicenseResponseException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResponseException"/> class.
        /// </summary>
        /// <param name="message">
        /// The exception message.
        /// </param>
        public LicenseResponseException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResponseException"/> class.
        /// </summary>
        /// <param name="message">
        /// The exception message.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public LicenseResponseException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
