/*
 * Reads delimited text from a StreamReader into a header list and data rows, and returns them with
 * the rows it could not parse. The stream is read through once to count lines, then rewound and
 * parsed. ProgressChanged reports the physical line number reached against that count. A quoted
 * field that runs past a line end is joined with the following lines until its quotes close. Lines
 * that cannot be joined this way are reported as one parse error together with their line numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SELVEREN.Common.Events;
using CsvParseError = SELVEREN.GnssNav.Core.Csv.CsvParseError;

namespace SELVEREN.Common.Csv {
    public class CsvImporter {
        /// <summary>
        /// Matches the separator only when an even number of quotes follows it on the line, that
        /// is, outside a quoted field; with "," the line a,"b,c",d splits into a, "b,c" and d.
        /// </summary>
        private const string CSV_REGEX_FORMAT = "{0}(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";
        private const char DOUBLE_QUOTE = '"';
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";
        private const string FIELD_CLOSER_FORMAT = "\"{0}";
        private const string FIELD_OPENER_FORMAT = "{0}\"";
        private readonly StreamReader _inputStreamReader;
        private readonly Regex _splitterRegex;
        private string _fieldCloser;
        private string _fieldOpener;

        /// <summary>
        /// The separator comes from the current culture's list separator, so the expected delimiter
        /// follows the device's regional settings.
        /// </summary>
        public CsvImporter(StreamReader inputStreamReader) : this(inputStreamReader, CultureInfo.CurrentCulture.TextInfo.ListSeparator) {
        }

        public CsvImporter(StreamReader inputStreamReader, string listSeperator) {
            if (inputStreamReader == null) {
                throw new ArgumentNullException("inputStreamReader");
            }

            if (string.IsNullOrEmpty(listSeperator)) {
                throw new ArgumentException("The list seperator cannot be an empty string.", "listSeperator");
            }

            _inputStreamReader = inputStreamReader;
            ListSeperator = listSeperator;
            _splitterRegex = new Regex(String.Format(CSV_REGEX_FORMAT, Regex.Escape(ListSeperator)), RegexOptions.Compiled);
        }

        public string ListSeperator { get; private set; }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public CsvExtraction ExtractCsvPayload() {
            // Reads the whole stream once and seeks back to the start, so the stream must support
            // seeking.
            int totalRows = GetLineCount(_inputStreamReader);
            int current = 0;

            string row;

            // Try read the headers
            while (string.IsNullOrEmpty(row = _inputStreamReader.ReadLine())) {
                current++;

                // Check that we haven't hit the end of file and stop right away
                if (_inputStreamReader.EndOfStream) {
                    // If file is empty return null instead of an empty CsvPayload class
                    return null;
                }
            }

            current++;

            // We should have next row, the headers
            List<string> headers = _splitterRegex.Split(row).Select(field => UnquoteField(field)).ToList();

            // Notify the progress bar
            NotifyProgressChanged(current, totalRows);

            var payload = new CsvPayload(headers);

            var rowsWithParseError = new List<CsvParseError>();

            var rowsBeingProcessed = new StringBuilder();
            List<int> rowNumbersBeingProcessed = new List<int>();

            bool mLineContinuation = false;

            // The loop ends at end of stream or at the first empty line, so lines after an empty
            // line are never read.
            while (!_inputStreamReader.EndOfStream && !string.IsNullOrEmpty(row = _inputStreamReader.ReadLine())) {
                current++;

                string rowToProcess;

                if (mLineContinuation) {
                    // A line continues the buffered row only if it closes the open quoted field
                    // before opening a new one; the joined text keeps the line break inside the
                    // field.
                    if (IsContinuation(row)) {
                        rowsBeingProcessed.AppendLine();
                        rowsBeingProcessed.Append(row);
                        rowNumbersBeingProcessed.Add(current);

                        rowToProcess = rowsBeingProcessed.ToString();
                    } else {
                        // The buffered lines never closed their quoted field, so they become one
                        // error listing all their line numbers, and the current line is parsed on
                        // its own.
                        rowsWithParseError.Add(new CsvParseError(rowNumbersBeingProcessed, rowsBeingProcessed.ToString(),
                                                                 "The row is not a valid csv row"));

                        rowsBeingProcessed.Length = 0;
                        rowNumbersBeingProcessed = new List<int>();
                        mLineContinuation = false;
                        rowToProcess = row;

                        // Notify the progress bar
                        NotifyProgressChanged(current, totalRows);
                    }
                } else {
                    rowToProcess = row;
                }

                if (AllFieldsTerminate(rowToProcess)) {
                    string[] fields = _splitterRegex.Split(rowToProcess);

                    var rowList = new List<string>();

                    foreach (string field in fields) {
                        string fieldToStore;

                        // Surrounding quotes are stripped and doubled quotes collapsed: "say
                        // ""hi""" becomes say ""hi"" and then say "hi".
                        if (field.Length > 0 && field[0] == DOUBLE_QUOTE && field[field.Length - 1] == DOUBLE_QUOTE) {
                            fieldToStore = field.Substring(1, field.Length - 2);
                        } else {
                            fieldToStore = field;
                        }

                        fieldToStore = fieldToStore.Replace(DOUBLE_DOUBLE_QUOTE, DOUBLE_QUOTE.ToString());
                        rowList.Add(fieldToStore);
                    }

                    payload.AddData(rowList);

                    // A joined row is complete, so the next line starts a row of its own.
                    rowsBeingProcessed.Length = 0;
                    rowNumbersBeingProcessed = new List<int>();
                    mLineContinuation = false;

                    // Notify the progress bar
                    NotifyProgressChanged(current, totalRows);
                } else if (mLineContinuation == false) {
                    // Starts buffering a row whose last quoted field is still open, keeping its
                    // line number so a later error can report every physical line involved.
                    rowsBeingProcessed.Append(row);
                    rowNumbersBeingProcessed.Add(current);
                    mLineContinuation = true;
                }
            }

            // A field still open when input ends becomes a final parse error.
            if (mLineContinuation) {
                rowsWithParseError.Add(
                    new CsvParseError(rowNumbersBeingProcessed, rowsBeingProcessed.ToString(),
                                      "The row is not a valid csv row"));

                rowsBeingProcessed.Length = 0;
            }

            return new CsvExtraction(payload, rowsWithParseError);
        }

        private void NotifyProgressChanged(int rowsRead, int totalRows) {
            if (ProgressChanged != null) {
                ProgressChanged(this, new ProgressEventArgs(rowsRead, totalRows));
            }
        }

        private int GetLineCount(StreamReader streamReader) {
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            int lineCount = 0;

            while (!_inputStreamReader.EndOfStream) {
                _inputStreamReader.ReadLine();
                lineCount = lineCount + 1;
            }

            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            streamReader.DiscardBufferedData();

            if (streamReader.Peek() == '\uFEFF') {
                streamReader.Read();
            }

            return lineCount;
        }

        private static string UnquoteField(string field) {
            string fieldToStore;

            if (field.Length > 1 && field[0] == DOUBLE_QUOTE && field[field.Length - 1] == DOUBLE_QUOTE) {
                fieldToStore = field.Substring(1, field.Length - 2);
            } else {
                fieldToStore = field;
            }

            return fieldToStore.Replace(DOUBLE_DOUBLE_QUOTE, DOUBLE_QUOTE.ToString());
        }

        /// <summary>
        /// A row counts as complete when it has no quote, ends with a quote, or its last quote is
        /// directly followed by the separator; with ",", a,"b",c is complete (quote then comma) but
        /// a,"b is not (quote then b).
        /// </summary>
        private bool AllFieldsTerminate(string row) {
            int lastDoubleQuote = row.LastIndexOf(DOUBLE_QUOTE);

            if (lastDoubleQuote == -1) {
                return true;
            }

            if (lastDoubleQuote == row.Length - 1) {
                return true;
            }

            return row.Length - 1 == lastDoubleQuote || row[lastDoubleQuote + 1].ToString() != ListSeperator ? false : true;
        }

        /// <summary>
        /// The closer is quote plus separator and the opener is separator plus quote; both are
        /// built once and cached. A quote at the end of the line also closes, as in the last
        /// column. With ",", text",5 and text" are continuations because they have a closer and
        /// no opener. x,"y",z is not, because its opener at index 1 comes before its closer at
        /// index 4.
        /// </summary>
        private bool IsContinuation(string row) {
            if (string.IsNullOrEmpty(_fieldCloser)) {
                _fieldCloser = string.Format(FIELD_CLOSER_FORMAT, ListSeperator);
            }

            int endIndex = (row + ListSeperator).IndexOf(_fieldCloser);

            if (endIndex == -1) {
                return false;
            }

            if (string.IsNullOrEmpty(_fieldOpener)) {
                _fieldOpener = string.Format(FIELD_OPENER_FORMAT, ListSeperator);
            }

            int startIndex = row.IndexOf(_fieldOpener);

            if (startIndex == -1) {
                return true;
            }

            return startIndex > endIndex ? true : false;
        }
    }
}
