/*
 * Lets code draw with a plain Graphics on the device context of a GraphicsPlus. The constructor
 * takes the HDC from the GraphicsPlus and builds a Graphics on it, and Dispose hands that same HDC
 * back through ReleaseHdc. Each instance must therefore be disposed exactly once, and its Graphics
 * must not be used after that.
 */
using System;

namespace System.Drawing
{
    internal class GraphicsPlusFallback : IDisposable
    {
        private readonly GraphicsPlus _graphicsPlus;
        private readonly IntPtr _hdc;

        public GraphicsPlusFallback(GraphicsPlus graphicsPlus)
        {
            if (graphicsPlus == null)
            {
                throw new ArgumentNullException("graphicsPlus");
            }

            _graphicsPlus = graphicsPlus;
            _hdc = graphicsPlus.GetHdc();
            Graphics = Graphics.FromHdc(_hdc);
        }

        public Graphics Graphics { get; private set; }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Graphics.Dispose();
                _graphicsPlus.ReleaseHdc(_hdc);
            }
        }

        #endregion
    }
}
