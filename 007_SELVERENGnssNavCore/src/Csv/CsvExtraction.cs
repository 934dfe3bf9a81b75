/*
 * Pairs a parsed CsvPayload with the parse errors collected beside it; both setters are internal,
 * so the parameterless constructor leaves them null until this assembly fills them.
 */
using System.Collections.Generic;

namespace SELVEREN.GnssNav.Core.Csv
{
    public class CsvExtraction
    {
        public CsvExtraction(CsvPayload csvPayload, IList<CsvParseError> parseErrors)
        {
            CsvPayload = csvPayload;
            ParseErrors = parseErrors;
        }

        internal CsvExtraction() { }

        public CsvPayload CsvPayload
        {
            get;
            internal set;
        }
        public IList<CsvParseError> ParseErrors
        {
            get;
            internal set;
        }
    }
}
