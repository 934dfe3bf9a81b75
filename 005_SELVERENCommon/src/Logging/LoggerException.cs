/*
 * The base of the logging errors; a subclass names itself in ExceptionName.
 */
using System;

namespace SELVEREN.Common.Logging
{
    public class LoggerException : Exception
    {
        public LoggerException(string message) : base(message)
        {
        }

        public LoggerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string ExceptionName { get; protected set; }
    }
}
