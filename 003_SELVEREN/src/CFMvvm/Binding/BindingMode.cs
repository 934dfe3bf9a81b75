namespace SELVEREN.CFMvvm.Binding
{
	/// <summary>
	/// The direction of a property binding.
	/// </summary>
	public enum BindingMode
	{
		/// <summary>The source is copied into the target only.</summary>
		OneWay,

		/// <summary>The source is copied into the target, and target changes are written back.</summary>
		TwoWay
	}
}
