using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    /// <summary>
    /// An exception that is thrown when a queried table
    /// does not exist in the database.
    /// </summary>
    public class DatabaseTableDoesNotExistException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTableDoesNotExistException"/> class.
        /// </summary>
        public DatabaseTableDoesNotExistException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTableDoesNotExistException"/> class.
        /// </summary>
        public DatabaseTableDoesNotExistException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
