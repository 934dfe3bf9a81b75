/*
 * Wraps a GDI+ graphics handle taken either from a Graphics's HDC or from an ImagePlus. Most
 * drawing calls go straight to the flat API. Ellipse-from-rectangle, lines and polygons are built
 * into a temporary GraphicsPath that is drawn or filled and then disposed. Clip, ClipBounds and
 * Clear go through a GraphicsPlusFallback that lives only for the call. The world transform is
 * cached in _transform until it is set or rotated.
 */
namespace System.Drawing
{
	using SELVEREN.CFX;
	using System.Drawing.Drawing2D;
	
	public sealed class GraphicsPlus : GraphicsPlusBase
	{
		public static GraphicsPlus FromGraphics(Graphics graphics)
		{
			return new GraphicsPlus(graphics);
		}
		public static GraphicsPlus FromImage(ImagePlus image)
		{
			return new GraphicsPlus(image);
		}
		
		private IntPtr _graphicsHandle;
		
		private IntPtr  _fallbackHdc;
		private Graphics _fallback;
		
		/// <summary>
		/// The HDC taken here stays held until Dispose, so the caller cannot draw with the passed
		/// Graphics while this object is alive. If GdipCreateFromHDC fails, the HDC is released
		/// before the rethrow so the Graphics becomes usable again.
		/// </summary>
		internal GraphicsPlus(Graphics fallback)
		{
			if (fallback == null)
				throw new ArgumentNullException("fallback");
			
			_fallback = fallback;
			_fallbackHdc = _fallback.GetHdc();
			
			try
			{
				ThrowIfStatusError(NativeMethods.GdipCreateFromHDC(_fallbackHdc, out _graphicsHandle), "Failed to create graphics.");
			}
			catch
			{
				if (_fallbackHdc != IntPtr.Zero)
					_fallback.ReleaseHdc(_fallbackHdc);
				
				throw;
			}
		}
		/// <summary>
		/// Every HDC obtained here must be handed back through ReleaseHdc before further GDI+ calls
		/// on this object.
		/// </summary>
		public IntPtr GetHdc()
		{
			IntPtr hdc;
			ThrowIfStatusError(NativeMethods.GdipGetDC(_graphicsHandle, out hdc), "Failed to get DC for graphics plus.");
			return hdc;
		}
		public void ReleaseHdc(IntPtr hdc)
		{
			ThrowIfStatusError(NativeMethods.GdipReleaseDC(_graphicsHandle, hdc), "Failed to release DC for graphics plus.");
		}
		
		private Matrix _transform;
		
		private bool _disposeFallback;
		
		/// <summary>
		/// Used by FromImage. _fallback stays null on this path.
		/// </summary>
		internal GraphicsPlus(ImagePlus image)
		{
			ThrowIfStatusError(NativeMethods.GdipGetImageGraphicsContext(image.ImageHandle, out _graphicsHandle), "Failed to create graphics from bitmap.");
			_disposeFallback = true;
		}
		public Region Clip
		{
			get
			{
				using (var fallback = new GraphicsPlusFallback(this))
					return fallback.Graphics.Clip;
			}
		}
		public RectangleF ClipBounds
		{
			get
			{
				using (var fallback = new GraphicsPlusFallback(this))
					return fallback.Graphics.ClipBounds;
			}
		}
		public SmoothingMode SmoothingMode
		{
			get
			{
				SmoothingMode mode;
				ThrowIfStatusError(NativeMethods.GdipGetSmoothingMode(_graphicsHandle, out mode), "Could not retreive smoothing mode.");
				return mode;
			}
			set
			{
				ThrowIfStatusError(NativeMethods.GdipSetSmoothingMode(_graphicsHandle, value), "Could not set smoothing mode.");
			}
		}
		/// <summary>
		/// The getter builds the matrix once and then returns that same instance until the setter
		/// or RotateTransform replaces the cache. The setter passes IntPtr.Zero for null and caches
		/// null, so the next get reads the transform back from GDI+.
		/// </summary>
		public Matrix Transform
		{
			get
			{
				if (_transform == null)
				{
					var matrix = new Matrix();
					ThrowIfStatusError(NativeMethods.GdipGetWorldTransform(_graphicsHandle, matrix.MatrixHandle), "Could not get world transform.");
					_transform = matrix;
				}
				return _transform;
			}
			set
			{
				var matrixHandle = value == null ? IntPtr.Zero : value.MatrixHandle;
				ThrowIfStatusError(NativeMethods.GdipSetWorldTransform(_graphicsHandle, matrixHandle), "Could not set world transform.");
				_transform = value;
			}
		}
		public void Clear(Color color)
		{
			using (var fallback = new GraphicsPlusFallback(this))
				fallback.Graphics.Clear(color);
		}
		public void DrawEllipse(PenPlus pen, RectangleF bounds)
		{
			using (var path = new GraphicsPath(FillMode.FillModeAlternate))
			{
				path.AddEllipse(bounds);
				DrawPath(pen, path);
			}
		}
		public void DrawEllipse(PenPlus pen, int x, int y, int width, int height)
		{
			ThrowIfStatusError(NativeMethods.GdipDrawEllipse(_graphicsHandle, pen.PenHandle, x, y, width, height),
			                   "Drawing the ellipse failed.");
		}
		/// <summary>
		/// The image is drawn at its own Width and Height, unscaled, with its top-left corner at
		/// point.
		/// </summary>
		public void DrawImage(ImagePlus image, Point point)
		{
			ThrowIfStatusError(NativeMethods.GdipDrawImageRectI(_graphicsHandle, image.ImageHandle, point.X, point.Y, image.Width, image.Height),
			                   "Unable to draw image.");
		}
		public void DrawLine(PenPlus pen, int x1, int y1, int x2, int y2)
		{
			ThrowIfStatusError(NativeMethods.GdipDrawLineI(_graphicsHandle, pen.PenHandle, x1, y1, x2, y2),
			                   "Drawing the points failed.");
		}
		public void DrawLines(PenPlus pen, PointF[] points)
		{
			using (var path = new GraphicsPath(FillMode.FillModeAlternate))
			{
				path.AddLines(points);
				DrawPath(pen, path);
			}
		}
		public void DrawPath(PenPlus pen, GraphicsPath path)
		{
			ThrowIfStatusError(NativeMethods.GdipDrawPath(_graphicsHandle, pen.PenHandle, path.PathHandle),
			                   "Unable to draw path.");
		}
		public void DrawPolygon(PenPlus pen, PointF[] points)
		{
			using (var path = new GraphicsPath(FillMode.FillModeAlternate))
			{
				path.AddPolygon(points);
				DrawPath(pen, path);
			}
		}
		public void FillPath(BrushPlus brush, GraphicsPath path)
		{
			ThrowIfStatusError(NativeMethods.GdipFillPath(_graphicsHandle, brush.BrushHandle, path.PathHandle), "Unable to fill path.");
		}
		public void FillPolygon(BrushPlus brush, PointF[] points)
		{
			using (var path = new GraphicsPath(FillMode.FillModeAlternate))
			{
				path.AddPolygon(points);
				FillPath(brush, path);
			}
		}
		public void FillRectangle(BrushPlus brush, RectangleF rect)
		{
			ThrowIfStatusError(NativeMethods.GdipFillRectangle(_graphicsHandle, brush.BrushHandle, rect.X, rect.Y, rect.Width, rect.Height), "Unable to fill rectangle.");
		}
		public void FillRectangle(BrushPlus brush, Rectangle rect)
		{
			ThrowIfStatusError(NativeMethods.GdipFillRectangleI(_graphicsHandle, brush.BrushHandle, rect.X, rect.Y, rect.Width, rect.Height), "Unable to fill rectangle.");
		}
		/// <summary>
		/// Prepend composes the rotation ahead of the current world transform.
		/// </summary>
		public void RotateTransform(float angle)
		{
			RotateTransform(angle, MatrixOrder.Prepend);
		}
		public void RotateTransform(float angle, MatrixOrder matrixOrder)
		{
			ThrowIfStatusError(NativeMethods.GdipRotateWorldTransform(_graphicsHandle, angle, matrixOrder), "Unable to rotate transform.");
			// Drops the cached matrix because it no longer matches the native transform, so the
			// next Transform get re-reads it.
			_transform = null;
		}
		/// <summary>
		/// The order matters: the graphics handle created from the HDC is deleted first, then the
		/// HDC is released back to _fallback. The fallback is disposed only when _disposeFallback
		/// is set.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !Disposed)
			{
				if (_graphicsHandle != IntPtr.Zero)
				{
					NativeMethods.GdipDeleteGraphics(_graphicsHandle);
					_graphicsHandle = IntPtr.Zero;
				}
				if (_fallbackHdc != IntPtr.Zero)
				{
					_fallback.ReleaseHdc(_fallbackHdc);
					_fallbackHdc = IntPtr.Zero;
				}
				
				if (_fallback != null && _disposeFallback)
				{
					_fallback.Dispose();
					_fallback = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
