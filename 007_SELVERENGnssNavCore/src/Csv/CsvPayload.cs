/*
 * Holds one CSV table: a fixed header row plus data rows added one at a time after a width check.
 * Header, Data and the enumerator all expose the live lists, so rows added later also appear
 * through a view obtained earlier. Enumeration yields data rows only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELVEREN.GnssNav.Core.Csv
{
    public class CsvPayload : IEnumerable<IList<string>> 
    {
        private readonly IList<string> _header;
        private readonly IList<IList<string>> _data;
        public CsvPayload(IList<string> header)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            _header = header;
            _data = new List<IList<string>>();
        }

        public ReadOnlyCollection<string> Header
        {
            get { return new ReadOnlyCollection<string>(_header); }
        }

        public ReadOnlyCollection<IList<string>> Data
        {
            get { return new ReadOnlyCollection<IList<string>>(_data); }
        }

        /// <summary>
        /// A row may be shorter than the header but not longer: with a three-column header, a
        /// four-cell row throws, while a two-cell row is stored as it is.
        /// </summary>
        public void AddData(IList<string> data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (data.Count > Header.Count)
                throw new ArgumentException("The data has more entries than the number of available columns for this data group.");

            _data.Add(data);
        }

        #region IEnumerable
        public virtual IEnumerator<IList<string>> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
