/*
 * A hook that runs against a Database after its schema update finishes.
 */
namespace SELVEREN.Common.Data.Schema
{
	public interface IPostSchemaUpdateFinalizer
	{
		void FinalizeSchemaUpdate(Database database);
	}
}
