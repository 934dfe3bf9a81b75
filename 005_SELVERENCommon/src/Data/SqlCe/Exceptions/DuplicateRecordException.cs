/*
 * Defines DuplicateRecordException, a DatabaseException subtype whose constructors only pass a
 * message and an optional inner exception to its base.
 */
using System.Data.SqlServerCe;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class DuplicateRecordException : DatabaseException
    {
        public DuplicateRecordException(string message)
            : base(message)
        {
        }

        public DuplicateRecordException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
