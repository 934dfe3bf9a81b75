using System;

namespace SELVEREN.Common.Data
{
    /// <summary>
    /// An exception that is thrown when an attempt is made to create
    /// a database file that already exists.
    /// </summary>
    public class DatabaseFileAlreadyExistsException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseFileAlreadyExistsException"/> class.
        /// </summary>
        public DatabaseFileAlreadyExistsException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseFileAlreadyExistsException"/> class.
        /// </summary>
        public DatabaseFileAlreadyExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
