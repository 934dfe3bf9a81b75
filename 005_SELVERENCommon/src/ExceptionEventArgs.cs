/*
 * Event arguments carrying one exception, which is set in the constructor and cannot be replaced
 * afterwards.
 */
using System;

namespace SELVEREN.Common
{
    public class ExceptionEventArgs : EventArgs
    {
        #region Constructors

        public ExceptionEventArgs(Exception exception)
        {   
            Exception = exception;
        }

        #endregion
        public Exception Exception
        {
            get;
            private set;
        }
    }
}
