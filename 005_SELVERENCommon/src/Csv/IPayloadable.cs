/*
 * Lets an object export its data as a CSV payload.
 */
namespace SELVEREN.Common.Csv
{
	public interface IPayloadable
	{
		CsvPayload GetCsvPayload();
	}
}
