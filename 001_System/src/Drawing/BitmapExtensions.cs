/*
 * Makes blended copies of a bitmap: an overlay bitmap or a solid colour is alpha-blended onto a
 * copy through the GDI AlphaBlend call, and the input bitmap is never drawn on. Both colour
 * overloads end in the bitmap-to-bitmap overload. The caller owns and disposes the returned
 * bitmap.
 */
namespace System.Drawing
{
	using SELVEREN.CFX;
	
	public static class BitmapExtensions
	{
		public static Bitmap Blend(this Bitmap bitmap, Color overlayColor, float transparency)
		{
			return Blend(bitmap, overlayColor, new Rectangle(0, 0, bitmap.Width, bitmap.Height), transparency);
		}
		public static Bitmap Blend(this Bitmap bitmap, Color overlayColor, Rectangle destination, float transparency)
		{
			// The temporary overlay has the same size as the destination, so the whole overlay
			// (source origin 0,0) stretches exactly onto the destination. It is disposed once the
			// blended copy has been returned.
			using (var overlayBitmap = new Bitmap(destination.Width, destination.Height))
			{
				using (var graphics = Graphics.FromImage(overlayBitmap))
				{
					graphics.Clear(overlayColor);
				}
				
				return Blend(bitmap, overlayBitmap,
				             new Rectangle(0, 0, destination.Width, destination.Height),
				             destination, transparency);
			}
		}
		public static Bitmap Blend(this Bitmap bitmap, Bitmap overlay, Rectangle source, Rectangle destination, float transparency)
		{
			// The blend is drawn on this copy, so the caller's bitmap is left unchanged.
			var blended = new Bitmap(bitmap);
			
			using (var underLay = Graphics.FromImage(blended))
			using (var overLay  = Graphics.FromImage(overlay))
			{
				// A Graphics cannot be used while its HDC is held. The finally block therefore
				// releases both DCs even if AlphaBlend throws, and the using blocks then dispose
				// both Graphics objects.
				var destinationDC = underLay.GetHdc();
				var underLayDC = overLay.GetHdc();
				try
				{
					// AlphaFormat 0 means only SourceConstantAlpha is applied, so any per-pixel
					// alpha in the overlay is ignored.
					var blendFunction = new SELVEREN.Common.BlendFunction
					{
						BlendOp = 0, // AC_SRC_OVER
						BlendFlags = 0,
						SourceConstantAlpha = GetSourceConstantAlpha(transparency),
						AlphaFormat = 0
					};
					
					NativeMethods.AlphaBlend(destinationDC, destination.X, destination.Y, destination.Width, destination.Height,
					                         underLayDC, source.X, source.Y, source.Width, source.Height, blendFunction);
				}
				finally
				{
					underLay.ReleaseHdc(destinationDC);
					overLay.ReleaseHdc(underLayDC);
				}
			}
			return blended;
		}
		/// <summary>
		/// Converts a percentage of transparency to a constant alpha. The value is clamped to
		/// 0..100 and inverted: 0 gives 255 (opaque overlay) and 100 gives 0. For 25: 0.25*255 =
		/// 63.75, truncated to 63, and 255-63 = 192.
		/// </summary>
		private static byte GetSourceConstantAlpha(float transparency)
		{
			if (transparency < 0)
				transparency = 0;
			
			if (transparency > 100)
				transparency = 100;
			
			var percentage = (transparency / 100f);
			var alpha = 255 - (int)(percentage * 255);
			
			if (alpha > 255)
				return 255;
			if (alpha < 0)
				return 0;
			return (byte)alpha;
		}
	}
}
