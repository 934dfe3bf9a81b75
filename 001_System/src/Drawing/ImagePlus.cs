/*
 * Base class for images held as native graphics handles. Constructors either adopt an existing
 * handle or load one from a file or stream, throwing on a failed status. Width and Height query
 * the handle on every read, and Dispose releases the image, then any stream wrapper.
 */
using System.IO;
using SELVEREN.CFX;
using NativeMethods = SELVEREN.CFX.NativeMethods;
using SELVEREN.Common;

namespace System.Drawing
{
    public abstract class ImagePlus : GraphicsPlusBase
    {
        #region Fields

        protected IntPtr _imageHandle;

        /// <summary>
        /// Kept for as long as the image exists because the native image was loaded through it.
        /// Dispose releases it only after releasing the image.
        /// </summary>
        private ComStream _streamWrapper;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves _imageHandle zero; a derived type must assign it before Width or Height are read.
        /// </summary>
        internal ImagePlus() {}

        internal ImagePlus(IntPtr imageHandle)
        {
            _imageHandle = imageHandle;
        }

        internal ImagePlus(String filename)
        {
            ThrowIfStatusError(NativeMethods.GdipLoadImageFromFile(filename, out _imageHandle), "Unable to load image from file.");
        }

        internal ImagePlus(Stream stream)
        {
            _streamWrapper = new ComStream(stream);
            ThrowIfStatusError(NativeMethods.GdipLoadImageFromStream(_streamWrapper, out _imageHandle), "Unable to load image from stream.");
        }

        #endregion

        #region Properties

        internal IntPtr ImageHandle
        {
            get { return _imageHandle; }
        }

        public Int32 Height
        {
            get
            {
                UInt32 height;
                ThrowIfStatusError(NativeMethods.GdipGetImageHeight(_imageHandle, out height),
                    "Unable to get image height.");

                return (Int32)height;
            }
        }

        public Int32 Width
        {
            get
            {
                UInt32 width;
                ThrowIfStatusError(NativeMethods.GdipGetImageWidth(_imageHandle, out width),
                    "Unable to get image width.");

                return (Int32)width;
            }
        }

        #endregion

        #region Methods

        protected override void Dispose(Boolean disposing)
        {
            // Skipped when already Disposed, so a second Dispose does not release the handle
            // twice. After zeroing, later queries pass a zero handle rather than a released one.
            if (disposing && !Disposed)
            {
                NativeMethods.GdipDisposeImage(_imageHandle);
                _imageHandle = IntPtr.Zero;

                if (_streamWrapper != null)
                {
                    _streamWrapper.Dispose();
                    _streamWrapper = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
