using System;

namespace SELVEREN.Common.Logging
{
    /// <summary>
    /// Used when an attempt is made to open a file that is not of the same type as the other files in the Cache.
    /// </summary>
    public sealed class BadFileTypeException : LoggerException
    {
        public BadFileTypeException(string message) : base(message)
        {
            ExceptionName = "BadFileTypeException";    
        }

        public BadFileTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionName = "BadFileTypeException";  
        }
    }
}
