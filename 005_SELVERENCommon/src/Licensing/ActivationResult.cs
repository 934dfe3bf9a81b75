/*
 * The outcomes a license activation attempt can report.
 */
namespace SELVEREN.Common.Licensing
{
	public enum ActivationResult
	{
		Success,
		InvalidSerialNumber,
		MultipleActivations,
		Error,
		InvalidUnlockCode,
		Expired
	}
}
