/*
 * A foreign-key violation exception that adds no state of its own; both constructors pass their
 * arguments straight to DatabaseException.
 */
namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
	public class ForeignKeyConstraintException : DatabaseException
	{
		public ForeignKeyConstraintException(string message)
			: base(message) {}

		public ForeignKeyConstraintException(string message, System.Exception innerException)
			: base(message, innerException) { }
	}
}
