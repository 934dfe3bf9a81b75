using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELVEREN.Common.Csv
{
    public class CsvPayload
    {
        private readonly IList<string> _header;
        private readonly IEnumerable<IList<string>> _data;

        /// <summary>
        /// Csv data container which is used by reader and writer. Implies that all lines are the same length.
        /// </summary>
        public CsvPayload(IList<string> header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            _header = header;
            _data = new List<IList<string>>();
        }

        /// <summary>
        /// Csv data container which is used by reader and writer. Implies that all lines are the same length.
        /// </summary>
        public CsvPayload(IList<string> header, IEnumerable<IList<string>> data)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            _header = header;
            _data = data;
        }

        public ReadOnlyCollection<string> Header
        {
            get
            {
                return new ReadOnlyCollection<string>(_header);
            }
        }

        public IEnumerable<IList<string>> Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Adds a line of data. Only possible when the data is held in a list.
        /// </summary>
        /// <param name="data">Values of the line.</param>
        public void AddData(IList<string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var list = _data as IList<IList<string>>;

            if (list != null)
            {
                list.Add(data);
                return;
            }

            throw new InvalidOperationException(
                    string.Format("The data {0} is not a list so AddData cannot be used", data));
        }
    }
}
