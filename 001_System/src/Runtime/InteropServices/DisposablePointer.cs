/*
 * Owns a block of unmanaged memory and frees it on Dispose with the allocator matching its origin.
 * COM task memory is freed with FreeCoTaskMem and global memory with FreeHGlobal. The From methods
 * adopt an existing pointer, and the New methods allocate size bytes. There is no finalizer, so
 * memory is freed only by an explicit Dispose.
 */
namespace System.Runtime.InteropServices
{
	public class DisposablePointer : IDisposable
	{
		private readonly bool _com;
		
		public IntPtr Pointer { get; private set; }
		
		internal DisposablePointer(IntPtr pointer, bool com)
		{
			Pointer = pointer;
			_com = com;
		}
		public static DisposablePointer FromCoTaskAllocation(IntPtr pointer)
		{
			return new DisposablePointer(pointer, true);
		}
		public static DisposablePointer FromGlobalAllocation(IntPtr pointer)
		{
			return new DisposablePointer(pointer, false);
		}
		public static DisposablePointer NewCoTaskAllocation(int size)
		{
			var ptr = Marshal.AllocCoTaskMem(size);
			return new DisposablePointer(ptr, true);
		}
		public static DisposablePointer NewGlobalAllocation(int size)
		{
			var ptr = Marshal.AllocHGlobal(size);
			return new DisposablePointer(ptr, false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;
			// Pointer is zeroed after freeing, so a second Dispose, or one on a zero pointer, does
			// nothing.
			if (Pointer == IntPtr.Zero)
				return;
			
			if (_com)
			{
				Marshal.FreeCoTaskMem(Pointer);
				Pointer = IntPtr.Zero;
				return;
			}
			
			Marshal.FreeHGlobal(Pointer);
			Pointer = IntPtr.Zero;
		}
	}
}
