/*
 * Exposes a .NET Stream as a COM IStream. Only Read, Seek and Write forward to the stream; every
 * other IStream member throws NotImplementedException. Dispose closes the wrapped stream,
 * including one handed to the constructor, so this object takes ownership of it.
 */
namespace System.IO
{
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	
	public sealed class ComStream : IStream, IDisposable
	{
		private readonly Stream _stream;
		
		public ComStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			
			_stream = stream;
		}
		/// <summary>
		/// FileMode.Open requires the file to exist and throws otherwise.
		/// </summary>
		public ComStream(string filePath)
		{
			_stream = new FileStream(filePath, FileMode.Open);
		}
		public void Clone(out IStream ppstm)
		{
			throw new NotImplementedException();
		}
		public void Commit(int grfCommitFlags)
		{
			throw new NotImplementedException();
		}
		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new NotImplementedException();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// COM callers may pass a null pcbRead, so the count of bytes read is written only when the
		/// pointer is set. A count below cb means the end of the stream was reached.
		/// </summary>
		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			var read = _stream.Read(pv, 0, cb);
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt32(pcbRead, read);
		}
		public void Revert()
		{
			throw new NotImplementedException();
		}
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			// The cast relies on COM's STREAM_SEEK_SET, CUR and END (0, 1, 2) matching SeekOrigin
			// Begin, Current and End.
			var pos = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
				Marshal.WriteInt64(plibNewPosition, pos);
		}
		public void SetSize(long libNewSize)
		{
			throw new NotImplementedException();
		}
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			throw new NotImplementedException();
		}
		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Stream.Write either writes all cb bytes or throws, so cb is reported as the written
		/// count.
		/// </summary>
		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			_stream.Write(pv, 0, cb);
			
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, 0, cb);
		}
		private void Dispose(bool disposing)
		{
			if (disposing && _stream != null)
			{
				_stream.Close();
			}
		}
	}
}
