using System;
using System.Data;

namespace SELVEREN.Common.Data
{
    /// <summary>
    /// Extensions for the <see cref="IDataRecord"/> interface.
    /// </summary>
    public static class DataRecordExtensions
    {
        /// <summary>
        /// Looks up the record's ordinal by the column name.  If the column 
        /// isn't found, the ordinal will be given the value of -1 and the 
        /// method will return false.
        /// </summary>
        /// <param name="record">The instance of the <see cref="IDataRecord"/>.
        /// </param>
        /// <param name="columName">Name of the column in the SQL. 
        /// Supported in SQL 2005+</param>
        /// <param name="ordinal">When successful, will return the ordinal.</param>
        /// <returns>Returns true if the column name is found in the SQL, 
        /// otherwise false.</returns>
        public static bool TryGetOrdinal(this IDataRecord record, string columName, out int ordinal)
        {
            try
            {
                // System.Data.SQLite answers -1 for a missing column instead of throwing.
                ordinal = record.GetOrdinal(columName);
                return ordinal >= 0;
            }
            catch (IndexOutOfRangeException)
            {
                ordinal = -1;
                return false;
            }
        }
    }
}
