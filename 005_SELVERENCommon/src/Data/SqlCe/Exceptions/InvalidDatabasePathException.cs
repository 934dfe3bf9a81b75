/*
 * Defines InvalidDatabasePathException, a DatabaseException subtype whose constructors only forward a message and an
 * optional inner exception to the base.
 */
namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class InvalidDatabasePathException : DatabaseException
    {
        public InvalidDatabasePathException(string message)
            : base(message)
        {
        }

        public InvalidDatabasePathException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
