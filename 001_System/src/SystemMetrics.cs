/*
 * Reads the height of a single-line menu bar, in pixels, from GetSystemMetrics.
 */
namespace System
{
	using SELVEREN.CFX;
	
	public static class SystemMetrics
	{
		public static int MenuHeight
		{
			get
			{
				return NativeMethods.GetSystemMetrics(SystemMetric.SM_CYMENU);
			}
		}
	}
}
