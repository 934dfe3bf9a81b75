/*
 * Pairs a value of T with unmanaged memory in one of three modes chosen by the constructor:
 * wrapping a given pointer, wrapping a value, or allocating a block sized for T. Pointer marshals
 * a wrapped value into memory on first read. Value reads a structure back from memory. Dispose
 * frees whatever Pointer returns, as a BSTR for strings and as COM task memory otherwise.
 */
namespace System.Runtime.InteropServices
{
    public class PointerToObject<T> : IDisposable
    {
        private readonly bool _newPointer;
        private readonly bool _pointerFirst;
        /// <summary>
        /// Set after a one-time conversion, so each conversion runs at most once.
        /// </summary>
        private bool _converted;
        private nint _pointer;
        private T _value;

        public PointerToObject(nint pointer)
        {
            _pointer = pointer;
            _pointerFirst = true;
        }

        public PointerToObject(T value)
        {
            _value = value;
        }

        public PointerToObject()
        {
            _pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(T)));
            _newPointer = true;
        }

        public nint Pointer
        {
            get
            {
                // Only value mode converts here, because the other modes already hold a pointer.
                if (!_newPointer && !_pointerFirst && !_converted)
                {
                    // A null reference maps to a zero pointer, so Dispose frees nothing.
                    if (!typeof(T).IsValueType && (object)_value == null)
                    {
                        _converted = true;
                        return IntPtr.Zero;
                    }

                    if (_value is string s)
                    {
                        _pointer = Marshal.StringToBSTR(s);
                    }
                    else
                    {
                        _pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(T)));
                        Marshal.StructureToPtr(_value, _pointer, false);
                    }

                    _converted = true;
                }

                return _pointer;
            }
        }

        public T Value
        {
            get
            {
                // Allocated memory is re-read on every access, so Value reflects later writes to
                // the block.
                if (_newPointer)
                {
                    _value = (T) Marshal.PtrToStructure(Pointer, typeof(T));
                }
                else if (_pointerFirst && !_converted)
                {
                    _value = (T) Marshal.PtrToStructure(Pointer, typeof(T));
                    _converted = true;
                }

                return _value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                nint iPtr = Pointer;
                if (iPtr == IntPtr.Zero) return;

                if (_value is string)
                {
                    Marshal.FreeBSTR(iPtr);
                    return;
                }

                Marshal.FreeCoTaskMem(iPtr);
            }
        }
    }
}
