namespace SELVEREN.Common.Core.Units
{
	/// <summary>
	/// The metric or imperial system for display of database values.
	/// </summary>
	public enum UnitSystem
	{
		/// <summary>
		/// Typically signifies US customary units.
		/// </summary>
		Imperial = 0,
		/// <summary>
		/// SI units.
		/// </summary>
		Metric = 1
	}
}
