  /*
   * Copies a Size's Width and Height into the cx and cy fields of a COM interop SIZE struct.
   */
  namespace System.Drawing
  {
    public static class SizeExtensions
    {
      public static System.Runtime.InteropServices.ComTypes.SIZE ToComSize(this Size size)
      {
        var result = default(System.Runtime.InteropServices.ComTypes.SIZE);
        
        result.cx = size.Width;
        result.cy = size.Height;

        return result;
      }
    }
}
