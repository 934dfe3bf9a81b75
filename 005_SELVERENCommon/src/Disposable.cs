/*
 * Base for classes that release managed fields on Dispose. DisposeManagedFields runs at most once,
 * however often Dispose is called.
 */
using System;

namespace SELVEREN.Common
{
    public abstract class Disposable : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            DisposeManagedFields();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeManagedFields()
        {
        }
    }
}
