/*
 * Adapts a COM IStream to a .NET Stream by forwarding reads, writes, seeks, size changes and stat
 * queries to it. Read and Write copy through a temporary array of count bytes. The counts that COM
 * reports back arrive through small blocks of unmanaged memory, which are freed in finally blocks.
 * Position is derived from Seek, so reading it seeks zero bytes from the current point.
 */
namespace System.IO
{
    //Wrapper class to make a reader into a stream 
    public class ComStreamWrapper : Stream
    {
        protected System.Runtime.InteropServices.ComTypes.IStream _reader;

        public ComStreamWrapper(System.Runtime.InteropServices.ComTypes.IStream reader)
        {
            _reader = reader;
        }

        #region Overridden base methods

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get {
                System.Runtime.InteropServices.ComTypes.STATSTG status;
                _reader.Stat(out status, 1);
                // cbSize is the total stream size in bytes.
                return status.cbSize;
            }
        }

        public override long Position
        {
            // A zero-byte seek from the current point leaves the position unchanged and returns
            // it.
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Nothing is buffered in this wrapper, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A zero count returns at once without calling the COM stream.
            if (count == 0) {
                return 0;
            }

            byte[] buf = new byte[count];
            IntPtr pBytesRead = Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            try {
                this._reader.Read(buf, count, pBytesRead);
                // The COM call reports how many bytes it actually read, which can be fewer than
                // count near the end. Only that many are copied into buffer, starting at offset.
                int bytesRead = Runtime.InteropServices.Marshal.ReadInt32(pBytesRead);

                int j = offset;
                for (int i = 0; i < bytesRead; i++) {
                    buffer[j] = buf[i];
                    j++;
                }

                return bytesRead;
            } finally {
                Runtime.InteropServices.Marshal.FreeHGlobal(pBytesRead);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            IntPtr newPosition = Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(Int64));
            try {
                // SeekOrigin Begin, Current and End are 0, 1 and 2, which line up with the COM
                // origin values, so the cast passes them straight through.
                this._reader.Seek(offset, (int)origin, newPosition);
                return Runtime.InteropServices.Marshal.ReadInt64(newPosition);
            } finally {
                Runtime.InteropServices.Marshal.FreeHGlobal(newPosition);
            }
        }

        public override void SetLength(long value)
        {
            _reader.SetSize(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies buffer from offset to offset+count into a fresh array, because the COM Write
            // reads from index 0.
            byte[] buf = new byte[count];

            int j = offset;
            for (int i = 0; i < count; i++) {
                buf[i] = buffer[j];
                j++;
            }
            IntPtr numOfBytesWritten = Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            try {
                this._reader.Write(buf, count, numOfBytesWritten);
            } finally {
                Runtime.InteropServices.Marshal.FreeHGlobal(numOfBytesWritten);
            }
        }

        #endregion
    }
}
