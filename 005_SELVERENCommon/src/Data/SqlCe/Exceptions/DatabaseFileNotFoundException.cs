/*
 * Defines DatabaseFileNotFoundException, a DatabaseException subtype whose constructors only forward a message and an
 * optional inner exception to the base.
 */
namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class DatabaseFileNotFoundException : DatabaseException
    {
        public DatabaseFileNotFoundException(string message)
            : base(message)
        {
        }

        public DatabaseFileNotFoundException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
