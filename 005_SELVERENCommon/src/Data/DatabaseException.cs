/*
 * The base of every database error in this library; the typed subclasses only pass a message and
 * an optional inner exception to it.
 */
using System;

namespace SELVEREN.Common.Data
{
    public class DatabaseException : Exception
    {
        public DatabaseException() { }

        public DatabaseException(string message)
            : base(message) { }

        public DatabaseException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
