/*
 * Lets managed code call native COM streams. The attributes bind it to the IUnknown-based
 * interface with this GUID. COM calls go by vtable slot, so the methods must keep this order.
 * Counts and new positions come back through raw pointers.
 */
using System.Runtime.InteropServices;

namespace System.Runtime.InteropServices.ComTypes
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000000C-0000-0000-C000-000000000046")]
    public interface IStream
    {
        /// <summary>
        /// SizeParamIndex = 1 tells the marshaler that cb gives the length of pv.
        /// </summary>
        void Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, [In] int cb, IntPtr pcbRead);

        void Write([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, [In] int cb, IntPtr pcbWritten);

        void Seek([In] long dlibMove, [In] int dwOrigin, IntPtr plibNewPosition);

        void SetSize([In] long libNewSize);

        void CopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, [In] long cb, IntPtr pcbRead, IntPtr pcbWritten);

        void Commit([In] int grfCommitFlags);

        void Revert();

        void LockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);

        void UnlockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);

        void Stat(out STATSTG pstatstg, [In] int grfStatFlag);

        void Clone([MarshalAs(UnmanagedType.Interface)] out IStream ppstm);
    }
}
