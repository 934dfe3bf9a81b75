/*
 * The write-side counterpart of an IDataRecord row. Typed setters address a column by ordinal,
 * while the TrySet methods address it by name and return whether the column was found and set.
 * Record gives read access to the same row.
 */
namespace SELVEREN.Common.Data.SqlCe
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;

    public interface ISettableRecord
	{
		/// <summary>
		/// Lets the row be read through IDataRecord, for example with the DbDataHandler readers.
		/// </summary>
		IDataRecord Record { get; }

		void SetBoolean(int ordinal, bool value);

		void SetByte(int ordinal, byte value);

		/// <summary>
		/// Samples:
		/// record.SetBytes(i, 0, buffer, bytesRead, buffer.Length - bytesRead)
		/// record.SetBytes(0, 0, destinationBuffer, i, bufferSize - i);
		/// data.SetBytes(i, 0, buffer, 0, buffer.Length);
		/// </summary>
		void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length);

		void SetChar(int ordinal, char value);

		/// <summary>
		/// Copy an array of chars
		/// </summary>
		void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length);

		void SetDateTime(int ordinal, DateTime value);

		void SetDecimal(int ordinal, decimal value);

		void SetDefault(int ordinal);

		void SetDouble(int ordinal, double value);

		void SetFloat(int ordinal, float value);

		void SetGuid(int ordinal, Guid value);

		void SetInt16(int ordinal, Int16 value);

		void SetInt32(int ordinal, Int32 value);

		void SetInt64(int ordinal, Int64 value);

		void SetString(int ordinal, string value);

		void SetValue(int ordinal, object value);

		void SetValues(object[] values);

		/// <summary>
		/// Like TrySetString below, this and TrySetInt16 take a column name instead of an ordinal
		/// and return false when no column with that name is found.
		/// </summary>
		bool TrySetBoolean(string fieldName, bool value);
		
		bool TrySetInt16(string fieldName, Int16 value);

		/// <summary>
		/// Sets the value at the given column if an existing column with the given field name exists. If this object is not a query
		/// sourced <see cref="SqlCeResultSet"/> object, then this method call is expected to fail.
		/// </summary>
		/// <param name="fieldName">The name of the column to set.</param>
		/// <param name="value">The string value to set the column to.</param>
		/// <returns>Returns true if the column was found and set; false otherwise.</returns>
		bool TrySetString(string fieldName, string value);
	}
}
