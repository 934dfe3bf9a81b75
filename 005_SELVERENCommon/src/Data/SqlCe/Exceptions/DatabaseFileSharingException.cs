/*
 * Defines DatabaseFileSharingException, a DatabaseException subtype whose constructors only
 * forward a message and an optional inner exception to the base.
 */
namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class DatabaseFileSharingException : DatabaseException
    {
        public DatabaseFileSharingException(string message)
            : base(message)
        {
        }

        public DatabaseFileSharingException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
