/*
 * Maps between data records and a StringData table whose rows hold an Id, a string and a nullable
 * NextId, and supplies the SQL that creates that table. Every access goes through a fixed column
 * ordinal.
 */
using System.Collections.Generic;
using System.Data;

namespace SELVEREN.Common.Data.SqlCe
{
	public class StringDataTableMapper
	{
		/// <summary>
		/// These ordinals follow the column order of the CREATE TABLE in GetTableSchema: Id, Data,
		/// NextId.
		/// </summary>
		private const int DataOrdinal = 1;
		private const int IdOrdinal = 0;
		private const int NextIdOrdinal = 2;

		public static readonly string PrimaryKey = "PK_StringData_Id";
		public static readonly string TableName = "StringData";

		public string GetStringData(IDataRecord record)
		{
			return DbDataHandler.GetString(DataOrdinal, record);
		}

		public void FillRecord(ISettableRecord record, string value, int? nextId)
		{
			record.SetString(DataOrdinal, value);
			// A missing next id is written as null through SetValue, because SetInt32 takes only a
			// non-null int.
			if (!nextId.HasValue)
				record.SetValue(NextIdOrdinal, null);
			else
				record.SetInt32(NextIdOrdinal, nextId.Value);
		}

		public int? GetNextId(IDataReader record)
		{
			return DbDataHandler.GetNullableInt32(NextIdOrdinal, record);
		}

		public int GetId(IDataRecord record)
		{
			return DbDataHandler.GetInt32(IdOrdinal, record);
		}

		public static IList<string> GetTableSchema()
		{
			List<string> result = new List<string>();
			// Data is capped at nvarchar(200), and Id is an identity column, so FillRecord never
			// sets ordinal 0.
			result.Add("CREATE TABLE [" + TableName + "] ([Id] integer IDENTITY NOT NULL, [Data] nvarchar(200) NULL, [NextId] integer NULL);");
			result.Add("ALTER TABLE [" + TableName + "] ADD CONSTRAINT [" + PrimaryKey + "] PRIMARY KEY ([Id]);");
			return result;
		}
	}
}
