/*
 * Turns lists of string fields into separator-joined text lines and writes them to a StreamWriter.
 * ExportCsvPayload writes the header row, then each data row, raises ProgressChanged after every
 * row and flushes at the end. Each row passes through GetDelimitedCsvRow, which cleans every field
 * with GetCleanCsvField before joining the fields with the separator. The instance methods share
 * the writer and the separator fixed at construction. The static helpers take the separator as an
 * argument or fall back to the current UI culture's list separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SELVEREN.GnssNav.Core.Csv
{
    /// <summary>
    /// Exports csv data.
    /// Seperator defaults to list spereator for current culture.
    /// </summary>
    public class CsvExporter
    {
        private const string DOUBLE_QUOTE = "\"";
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";
        /// <summary>
        /// Wraps an already escaped field in a pair of double quotes when passed to string.Format.
        /// </summary>
        private const string QUOTED_FIELD_FORMAT = "\"{0}\"";

        /// <summary>
        /// This class writes to and flushes this writer but never closes or disposes it.
        /// </summary>
        private readonly StreamWriter _outputStream;

        /// <summary>
        /// Raised when the exporter makes progress.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Creates a new csv exporter for the stream.
        /// Seperator defaults to list spereator for current culture.
        /// </summary>
        /// <param name="outputStream">Stream to write to.</param>
        public CsvExporter(StreamWriter outputStream)
            :this(outputStream, CultureInfo.CurrentUICulture.TextInfo.ListSeparator)
        {}

        /// <summary>
        /// Creates a new csv exporter for the stream using the sepeartor specified.
        /// </summary>
        /// <param name="outputStream">Stream to write csv data to.</param>
        /// <param name="separatorCharacter">Separator character.</param>
        public CsvExporter(StreamWriter outputStream, string separatorCharacter)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            // An empty separator is rejected along with null, so this throws ArgumentNullException
            // for both.
            if (string.IsNullOrEmpty(separatorCharacter))
            {
                throw new ArgumentNullException("separatorCharacter");
            }

            _outputStream = outputStream;
            ListSeperator = separatorCharacter;
        }

        /// <summary>
        /// Gets the list spereator this exporter is writing with.
        /// </summary>
        public string ListSeperator
        {
            get; private set;
        }

        /// <summary>
        /// Exports the specified csv payload.
        /// </summary>
        /// <param name="csvPayload">Csv data.</param>
        public void ExportCsvPayload(CsvPayload csvPayload)
        {
            if (csvPayload == null)
            {
                throw new ArgumentNullException("csvPayload");
            }

            WriteHeader(csvPayload.Header);
            int i = 0;
            // Progress reports completed rows against this count. With 3 rows, handlers see 1 of
            // 3, then 2 of 3, then 3 of 3.
            int total = csvPayload.Data.Count;
            foreach (IList<string> row in csvPayload)
            {
                WriteData(row);
                i++;
                NotifyProgressChanged(i, total);
            }
            // WriteHeader and WriteData never flush on their own, so buffered rows reach the
            // stream only here or when the caller flushes.
            _outputStream.Flush();
        }

        /// <summary>
        /// Writes a row of csv header data.
        /// </summary>
        /// <param name="header">header represented as a list of fields</param>
        public void WriteHeader(IList<string> header)
        {
            string delimitedHeader = GetDelimitedCsvRow(header, ListSeperator);
            _outputStream.WriteLine(delimitedHeader);
        }

        /// <summary>
        /// Writes a row of csv data.
        /// </summary>
        /// <param name="data">Data represented as a list of fields</param>
        public void WriteData(IList<string> data)
        {
            string delimitedData = GetDelimitedCsvRow(data, ListSeperator);
            _outputStream.WriteLine(delimitedData);
        }

        private void NotifyProgressChanged(int completed, int total)
        {
            // The event field is null when there are no subscribers, so this check avoids a
            // NullReferenceException.
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressEventArgs(completed, total));
            }
        }

        /// <summary>
        /// Gets a delimited row of data that has had delimiters in the fields escaped.
        /// Uses default delimiter.
        /// </summary>
        /// <param name="data">A list of 'fields'.</param>
        /// <returns>Csv representation of the data fields.</returns>
        public static string GetDelimitedCsvRow(IList<string> data)
        {
            return GetDelimitedCsvRow(data, CultureInfo.CurrentUICulture.TextInfo.ListSeparator);
        }

        /// <summary>
        /// Gets a delimited row of data that has had delimiters in the fields escaped.
        /// Uses specified delimiter.
        /// </summary>
        /// <param name="data">A list of 'fields'.</param>
        /// <param name="seperator">Csv seperator to use</param>
        /// <returns>Csv representation of the data fields.</returns>
        public static string GetDelimitedCsvRow(IList<string> data, string seperator)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Every field but the last is followed by the separator. With fields a, b, c and a
            // semicolon, the result is a;b;c with no trailing separator.
            for (int i = 0; i < data.Count - 1; i++)
            {
                string delimitedCsvRow = GetCleanCsvField(data[i], seperator);
                stringBuilder.Append(delimitedCsvRow);
                stringBuilder.Append(seperator);
            }
            string delimitedLastCsvRow = GetCleanCsvField(data[data.Count - 1], seperator);
            stringBuilder.Append(delimitedLastCsvRow);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Cleans a field of csv delimiters.
        /// </summary>
        /// <param name="field">The field to clean.</param>
        /// <returns>The clean field, or original field if it was clean.</returns>
        public static string GetCleanCsvField(string field)
        {
            return GetCleanCsvField(field, CultureInfo.CurrentUICulture.TextInfo.ListSeparator);
        }

        /// <summary>
        /// Cleans a field of csv delimiters using the specified csv seperator.
        /// </summary>
        /// <param name="field">The field to clean.</param>
        /// <param name="seperator">The csv seperator.</param>
        /// <returns>The clean field, or original field if it was clean.</returns>
        public static string GetCleanCsvField(string field, string seperator)
        {
            // An empty field is written as a pair of quotes, that is, as an empty quoted field.
            if (field.Length == 0)
            {
                return DOUBLE_DOUBLE_QUOTE;
            }

            string temp = field;
            bool isQuoted = false;
            // Embedded quotes are doubled and always force quoting. The field say "hi" becomes
            // "say ""hi""" after the format at the end.
            if (temp.Contains(DOUBLE_QUOTE))
            {
                temp = temp.Replace(DOUBLE_QUOTE, DOUBLE_DOUBLE_QUOTE);
                isQuoted = true;
            }
            // Quoting is also applied when the field contains the separator or
            // a line feed or carriage return, or when it starts or ends with a space. With a semicolon
            // separator, the field 1;2 becomes "1;2", and a leading space is kept inside the
            // quotes.
            if (!isQuoted)
            {
                isQuoted = temp.Contains(seperator) || temp.Contains("\n") || temp.Contains("\r")
                           || temp[0] == ' ' || temp[temp.Length - 1] == ' ';
            }
            if (isQuoted)
            {
                temp = string.Format(QUOTED_FIELD_FORMAT, temp);
            }
            return temp;
        }
    }
}
