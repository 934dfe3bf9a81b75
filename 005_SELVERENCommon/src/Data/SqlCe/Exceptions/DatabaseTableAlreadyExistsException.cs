/*
 * DatabaseException subtype that adds no state; both constructors forward a message, and
 * optionally the causing exception, to the base class unchanged.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions {
    public class DatabaseTableAlreadyExistsException : DatabaseException {
        public DatabaseTableAlreadyExistsException(string message)
            : base(message) {
        }

        public DatabaseTableAlreadyExistsException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
