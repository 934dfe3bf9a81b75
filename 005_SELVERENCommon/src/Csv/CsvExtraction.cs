/*
 * Holds a parsed CSV payload and its parse errors, stored by the constructor exactly as given,
 * with no null checks.
 */
namespace SELVEREN.Common.Csv
{
	using SELVEREN.Common.Core;
	using SELVEREN.Common.Data;
	using System.Collections.Generic;
	using CsvParseError = SELVEREN.GnssNav.Core.Csv.CsvParseError;

	public class CsvExtraction
	{
		public CsvPayload CsvPayload { get; private set; }
		public IList<CsvParseError> ParseErrors { get; private set; }

		public CsvExtraction(CsvPayload csvPayload, IList<CsvParseError> parseErrors)
		{
			this.CsvPayload = csvPayload;
			ParseErrors = parseErrors;
		}
	}
}
