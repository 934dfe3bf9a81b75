/*
 * Wraps a GDI+ flat-API path handle. The handle is created in the constructor, figures are
 * appended through the Add methods, and GraphicsPlus draws or fills it through PathHandle. The
 * base constructor runs first, so GDI+ is started before GdipCreatePath is called. Each native
 * call returns a status, and any status other than Ok becomes a GraphicsPlusException.
 */
namespace System.Drawing.Drawing2D
{
	using SELVEREN.CFX;
	
	public sealed class GraphicsPath : GraphicsPlusBase
	{
		private IntPtr _pathHandle;
		
		public GraphicsPath(FillMode fillMode)
		{
			ThrowIfStatusError(NativeMethods.GdipCreatePath(fillMode, out _pathHandle),
			                   "Unable to create a path.");
		}
		public void AddLine(int x1, int y1, int x2, int y2)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathLine(_pathHandle, x1, y1, x2, y2),
			                   "Unable to add the line.");
		}
		/// <summary>
		/// A null array throws NullReferenceException on points.Length before the native call is
		/// made.
		/// </summary>
		public void AddLines(PointF[] points)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathLine2(_pathHandle, points, points.Length), "Unable to add the lines.");
		}
		public void AddEllipse(float x, float y, float width, float height)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathEllipse(_pathHandle, x, y, width, height), "Unable to add the ellipse.");
		}
		public void AddEllipse(int x, int y, int width, int height)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathEllipseI(_pathHandle, x, y, width, height), "Unable to add the ellipse.");
		}
		/// <summary>
		/// The integer rectangle goes to the int overload and so to GdipAddPathEllipseI. The
		/// RectangleF overload below goes to the float overload.
		/// </summary>
		public void AddEllipse(Rectangle bounds)
		{
			AddEllipse(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}
		public void AddEllipse(RectangleF bounds)
		{
			AddEllipse(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}
		public IntPtr PathHandle
		{
			get { return _pathHandle; }
		}
		/// <summary>
		/// The handle must be deleted before base.Dispose runs, because the base call sets Disposed
		/// and the check above would then skip deletion. Zeroing the handle makes any later dispose
		/// a no-op.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !Disposed && _pathHandle != IntPtr.Zero)
			{
				NativeMethods.GdipDeletePath(_pathHandle);
				_pathHandle = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}
		public void AddPolygon(PointF[] points)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathPolygon(_pathHandle, points, points.Length), "Unable to add polygon.");
		}
		public void AddRectangle(RectangleF rect)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathRectangle(_pathHandle, rect.X, rect.Y, rect.Width, rect.Height), "Unable to add rectangle.");
		}
		public void AddRectangle(Rectangle rect)
		{
			ThrowIfStatusError(NativeMethods.GdipAddPathRectangleI(_pathHandle, rect.X, rect.Y, rect.Width, rect.Height), "Unable to add rectangle.");
		}
	}
}
