using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    /// <summary>
    /// An exception to describe a database file of an
    /// unknown format.
    /// </summary>
    public class UnknownDatabaseFileFormatException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnknownDatabaseFileFormatException"/> class.
        /// </summary>
        public UnknownDatabaseFileFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnknownDatabaseFileFormatException"/> class.
        /// </summary>
        public UnknownDatabaseFileFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
