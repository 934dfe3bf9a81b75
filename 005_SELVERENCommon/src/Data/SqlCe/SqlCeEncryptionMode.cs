/*
 * Chooses which variant of database encryption to use. The explicit values 0 to 2 let the mode be
 * stored as an integer, and the attached naming suppressions affect only code analysis.
 */
namespace SELVEREN.Common.Data.SqlCe
{
	/// <summary>
	/// PPC2003 Compatibility Requires SQL Server CE 3.0 SP1 or higher.
	/// </summary>
	public enum SqlCeEncryptionMode
	{
		/// <summary>
		/// Use the version of encryption that is the latest for the engine.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
		EngineDefault = 0,
		/// <summary>
		/// The default for the platform that the engine runs on.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
		PlatformDefault = 1,
		/// <summary>
		/// Selects the variant that the enum-level note ties to SQL Server CE 3.0 SP1.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
		Ppc2003Compatibility = 2
	}
}
