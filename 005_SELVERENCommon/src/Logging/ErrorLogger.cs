using System;
using System.ComponentModel;

namespace SELVEREN.Common.Logging
{
    /// <summary>
    /// Class that expsoes a logger via static hooks.
    /// </summary>
    [Localizable(false)]
    public static class ErrorLogger
    {
        /// <summary>
        /// A shortcut if the logger is set and is in debug mode.
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                if (Logger == null)
                    return false;
                return Logger.IsDebugEnabled;
            }
        }

        /// <summary>
        /// A shortcut if the logger is set and is in error mode.
        /// </summary>
        public static bool IsErrorEnabled
        {
            get
            {
                if (Logger == null)
                    return false;
                return Logger.IsErrorEnabled;
            }
        }

        /// <summary>
        /// A shortcut if the logger is set and is in fatal mode.
        /// </summary>
        public static bool IsFatalEnabled
        {
            get
            {
                if (Logger == null)
                    return false;
                return Logger.IsFatalEnabled;
            }
        }

        /// <summary>
        /// A shortcut if the logger is set and is in info mode.
        /// </summary>
        public static bool IsInfoEnabled
        {
            get
            {
                if (Logger == null)
                    return false;
                return Logger.IsInfoEnabled;
            }
        }

        /// <summary>
        /// A shortcut if the logger is set and is in warn mode.
        /// </summary>
        public static bool IsWarnEnabled
        {
            get
            {
                if (Logger == null)
                    return false;
                return Logger.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// Logs a string at debug.
        /// </summary>
        /// <param name="errorString">Message to log</param>
        public static void Debug(string errorString)
        {
            if (Logger != null)
                Logger.Debug(errorString);
        }

        /// <summary>
        /// Logs a string at debug.
        /// </summary>
        /// <param name="errorString">Message to log</param>
        /// <param name="exception">An exception to log information on</param>
        public static void Debug(string errorString, Exception exception)
        {
            if (Logger != null)
                Logger.Debug(errorString, exception);
        }

        /// <summary>
        /// Logs a formatted string at debug.
        /// </summary>
        /// <param name="errorString">Message to log</param>
        /// <param name="args">Arguments to be used in the format string</param>
        public static void DebugFormatted(String errorString, params object[] args)
        {
            if (Logger != null)
                Logger.DebugFormatted(errorString, args);
        }

        /// <summary>
        /// Logs a string at error.
        /// </summary>
        /// <param name="errorString">Message to log</param>
        public static void Error(string errorString)
        {
            if (Logger != null)
                Logger.Error(errorString);
        }

        /// <summary>
        /// Logs a string at error.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">An exception to log information on</param>
        public static void Error(string message, Exception exception)
        {
            if (Logger != null)
                Logger.Error(message, exception);
        }

        /// <summary>
        /// Logs a formatted string at error.
        /// </summary>
        /// <param name="errorString">Message to log</param>
        /// <param name="args">Arguments to be used in the format string</param>
        public static void ErrorFormatted(String errorString, params object[] args)
        {
            if (Logger != null)
                Logger.ErrorFormatted(errorString, args);
        }

        /// <summary>
        /// Logs a string at fatal importance.
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void Fatal(string message)
        {
            if (Logger != null)
                Logger.Fatal(message);
        }

        /// <summary>
        /// Logs a string at fatal impotance.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">An exception to log information on</param>
        public static void Fatal(string message, Exception exception)
        {
            if (Logger != null)
                Logger.Fatal(message, exception);
        }

        /// <summary>
        /// Logs a formatted string at fatal.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="args">Arguments to be used in the format string</param>
        public static void FatalFormatted(string message, params object[] args)
        {
            if (Logger != null)
                Logger.FatalFormatted(message, args);
        }

        /// <summary>
        /// Logs a string at info.
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void Info(string message)
        {
            if (Logger != null)
                Logger.Info(message);
        }

        /// <summary>
        /// Logs a string at info.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">An exception to log information on</param>
        public static void Info(string message, Exception exception)
        {
            if (Logger != null)
                Logger.Info(message, exception);
        }

        /// <summary>
        /// Logs a formatted string at info.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="args">Arguments to be used in the format string</param>
        public static void InfoFormatted(string message, params object[] args)
        {
            if (Logger != null)
                Logger.InfoFormatted(message, args);
        }

        /// <summary>
        /// Logs a string at warn.
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void Warn(string message)
        {
            if (Logger != null)
                Logger.Warn(message);
        }

        /// <summary>
        /// Logs a string at warn.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="exception">An exception to log information on</param>
        public static void Warn(string message, Exception exception)
        {
            if (Logger != null)
                Logger.Warn(message, exception);
        }

        /// <summary>
        /// Logs a formatted string at warn.
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="args">Arguments to be used in the format string</param>
        public static void WarnFormatted(string message, params object[] args)
        {
            if (Logger != null)
                Logger.WarnFormatted(message, args);
        }
    }
}
