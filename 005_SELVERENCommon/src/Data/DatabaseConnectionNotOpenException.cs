/*
 * Signals work on a closed connection; its constructors only forward to DatabaseException, so a
 * handler for that base type catches it too.
 */
namespace SELVEREN.Common.Data
{
	public class DatabaseConnectionNotOpenException : DatabaseException
	{
		public DatabaseConnectionNotOpenException(string message)
			: base(message) { }

		public DatabaseConnectionNotOpenException(string message, System.Exception innerException)
			: base(message, innerException) { }
	}
}
