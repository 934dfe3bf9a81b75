/*
 * Describes one problem found while importing a CSV row. The row and header are wrapped in
 * read-only views and stored with the column index, a message and a flag that marks the error as
 * fatal for its row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace SELVEREN.GnssNav.Core.Csv
{
    public class CsvPayloadImportError
    {
        public CsvPayloadImportError(
            IList<string> csvRow,
            IList<string> header,
            int columnWithError,
            string errorMessage,
            bool fatalForRow)
        {
            CsvRow = new ReadOnlyCollection<string>(csvRow);
            CsvHeader = new ReadOnlyCollection<string>(header);
            ColumnWithError = columnWithError;
            ErrorMessage = errorMessage;
            FatalForRow = fatalForRow;
        }

        public bool FatalForRow { get ; private set ; }
        public ReadOnlyCollection<string> CsvRow { get; private set; }
        public ReadOnlyCollection<string> CsvHeader { get ; private set ; }
        public int ColumnWithError { get ; private set ; }
        public string ErrorMessage { get ; private set ; }

        /// <summary>
        /// Cells are joined by tabs, two spaces follow the last cell, and an empty row adds no
        /// cells. For row a, b with column 1 and message bad, the result is "Row With Error:
        /// a&lt;tab&gt;b  Column With Error: 1  Message: bad" followed by two spaces.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append("Row With Error: ");
            if (CsvRow != null && CsvRow.Count > 0)
            {
                for (int i = 0; i < CsvRow.Count - 1; i++)
                    result.Append(CsvRow[i] + "\t");
                result.Append(CsvRow[CsvRow.Count - 1] + "  ");
            }

            result.AppendFormat("Column With Error: {0}  ", ColumnWithError);
            result.AppendFormat("Message: {0}  ", ErrorMessage);

            return result.ToString();
        }
    }
}
