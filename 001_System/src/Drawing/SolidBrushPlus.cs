/*
 * Creates a native solid-fill brush from a color's ARGB value. Clone wraps a natively copied
 * handle in a new instance, so each brush owns and frees its own handle.
 */
using SELVEREN.CFX;

namespace System.Drawing
{
    public class SolidBrushPlus : BrushPlus
    {
        public SolidBrushPlus(Color color)
        {
            var handle = IntPtr.Zero;
            ThrowIfStatusError(NativeMethods.GdipCreateSolidFill(ColorTranslator.ToArgb(color), out handle), "Unable to create solid fill brush.");
            BrushHandle = handle;
        }

        internal SolidBrushPlus(IntPtr brushHandle) : base(brushHandle) { }

        public override object Clone()
        {
            return new SolidBrushPlus(GetClone());
        }
    }
}
