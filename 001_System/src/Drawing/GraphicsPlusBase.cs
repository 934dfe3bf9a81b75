/*
 * Gives every GDI+ wrapper a shared start and shut-down of GDI+. A static count under
 * ReferenceLock starts GDI+ when the first instance is constructed and shuts it down when the last
 * one is disposed. The shared token is used for that shut-down. Only an explicit Dispose lowers
 * the count, and the Interlocked flag makes sure each instance lowers it at most once.
 */
namespace System.Drawing
{
	using SELVEREN.CFX;
	using System.Threading;
	
	public class GraphicsPlusBase : IDisposable
	{
		private static int _referenceCount;
		private static IntPtr _token;
		private static readonly object ReferenceLock = new object();
		
		private int _disposed;
		
		public GraphicsPlusBase()
		{
			lock (ReferenceLock)
			{
				_referenceCount++;
				if (_referenceCount == 1)
				{
					var startupInput = new StartupInput
					{
						GdiplusVersion = 1,
						SuppressBackgroundThread = false,
						SuppressExternalCodecs = false
					};
					
					StartupOutput gdiplusStartupOutput;
					var status = NativeMethods.GdiplusStartup(out _token, ref startupInput, out gdiplusStartupOutput);
					ThrowIfStatusError(status, "Starting gdi+ failed.");
				}
			}
		}
		protected bool Disposed
		{
			get
			{
				// Exchanging 1 for 1 leaves the flag as it is, so this is just an atomic read of
				// it.
				return Interlocked.CompareExchange(ref _disposed, 1, 1) == 1;
			}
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
			// Exchange returns the old value, so only the first call sees 0. Repeated Dispose
			// calls return here without lowering the count again.
			var firstDispose = Interlocked.Exchange(ref _disposed, 1) == 0;
			if (!firstDispose)
				return;
			lock (ReferenceLock)
			{
				_referenceCount--;
				if (_referenceCount == 0 && _token != IntPtr.Zero)
				{
					NativeMethods.GdiplusShutdown(_token);
					_token = IntPtr.Zero;
				}
			}
		}
		protected void ThrowIfStatusError(GraphicsStatus status, string message)
		{
			if (status != GraphicsStatus.Ok)
				throw new GraphicsPlusException(status, message);
		}
	}
}
