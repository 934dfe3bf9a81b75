namespace SELVEREN.Common.Data.SqlCe
{
	/// <summary>
	/// Specifies the access mode allowed for the file.  SharedRead requires the ssceqp.dll be present.
	/// </summary>
	public enum SqlCeFileMode
	{
		/// <summary>
		/// The file is opened for reading and writing.  This is the default.
		/// </summary>
		ReadWrite = 0,
		/// <summary>
		/// The file is opened for reading only.
		/// </summary>
		ReadOnly = 1,
		/// <summary>
		/// The file is opened for exclusive reading and writing.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		Exclusive = 2,
		/// <summary>
		/// The file is opened for reading and writing, but allow simultaneous read-only access from other users.
		/// If set, this will cause the ssceqp110.dll and ssceqp30.dll files to be loaded at runtime.
		/// </summary>
		SharedRead = 3
	}
}
