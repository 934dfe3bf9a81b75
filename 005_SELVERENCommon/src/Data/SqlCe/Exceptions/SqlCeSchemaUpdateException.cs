/*
 * DatabaseException subtype with parameterless, message-only and message-plus-inner-exception
 * constructors, all forwarding to the base class without adding state.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions {
    public class SqlCeSchemaUpdateException : DatabaseException {
        public SqlCeSchemaUpdateException() {}

        public SqlCeSchemaUpdateException(string message)
            : base(message) {
        }

        public SqlCeSchemaUpdateException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
