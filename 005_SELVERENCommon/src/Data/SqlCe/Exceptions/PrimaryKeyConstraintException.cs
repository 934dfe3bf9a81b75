/*
 * DatabaseException subtype whose constructors only pass a message, and optionally an inner
 * exception, to the base so callers can catch it by type.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions {
    public class PrimaryKeyConstraintException : DatabaseException {
        public PrimaryKeyConstraintException(string message)
            : base(message) {
        }

        public PrimaryKeyConstraintException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
