/*
 * Creates a GDI+ bitmap, 32 bits per pixel, over a pixel buffer it allocates in unmanaged memory.
 * It frees that buffer on disposal before the base image cleanup runs.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SELVEREN.CFX;

namespace System.Drawing
{
    public class BitmapPlus : ImagePlus
    {
        private IntPtr _scan;

        public BitmapPlus(int width, int height)
        {
            // Four bytes per pixel, so width 100 and height 50 give a stride of 400 and a
            // 20000-byte buffer.
            int stride = width*4;
            _scan = Marshal.AllocHGlobal(height*stride);

            ThrowIfStatusError(NativeMethods.GdipCreateBitmapFromScan0(width, height, stride,
                PixelFormat.Format32bppRgb, _scan, out _imageHandle), "Unable to create new image.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed && _scan != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_scan);
                _scan = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }
    }
}
