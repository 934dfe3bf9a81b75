// The product's ILogger over a log4net logger.
extern alias lib;
using System;
using log4net;
using lib::SELVEREN.Common.Logging;

namespace SELVEREN.GnssNav
{
    /// <summary>
    /// Forwards each ILogger call unchanged to the wrapped log4net ILog, so level filtering,
    /// appenders and formatting all come from the log4net configuration.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        /// <summary>
        /// The log is stored as given; with a null log, every member throws NullReferenceException
        /// when it is first used.
        /// </summary>
        public Log4NetLogger(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Each flag reads the log's current level, so callers can test it before they build a
        /// costly message.
        /// </summary>
        public bool IsDebugEnabled { get { return _log.IsDebugEnabled; } }
        public bool IsErrorEnabled { get { return _log.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _log.IsFatalEnabled; } }
        public bool IsInfoEnabled { get { return _log.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _log.IsWarnEnabled; } }

        public void Debug(object message) { _log.Debug(message); }
        /// <summary>
        /// The exception is passed to log4net apart from the message, so appenders can write its
        /// stack trace as well as the text.
        /// </summary>
        public void Debug(object message, Exception exception) { _log.Debug(message, exception); }
        /// <summary>
        /// Each Formatted member calls log4net's matching Format method. When a provider is given,
        /// the arguments are formatted with it; otherwise log4net chooses the provider.
        /// </summary>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) { _log.DebugFormat(formatProvider, messageFormat, messageParameters); }
        public void DebugFormatted(string messageFormat, params object[] messageParameters) { _log.DebugFormat(messageFormat, messageParameters); }

        public void Info(object message) { _log.Info(message); }
        public void Info(object message, Exception exception) { _log.Info(message, exception); }
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) { _log.InfoFormat(formatProvider, messageFormat, messageParameters); }
        public void InfoFormatted(string messageFormat, params object[] args) { _log.InfoFormat(messageFormat, args); }

        public void Warn(object message) { _log.Warn(message); }
        public void Warn(object message, Exception exception) { _log.Warn(message, exception); }
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) { _log.WarnFormat(formatProvider, messageFormat, messageParameters); }
        public void WarnFormatted(string messageFormat, params object[] args) { _log.WarnFormat(messageFormat, args); }

        /// <summary>
        /// Error and Fatal go to the log4net levels of the same name; whether anything is written
        /// depends on the configured threshold, which IsErrorEnabled and IsFatalEnabled report.
        /// </summary>
        public void Error(object message) { _log.Error(message); }
        public void Error(object message, Exception exception) { _log.Error(message, exception); }
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) { _log.ErrorFormat(formatProvider, messageFormat, messageParameters); }
        public void ErrorFormatted(string messageFormat, params object[] args) { _log.ErrorFormat(messageFormat, args); }

        /// <summary>
        /// Fatal only writes the message and does not end the program.
        /// </summary>
        public void Fatal(object message) { _log.Fatal(message); }
        public void Fatal(object message, Exception exception) { _log.Fatal(message, exception); }
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) { _log.FatalFormat(formatProvider, messageFormat, messageParameters); }
        public void FatalFormatted(string messageFormat, params object[] args) { _log.FatalFormat(messageFormat, args); }
    }
}
