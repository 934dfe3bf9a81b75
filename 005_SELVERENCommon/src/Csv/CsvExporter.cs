/*
 * Writes rows of string fields as delimited text, quoting fields that need it, and lets another
 * thread stop an export in progress. ExportCsvPayload optionally writes the header, works out the
 * row total, then raises ProgressChanged for each row before writing it. Cancel clears _exporting
 * and waits on _cancelEvent, which the export loop sets once it sees the cleared flag at its next
 * row check; both fields are shared between threads and guarded by locking on the instance. The
 * static helpers build a row or escape a single field and can be used on their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SELVEREN.Common.Csv
{
    public class CsvExporter
    {
        private const string DOUBLE_QUOTE = "\"";
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";
        private const string QUOTED_FIELD_FORMAT = "\"{0}\"";


        private readonly StreamWriter _outputStream;
        private bool _exporting;
        /// <summary>
        /// Created fresh for each export, set by the loop when it stops on a cancel request, and
        /// closed when the export ends.
        /// </summary>
        private ManualResetEvent _cancelEvent;

        /// <summary>
        /// Uses the current culture's list separator, which is not always a comma.
        /// </summary>
        public CsvExporter(StreamWriter outputStream)
            : this(outputStream, CultureInfo.CurrentCulture.TextInfo.ListSeparator)
        {
        }

        public CsvExporter(StreamWriter outputStream, string separatorCharacter)
        {
            if(outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            if (string.IsNullOrEmpty(separatorCharacter))
            {
                throw new ArgumentNullException("separatorCharacter");
            }
            _outputStream = outputStream;
            ListSeperator = separatorCharacter;
        }

        public string ListSeperator { get; private set; }
  
        /// <summary>
        /// Raised on the exporting thread once per row, before that row is written, with the
        /// completed count starting at 1.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public void ExportCsvPayload(CsvPayload csvPayload)
        {
            ExportCsvPayload(csvPayload, true);
        }

        public void ExportCsvPayload(CsvPayload csvPayload, bool includeHeader)
        {
            if(csvPayload == null)
            {
                throw new ArgumentNullException("csvPayload");
            }
            lock (this)
            {
                _exporting = true;

                if (_cancelEvent != null)
                {
                    // Closes an event left over from an earlier export before replacing it.
                    _cancelEvent.Close();    
                }
                
                _cancelEvent = new ManualResetEvent(false);
            }

            try
            {
                if (includeHeader)
                {
                    var headers = GetDelimitedCsvRow(csvPayload.Header, ListSeperator);
                    _outputStream.WriteLine(headers);
                }
                var i = 0;

                int count;
                // Takes the total cheaply from IList or ICollection; otherwise Count() enumerates
                // the data an extra time before the write loop.
                var dataAsList = csvPayload.Data as IList<IList<string>>;

                if (dataAsList != null)
                {
                    count = dataAsList.Count;
                }
                else
                {
                    var dataAsCollection = csvPayload.Data as ICollection;

                    count = dataAsCollection != null ? dataAsCollection.Count : csvPayload.Data.Count();
                }

                foreach (var row in csvPayload.Data)
                {
                    lock (this)
                    {
                        // Checked once per row, so a cancel takes effect before the next row is
                        // written; rows already written stay in the output.
                        if(!_exporting)
                        {
                            if (_cancelEvent != null)
                            {
                                _cancelEvent.Set();
                            }
                            break;
                        }
                    }
                    // Null rows still advance the count and progress but write no line, so
                    // progress can reach the total with fewer lines written.
                    i++;
                    NotifyProgressChanged(i, count);
                    if (row != null)
                    {
                        var currentRow = GetDelimitedCsvRow(row, ListSeperator);
                        _outputStream.WriteLine(currentRow);
                    }
                }
               
                // Also reached after the cancel break, so rows written before the stop are
                // flushed.
                _outputStream.Flush();
            }
            finally 
            {
                lock (this)
                {
                    _exporting = false;
                    if(_cancelEvent != null && _cancelEvent != null)
                    {
                        _cancelEvent.Set();
                        _cancelEvent.Close();
                    }
                }
            }
        }
     
        public bool Cancel()
        {
            return Cancel(5000);
        }

        //returns true if the export has been cancelled
        //or false if the export is still going on.
        public bool Cancel(int timeout)
        {

            // Returns false at once when no export is running.
            ManualResetEvent cancelEvent;
            lock (this)
            {
                if (!_exporting || _cancelEvent == null)
                {
                    return false;
                }
                _exporting = false;
                cancelEvent = _cancelEvent;
            }
            {
                // Blocks until the loop sets the event at its next row check or until the timeout
                // in milliseconds passes, 5000 by default.
                bool res;
                try
                {
                    res = cancelEvent.WaitOne(timeout);
                }
                catch (ObjectDisposedException)
                {
                    res = true;
                }

                lock (this)
                {
                    if (_cancelEvent != null)
                    {
                        _cancelEvent.Close();
                    }
                    _cancelEvent = null;
                }
                return res;
            }
        }

        private void NotifyProgressChanged(int completed, int total)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressEventArgs(completed, total));
            }
        }

        public static string GetDelimitedCsvRow(IList<string> data)
        {
            return GetDelimitedCsvRow(data, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
        }
        /// <summary>
        /// Cleans each field and joins the fields with the separator, adding none after the last;
        /// for example, [a, "b,c"] with a comma gives a,"b,c", and an empty list gives an empty
        /// string.
        /// </summary>
        public static string GetDelimitedCsvRow(IList<string> data, string seperator)
        {
            var sb = new StringBuilder();
            if (data.Count == 0)
            {
                return string.Empty;
            }
            for (var i = 0; i < data.Count - 1; i++)
            {
                var currentField2 = GetCleanCsvField(data[i], seperator);
                sb.Append(currentField2);
                sb.Append(seperator);
            }
            var currentField = GetCleanCsvField(data[data.Count - 1], seperator);
            sb.Append(currentField);
            return sb.ToString();
        }

        public static string GetCleanCsvField(string field)
        {
            return GetCleanCsvField(field, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
        }

        /// <summary>
        /// Null becomes empty, and an empty field is written as two quotes. Embedded quotes are
        /// doubled, and the field is wrapped in quotes when it held a quote, contains the separator
        /// or a line feed or carriage return, or starts or ends with a space; for example, He said "hi"
        /// becomes "He said ""hi""".
        /// </summary>
        public static string GetCleanCsvField(string field, string seperator)
        {
            if (field == null)
            {
                field = string.Empty;
            }
            if (field.Length == 0)
            {
                return DOUBLE_DOUBLE_QUOTE;
            }
            var result = field;
            var mustQuote = false;

            if (result.Contains(DOUBLE_QUOTE))
            {
                result = result.Replace(DOUBLE_QUOTE, DOUBLE_DOUBLE_QUOTE);
                mustQuote = true;
            }
            // A field that already had quotes doubled is quoted anyway, so the other tests are
            // skipped.
            if (!mustQuote)
            {
                mustQuote = result.Contains(seperator) || result.Contains("\n") || result.Contains("\r") ||
                            result[0] == ' ' || result[result.Length - 1] == ' ';
            }
            if (mustQuote)
            {
                result = string.Format(QUOTED_FIELD_FORMAT, result);
            }
            
            return result;
        }
       
    }
}
