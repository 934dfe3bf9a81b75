/*
 * Defines InvalidDatabaseParameterException, a DatabaseException subtype whose constructors only forward a message and an
 * optional inner exception to the base.
 */
namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class InvalidDatabaseParameterException : DatabaseException
    {
        public InvalidDatabaseParameterException(string message)
            : base(message)
        {
        }

        public InvalidDatabaseParameterException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
