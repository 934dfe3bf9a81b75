using System;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Static class for building <see cref="ISettableRecord"/> from <see cref="SqlCeResultSet"/> or <see cref="SqlCeUpdatableRecord"/>.
    /// </summary>
    public static class SettableRecordExtensions
    {
        /// <summary>
        /// Converts a <see cref="SqlCeResultSet" /> to <see cref="SettableRecord" />.
        /// </summary>
        /// <param name="resultSet">The result set.</param>
        public static SettableRecord ToSettableRecord(this SqlCeResultSet resultSet)
        {
            return new SettableRecord(resultSet);
        }

        /// <summary>
        /// Converts the SqlCeUpdatableRecord to a SettableRecord.
        /// </summary>
        public static SettableRecord ToSettableRecord(this SqlCeUpdatableRecord updatableRecord)
        {
            return new SettableRecord(updatableRecord);
        }

        /// <summary>
        /// Looks up the record's ordinal by the column name.  If the column 
        /// isn't found, the ordinal will be given the value of -1 and the 
        /// method will return false.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> type.</param>
        /// <param name="columName">The column name to find.</param>
        /// <param name="ordinal">When successful, will return the ordinal.</param>
        /// <returns>Returns true if the column name is found in the SQL table, 
        /// otherwise false.</returns>
        public static bool TryGetOrdinal(this ISettableRecord record, 
            String columName, out int ordinal)
        {
            try
            {
                ordinal = record.Record.GetOrdinal(columName);
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                ordinal = -1;
                return false;
            }
        }

    }
}
