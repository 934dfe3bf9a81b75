/*
 * Loads a CSV payload into the implementer and returns the import errors met.
 */
namespace SELVEREN.Common.Csv
{
	using System.Collections.Generic;
	using SELVEREN.Common.Csv;

	public interface IPayloadImportable
	{
		IList<CsvPayloadImportError> ImportCsvPayload(CsvPayload csvPayload);
	}
}
