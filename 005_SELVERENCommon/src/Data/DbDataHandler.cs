/*
 * Static readers that check IsDBNull before calling the typed IDataRecord getter, so DBNull turns
 * into a fixed fallback. The fallbacks are false, 0, 0.0, Guid.Empty, default(DateTime) or an
 * empty byte array, and null for strings and the GetNullable variants. The object-based overloads
 * do the same for raw field values by comparing them with DBNull.Value. The by-name TryGet methods
 * resolve the column ordinal first and then reuse the ordinal readers. None of them converts
 * between types, so a column whose stored type differs from the getter is left to the provider's
 * getter.
 */
namespace SELVEREN.Common.Data
{
	using System;
	using System.Data;
	using System.Data.SqlTypes;

	/// <summary>
	/// Provides methods useful for converting IDataRecord fields to specific data types without
	/// the danger of having to call the IDataRecord conversion methods like GetInt32, GetDateTime, etc.
	/// when the field contains a DBNull value.
	/// </summary>
	public static class DbDataHandler
	{
		/// <summary>
		/// Determines if the given DateTime is a valid argument to methods in this class as well
		/// as all data types that are decoded from the database.
		/// </summary>
		/// <param name="dateTime">A DateTime value to check for validity.</param>
		/// <returns>Returns true if the given value is a valid <see cref="DateTime"/>; false otherwise.</returns>
		public static bool IsValidDateTime(DateTime dateTime)
		{
			// Both bounds fall at midnight, so a value later on the last day of year 9999 returns
			// false. default(DateTime), which GetDateTime returns for DBNull, lies below the lower
			// bound and also returns false, so this method can test that result.
			DateTime dbMaxDateTime = new DateTime(9999, 12, 31);
			DateTime dbMinDateTime = new DateTime(1753, 1, 1);
			return (dateTime >= dbMinDateTime) && (dateTime <= dbMaxDateTime);
		}

		#region Generic Data Handlers

		/// <summary>
		/// Gets the data at a specific ordinal as a boolean value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a boolean, in the specified column.  If the value in the column is DBNull, then false is returned.</returns>
		public static bool GetBoolean(int ordinal, IDataRecord record)
		{
			// The && short-circuits, so record.GetBoolean is never reached for a DBNull column. A
			// stored false and DBNull both come back as false.
			return ((!record.IsDBNull(ordinal)) && (record.GetBoolean(ordinal)));
		}

		/// <summary>
		/// Converts the given value to a boolean.
		/// </summary>
		/// <param name="value">The value to convert to boolean.</param>
		/// <returns>Returns true if the boolean value should be true (e.g. bit value of 1); false otherwise.</returns>
		public static bool GetBoolean(long value)
		{
			// Only exactly 1 maps to true, so 0, 2 and -1 all give false.
			return (value == 1);
		}

		/// <summary>
		/// Converts the given value to a boolean.
		/// </summary>
		/// <param name="value">The value to convert to boolean.</param>
		/// <returns>Returns true if the boolean value should be true (e.g. bit value of 1); false otherwise.</returns>
		public static bool GetBoolean(int value)
		{
			// Same rule as the long overload: 1 gives true and any other int gives false.
			return (value == 1);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a byte array.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a byte array, in the specified column.  If the value in the column is DBNull, then an empty
		/// byte array is returned; if the value in the column is not a byte array, then null is returned.</returns>
		public static byte[] GetByteArray(int ordinal, IDataRecord record)
		{
			// DBNull and a non-binary value stay distinguishable. DBNull gives a zero-length
			// array, while a value of another type, such as a string, fails the as cast and yields
			// null.
			if (record.IsDBNull(ordinal))
			{
				return (new byte[0]);
			}
			return (record.GetValue(ordinal) as byte[]);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a DateTime value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a DateTime, in the specified column.  If the value in the column is DBNull,
		/// then default(DateTime) is returned.</returns>
		public static DateTime GetDateTime(int ordinal, IDataRecord record)
		{
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetDateTime(ordinal));
			}
			return (default(DateTime));
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a double value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a double, in the specified column.  If the value in the column is DBNull,
		/// then 0.0 is returned.</returns>
		public static double GetDouble(int ordinal, IDataRecord record)
		{
			// A stored 0.0 and DBNull give the same result; GetNullableDouble keeps them apart.
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetDouble(ordinal));
			}
			return (0.0);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as an Int16 value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as an Int16, in the specified column.  If the value in the column is DBNull,
		/// then 0 is returned.</returns>
		public static short GetInt16(int ordinal, IDataRecord record)
		{
			// A 0 result here is ambiguous in the same way; GetNullableInt16 returns null for
			// DBNull instead.
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetInt16(ordinal));
			}
			return (0);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as an Int32 value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as an Int32, in the specified column.  If the value in the column is DBNull,
		/// then 0 is returned.</returns>
		public static int GetInt32(int ordinal, IDataRecord record)
		{
			// Same 0 fallback as GetInt16. Use GetNullableInt32 when a stored 0 must differ from a
			// missing value.
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetInt32(ordinal));
			}
			return (0);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a GUID value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a GUID, in the specified column.  If the value in the column is DBNull,
		/// then Guid.Empty is returned.</returns>
		public static Guid GetGuid(int ordinal, IDataRecord record)
		{
			// Guid.Empty marks DBNull; GetNullableGuid returns null instead.
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetGuid(ordinal));
			}
			return (Guid.Empty);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a Guid? value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a Guid?, in the specified column.  If the value in the column is DBNull,
		/// then null is returned.</returns>
		public static Guid? GetNullableGuid(int ordinal, IDataRecord record)
		{
			// The Guid result converts implicitly to Guid?, so a present value never comes back as
			// null.
			if (record.IsDBNull(ordinal))
			{
				return (null);
			}
			return (record.GetGuid(ordinal));
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a Int16? value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a short?, in the specified column.  If the value in the column is DBNull,
		/// then null is returned.</returns>
		public static short? GetNullableInt16(int ordinal, IDataRecord record)
		{
			if (record.IsDBNull(ordinal))
			{
				return (null);
			}
			return (record.GetInt16(ordinal));
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a Int32? value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a int?, in the specified column.  If the value in the column is DBNull,
		/// then null is returned.</returns>
		public static int? GetNullableInt32(int ordinal, IDataRecord record)
		{
			if (record.IsDBNull(ordinal))
			{
				return (null);
			}
			return (record.GetInt32(ordinal));
		}

		/// <summary>
		/// Converts a column value to an int? value.
		/// </summary>
		/// <param name="value">The column value.</param>
		/// <returns>The value as an int?.  If the value is DBNull, then null is returned.</returns>
		public static int? GetNullableInt32(object value)
		{
			// The test is against the DBNull.Value singleton, not C# null. A null argument falls
			// through to Convert.ToInt32, which returns 0 rather than null.
			if (value == DBNull.Value)
			{
				return (null);
			}
			// Convert.ToInt32 accepts any IConvertible: a boxed long 42 gives 42 and the string
			// "7" gives 7. A double is rounded to the nearest even integer, so 2.5 becomes 2 and
			// 3.5 becomes 4. A value beyond the int range throws OverflowException.
			return (Convert.ToInt32(value));
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a string value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a string, in the specified column.  If the value in the column is DBNull,
		/// then null is returned.</returns>
		public static string GetString(int ordinal, IDataRecord record)
		{
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetString(ordinal));
			}
			return (null);
		}

		/// <summary>
		/// Gets the string value from a data value.
		/// </summary>
		/// <param name="value">The value of a field to convert to <see cref="String"/>.</param>
		/// <returns>The string value of the given parameter, or an empty string if the value is DBNull.</returns>
		public static string GetString(object value)
		{
			// Unlike GetString(int, IDataRecord), this overload turns DBNull into an empty string,
			// not null.
			if (value == DBNull.Value)
			{
				return (string.Empty);
			}
			// The cast does no conversion. C# null passes through as null, and a non-string value
			// such as a boxed int throws InvalidCastException.
			return ((string)value);
		}

		/// <summary>
		/// Gets the data in the given column as a nullable boolean value (bool?).
		/// </summary>
		/// <param name="fieldName">The name of the column to read.</param>
		/// <param name="record">The source record.</param>
		/// <returns>The value as a boolean, or null if the column is not found.  A DBNull value is returned as false.</returns>
		public static bool? TryGetBoolean(string fieldName, IDataRecord record)
		{
			// The column is looked up by name, which gives three outcomes. No matching column
			// gives null, DBNull or a stored false gives false, and otherwise the stored value is
			// returned.
			int schemaOrdinal;
			bool columnExistsInSchema = record.TryGetOrdinal(fieldName, out schemaOrdinal);
			if (columnExistsInSchema)
			{
				return (GetBoolean(schemaOrdinal, record));
			}
			return (null);
		}

		/// <summary>
		/// Gets the data in the given column as a string value.
		/// </summary>
		/// <param name="fieldName">The name of the column to read.</param>
		/// <param name="record">The source record.</param>
		/// <returns>The value as a string, or null if the column is not found, or is DBNull.</returns>
		public static string TryGetString(string fieldName, IDataRecord record)
		{
			// A missing column and a DBNull value both return null, so the result alone cannot
			// tell them apart.
			int schemaOrdinal;
			bool columnExistsInSchema = record.TryGetOrdinal(fieldName, out schemaOrdinal);
			if (columnExistsInSchema)
			{
				return (GetString(schemaOrdinal, record));
			}
			return (null);
		}

		/// <summary>
		/// Takes a nullable value type and wraps it in a boxed type, unless the nullable value is null (unassigned), then it returns null
		/// instead of the boxed value type.
		/// </summary>
		/// <typeparam name="T">The generic value type to wrap.</typeparam>
		/// <param name="val">The nullable value type to unwrap.</param>
		/// <returns>Returns the wrapped nullable value type, or a null reference if the nullable is null.</returns>
		public static object UnwrapNullable<T>(this T? val) where T : struct
		{
			// Casting val.Value keeps the boxed type as T, so an int? holding 5 becomes a boxed
			// int 5. An empty nullable becomes a null reference, not DBNull.Value, and callers
			// that need DBNull must convert it themselves.
			return (val.HasValue ? (object)val.Value : null);
		}

		/// <summary>
		/// Gets the data at a specific ordinal as a double? value.
		/// </summary>
		/// <param name="ordinal">The column ordinal.</param>
		/// <param name="record">The record to retrieve the value from.</param>
		/// <returns>The value, as a double?, in the specified column.  If the value in the column is DBNull,
		/// then null is returned.</returns>
		public static double? GetNullableDouble(int ordinal, IDataRecord record)
		{
			// Mirrors GetDouble, but returns null in place of 0.0 for DBNull.
			if (!record.IsDBNull(ordinal))
			{
				return (record.GetDouble(ordinal));
			}
			return (null);
		}

		#endregion
	}
}
