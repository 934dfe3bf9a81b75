using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    /// <summary>
    /// An exception that is thrown when a database is not found
    /// at a file path.
    /// </summary>
    public class InvalidDatabaseFileNameException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseFileNameException"/> class.
        /// </summary>
        public InvalidDatabaseFileNameException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseFileNameException"/> class.
        /// </summary>
        public InvalidDatabaseFileNameException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
