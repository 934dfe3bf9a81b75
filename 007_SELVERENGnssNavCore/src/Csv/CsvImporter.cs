/*
 * Parses delimited text from a StreamReader into rows of string fields; the separator is the
 * current UI culture's list separator unless one is given. GetHeader rewinds the reader and
 * returns the first non-empty line split into fields. TryGetNextLine then returns one row per
 * call, joining physical lines when a quoted field spans them and returning rows it cannot close
 * as CsvParseError. ExtractCsvPayload calls TryGetNextLine until the end, and a progress event is
 * raised per row only when progress was requested.
 */
namespace SELVEREN.GnssNav.Core.Csv
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public class CsvImporter
    {
        #region RegEx Constants

        /// <summary>
        /// Matches the separator only when an even number of quotes follows it up to the end of the
        /// text, that is, outside quoted fields. With a comma, a,"b,c",d splits into a, "b,c" and
        /// d.
        /// </summary>
        private const string CSV_REGEX_FORMAT = @"{0}(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";

        /// <summary>
        /// With a comma, the closer is ", (a quoted field ending before the next field) and the
        /// opener is ," (a quoted field starting); IsContinuation builds both the first time it
        /// needs them.
        /// </summary>
        private const string FIELD_CLOSER_FORMAT = @"""{0}";

        private const string FIELD_OPENER_FORMAT = @"{0}""";

        /// <summary>
        /// Represents a quote surrounded by other quotes. E.g. "John said: ""Hello world!"", and then walked away..."
        /// </summary>
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";

        private const char DOUBLE_QUOTE = '"';

        #endregion

        private readonly StreamReader _inputStreamReader;

        private readonly Regex _splitterRegex;

        /// <summary>
        /// Counts physical lines read, including blank lines skipped before the header, and
        /// supplies the row numbers for progress and errors.
        /// </summary>
        private int _currentRowCount;

        private string _fieldCloser;

        private string _fieldOpener;

        /// <summary>
        /// Holds the number of lines in the stream when progress is reported, otherwise -1.
        /// </summary>
        private int _totalRowCount;

        private readonly bool _reportsProgress;

        /// <summary>
        /// Initializes a new instance of the CsvImporter class.
        /// </summary>
        /// <param name="inputStreamReader">The reader supplying the csv data.</param>
        /// <param name="reportProgress">Indiciates whether progress should be reported to the event handler.</param>
        public CsvImporter(StreamReader inputStreamReader, bool reportProgress) : this(inputStreamReader, System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator, reportProgress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CsvImporter class.
        /// </summary>
        /// <param name="inputStreamReader">The reader supplying the csv data.</param>
        /// <param name="listSeperator">The character that separates items in a list.</param>
        /// <param name="reportProgress">Indiciates whether progress should be reported to the event handler.</param>
        public CsvImporter(StreamReader inputStreamReader, string listSeperator, bool reportProgress)
        {
            _reportsProgress = reportProgress;

            if (inputStreamReader == null)
            {
                throw new ArgumentNullException("inputStreamReader");
            }

            if (string.IsNullOrEmpty(listSeperator))
            {
                throw new ArgumentException("The list seperator cannot be an empty string.", "listSeperator");
            }

            _inputStreamReader = inputStreamReader;
            ListSeperator = listSeperator;

            // Compiled once per importer and used for both the header and the data rows.
            _splitterRegex = new Regex(string.Format(CSV_REGEX_FORMAT, Regex.Escape(this.ListSeperator)), RegexOptions.Compiled);
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Gets the character that separates items in a list.
        /// </summary>
        public string ListSeperator { get; private set; }

        /// <summary>
        /// Loads all csv data into the CsvPayload.
        /// </summary>
        /// <returns>The CsvPayload of extracted data.</returns>
        public CsvExtraction ExtractCsvPayload()
        {
            // GetHeader runs first and also rewinds the reader; bad rows are collected and the
            // loop continues, and only a false result with no error ends it.
            var playload = new CsvPayload(GetHeader());

            var errors = new List<CsvParseError>();

            var finished = false;
            while (!finished)
            {
                IList<string> data;
                CsvParseError error;
                var success = TryGetNextLine(out data, out error);
                if (!success)
                {
                    if (error != null)
                    {
                        errors.Add(error);
                    }
                    else
                    {
                        finished = true;
                    }
                }
                else if (data.Count > playload.Header.Count)
                {
                    // A row wider than the header is reported like a bad row, and the rest is read on.
                    errors.Add(new CsvParseError(new List<int> { _currentRowCount }, string.Join(ListSeperator, data.ToArray()), "The row has more fields than the header"));
                }
                else
                {
                    playload.AddData(data);
                }
            }

            return new CsvExtraction(playload, errors);
        }

        public EnumerableCsvExtraction GetEnumerableExtraction()
        {
            return new EnumerableCsvExtraction(this);
        }

        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }

        #region Internal methods

        internal IList<string> GetHeader()
        {
            // Do this immediately so if we're going to report progress we can get to the right spot in the file
            if (_reportsProgress)
            {
                // Reads the whole stream to count its lines, then seeks back to the start.
                _totalRowCount = GetLineCount(_inputStreamReader);
            }
            else
            {
                _totalRowCount = -1;
                // Move the reader back to the first item.
                _inputStreamReader.BaseStream.Position = 0;
                _inputStreamReader.DiscardBufferedData();
            }

            _currentRowCount = 0;

            string line = null;
            // Leading empty lines are skipped before the header line is taken.
            while (string.IsNullOrEmpty(line))
            {
                line = _inputStreamReader.ReadLine();
                _currentRowCount++;
                if (string.IsNullOrEmpty(line) && _inputStreamReader.EndOfStream)
                {
                    // Empty doc
                    return null;
                }
            }

            _currentRowCount++;
            var header = _splitterRegex.Split(line).Select(Unquote).ToList();

            NotifyProgressChanged(_currentRowCount, _totalRowCount);

            return header;
        }

        internal bool TryGetNextLine(out IList<string> data, out CsvParseError error)
        {
            var actualLine = new StringBuilder();
            var actualLineNumbers = new List<int>();

            // Loop while there are lines still to read.
            var haveStartedPartial = false;
            string thisLine;
            // A blank line ends the loop just as the end of the stream does; with no partial row
            // pending, this is reported as the end with no error.
            while (!_inputStreamReader.EndOfStream && !string.IsNullOrEmpty(thisLine = _inputStreamReader.ReadLine()))
            {
                _currentRowCount++;
                // At this point we have data that we need to parse, but it might be a partial extract.  So let's check.

                string lineToProcess;
                // Combine lines if we're marked as partial.
                if (haveStartedPartial)
                {
                    // Since we have started a partial, this needs to be a continuance for it to parse
                    if (!IsContinuation(thisLine))
                    {
                        // The pending lines are returned as a bad row, and the line just read is
                        // not added to them.
                        error = new CsvParseError(actualLineNumbers, actualLine.ToString(), "The row is not a valid csv row");
                        actualLine.Length = 0;
                        // Don't return true because we need to read the next row for the next line to process.
                        NotifyProgressChanged(_currentRowCount, _totalRowCount);

                        data = null;
                        return false;
                    }

                    // The line break is kept inside the joined row, so the quoted field's value
                    // contains it.
                    actualLine.AppendLine();
                    actualLine.Append(thisLine);
                    actualLineNumbers.Add(_currentRowCount);
                    lineToProcess = actualLine.ToString();
                }
                else
                {
                    lineToProcess = thisLine;
                }

                // Example: the field "say ""hi""" loses its outer quotes and then its doubled
                // quotes, giving say "hi".
                if (AllFieldsTerminate(lineToProcess))
                {
                    // We have a complete line, parse and return true because we can traverse to the next coordinate.
                    var parsedData = _splitterRegex.Split(lineToProcess);
                    var outputData = new List<string>();
                    foreach (var inputData in parsedData)
                    {
                        outputData.Add(Unquote(inputData));
                    }

                    NotifyProgressChanged(_currentRowCount, _totalRowCount);

                    data = outputData;
                    error = null;
                    return true;
                }

                // The first incomplete line starts the pending row; later lines were already
                // appended above, so the loop simply reads on.
                if (!haveStartedPartial)
                {
                    actualLine.Append(thisLine);
                    actualLineNumbers.Add(_currentRowCount);
                    haveStartedPartial = true;
                }
                // Otherwise repeat and try to find the next line.
            }

            // The stream ended, or a blank line came, while a quoted field was still open, so the
            // pending lines are reported as a bad row.
            if (haveStartedPartial)
            {
                error = new CsvParseError(actualLineNumbers, actualLine.ToString(), "The row is not a valid csv row");
                actualLine.Length = 0;
                data = null;
                return false;
            }

            // Reached the end of the file
            data = null;
            error = null;
            return false;
        }

        #endregion

        #region Helper methods

        private static string Unquote(string inputData)
        {
            string value;
            if (inputData.Length > 0 && inputData[0] == '"' && inputData[inputData.Length - 1] == '"')
            {
                // remove opening/closing quotes
                value = inputData.Substring(1, inputData.Length - 2);
            }
            else
            {
                value = inputData;
            }

            // unescape double quotes
            return value.Replace(DOUBLE_DOUBLE_QUOTE, DOUBLE_QUOTE.ToString());
        }

        /// <summary>
        /// Only the last quote is examined. With a comma, a,"b,c is incomplete because its last
        /// quote is followed by b, while a,"b,c" is complete.
        /// </summary>
        private bool AllFieldsTerminate(string row)
        {
            var lastIndexOf = row.LastIndexOf(DOUBLE_QUOTE);
            if (lastIndexOf == -1)
            {
                return true; // No quotes at all, all field terminate.
            }
            if (lastIndexOf == row.Length - 1)
            {
                return true; // Last quote is at the end of the string, can't be another field
            }
            if (row.Length - 1 != lastIndexOf && row[lastIndexOf + 1].ToString() == ListSeperator)
            {
                return true; // Last quote is not at the end of the string, so check if its being followed by a list seperator, if so, again true.
            }
            return false;
        }

        private int GetLineCount(StreamReader streamReader)
        {
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            var i = 0;
            while (!_inputStreamReader.EndOfStream)
            {
                _inputStreamReader.ReadLine();
                i++;
            }
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            return i;
        }

        /// <summary>
        /// A continuation must close the open field with a quote followed by the separator or
        /// ending the line, and must not open a new quoted field before that point. With a comma,
        /// c",d and c" continue a row, while x,"y does not.
        /// </summary>
        private bool IsContinuation(string row)
        {
            if (string.IsNullOrEmpty(_fieldCloser))
            {
                _fieldCloser = string.Format(FIELD_CLOSER_FORMAT, ListSeperator);
            }
            var closerIndex = (row + ListSeperator).IndexOf(_fieldCloser);
            if (closerIndex == -1)
            {
                return false;
            }
            if (string.IsNullOrEmpty(_fieldOpener))
            {
                _fieldOpener = string.Format(FIELD_OPENER_FORMAT, ListSeperator);
            }
            var openerIndex = row.IndexOf(_fieldOpener);
            if (openerIndex == -1)
            {
                return true;
            }
            if (openerIndex > closerIndex)
            {
                return true;
            }

            return false;
        }

        private void NotifyProgressChanged(int rowsRead, int totalRows)
        {
            // Raised only when the importer was created to report progress and a handler is
            // attached.
            if (this.ProgressChanged != null && _reportsProgress)
            {
                ProgressChanged(this, new ProgressEventArgs(rowsRead, totalRows));
            }
        }

        #endregion
    }
}
