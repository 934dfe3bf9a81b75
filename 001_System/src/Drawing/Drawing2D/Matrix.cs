/*
 * Wraps a GDI+ matrix handle. The public constructor creates one natively, the internal one adopts
 * an existing handle, and Dispose deletes it. Rotation passes the handle to GDI+ and throws on an
 * error status.
 */
using System;
using SELVEREN.CFX;

namespace System.Drawing.Drawing2D
{
    public class Matrix : GraphicsPlusBase
    {
        IntPtr _matrixHandle;    

        /// <summary>
        /// Adopts the given handle, which Dispose will later delete.
        /// </summary>
        internal Matrix(IntPtr handle)
        {
            _matrixHandle = handle;
        }

        public Matrix()
        {
            ThrowIfStatusError(NativeMethods.GdipCreateMatrix(out _matrixHandle), "Unable to create a matrix.");
        }

        internal IntPtr MatrixHandle
        {
            get { return _matrixHandle; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed && _matrixHandle != IntPtr.Zero)
            {
                NativeMethods.GdipDeleteMatrix(_matrixHandle);
                // Zeroing the handle makes later Dispose calls skip the delete.
                _matrixHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }

        public void RotateTransform(float angle)
        {
            RotateTransform(angle, MatrixOrder.Prepend);
        }

        public void RotateTransform(float angle, MatrixOrder matrixOrder)
        {
            ThrowIfStatusError(NativeMethods.GdipRotateMatrix(_matrixHandle, angle, matrixOrder), "Unable to rotate matrix.");
        }
    }
}
