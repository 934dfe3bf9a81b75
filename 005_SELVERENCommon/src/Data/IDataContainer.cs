/*
 * A disposable wrapper around a typed Storage object, with Open and Close, an IsOpen flag, a
 * CanUpdate check before Update, and project version info.
 */
namespace SELVEREN.Common.Data
{
	using System;
	using System.Data.Common;
	using SELVEREN.Common.Csv;
	using SELVEREN.Common.Data;
	using SELVEREN.Common.IO;
	using SELVEREN.Common.Logging;
	using System.Data.SqlServerCe;

	public interface IDataContainer<T> : IDisposable
	{
		T Storage { get; }

		bool IsOpen { get; }

		bool CanUpdate();

		SELVEREN.Common.Data.SqlCe.ProjectVersionInfo GetProjectVersionInfo();

		void Update();

		void Open();

		/// <summary>
		/// Closes database
		/// </summary>
		void Close();
	}
}
