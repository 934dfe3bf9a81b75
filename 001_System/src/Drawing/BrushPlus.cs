/*
 * Base for managed brushes that own a native GDI+ brush handle. Subclasses set BrushHandle.
 * GetClone asks the native layer for a copy, which the caller then owns, and Dispose deletes this
 * instance's handle.
 */
using SELVEREN.CFX;

namespace System.Drawing
{
    public abstract class BrushPlus : GraphicsPlusBase, ICloneable
    {
        protected internal IntPtr BrushHandle { get; protected set; }

        internal BrushPlus() { }

        internal BrushPlus(IntPtr brushHandle)
        {
            BrushHandle = brushHandle;
        }

        public abstract object Clone();

        protected internal IntPtr GetClone()
        {
            IntPtr clonedHandle;
            ThrowIfStatusError(NativeMethods.GdipCloneBrush(BrushHandle, out clonedHandle), "Failed to clone the brush.");
            return clonedHandle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed && BrushHandle != IntPtr.Zero)
            {
                NativeMethods.GdipDeleteBrush(BrushHandle);

                // Zeroing the handle makes a repeated dispose skip the native delete.
                BrushHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }
    }
}
