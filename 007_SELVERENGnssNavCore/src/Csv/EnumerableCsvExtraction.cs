/*
 * Presents a CsvImporter as a lazily read sequence of parsed rows. The header is taken once when
 * the object is built. Each row is then pulled through TryGetNextLine as the sequence is
 * enumerated. A line that reads successfully is yielded. A failure that carries an error is
 * recorded in ParseErrors and skipped. A failure with no error ends the sequence. Progress
 * subscribers attach directly to the importer's own ProgressChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SELVEREN.GnssNav.Core.Csv
{
    public class EnumerableCsvExtraction : IEnumerable<IList<string>>
    {
        private readonly CsvImporter _importer;

        internal EnumerableCsvExtraction(CsvImporter importer)
        {
            _importer = importer;
            ParseErrors = new List<CsvParseError>();
            // The header is read here, before any row is requested, so it is consumed ahead of the
            // first TryGetNextLine call.
            Header = _importer.GetHeader();
        }

        /// <summary>
        /// ProgressChanged event for notifications of parse progress.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged
        {
            add
            {
                if (_importer == null) return;
                _importer.ProgressChanged += value;
            }
            remove
            {
                if (_importer == null) return;
                _importer.ProgressChanged -= value;
            }
        }

        
        public IList<string> Header { get; private set; }
        public IList<CsvParseError> ParseErrors { get; private set; }

        /// <summary>
        /// ParseErrors is never cleared, so errors from every pass over this enumerable accumulate
        /// in the same list.
        /// </summary>
        public IEnumerator<IList<string>> GetEnumerator()
        {
            var finished = false;
            while (!finished)
            {
                IList<string> data;
                CsvParseError error;
                if (!_importer.TryGetNextLine(out data, out error))
                {
                    if (error != null)
                    {
                        ParseErrors.Add(error);
                    }
                    else
                    {
                        finished = true;
                    }
                }
                else
                {
                    yield return data;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
