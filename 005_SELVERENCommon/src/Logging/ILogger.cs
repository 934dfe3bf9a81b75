/*
 * A logging contract with five levels: Debug, Info, Warn, Error and Fatal. Each level offers a
 * plain message, a message with an exception, and two composite-format overloads, one of which
 * takes an IFormatProvider. The IsXxxEnabled properties let callers skip building messages for
 * disabled levels. The interface itself filters nothing, so whether a disabled level's call is
 * dropped depends on the implementation. Messages are typed as object so any value can be passed,
 * and the implementation decides how that value becomes text.
 */
namespace SELVEREN.Common.Logging
{
	using System;
	using System.Diagnostics;
  
	/// <summary>
	/// Defines an interface by which logging operations are performed
	/// </summary>
	/// <remarks>
	/// This interface provides a common base for logging to support varying logging
	/// implementations.  The methods exposed by this interface are the minimal set
	/// supported by all logging frameworks.
	/// </remarks>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix", MessageId = "T", Justification = "Java style Interfaces used to match Java implementation")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
	[System.ComponentModel.Localizable(false)]
	public interface ILogger
	{
		/// <summary>
		/// Is debug logging enabled?
		/// </summary>
		bool IsDebugEnabled { get; }

		/// <summary>
		/// Is error logging enabled?
		/// </summary>
		bool IsErrorEnabled { get; }

		/// <summary>
		/// Is fatal logging enabled?
		/// </summary>
		bool IsFatalEnabled { get; }

		/// <summary>
		/// Is info logging enabled?
		/// </summary>
		bool IsInfoEnabled { get; }

		/// <summary>
		/// Is warn logging enabled?
		/// </summary>
		bool IsWarnEnabled { get; }

		/// <summary>
		/// Logs a message object with the <c>INFO</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		void Info(object message);

		/// <summary>
		/// Logs a message object with the <c>INFO</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		/// <param name="exception">the exception to log, including its stack trace.</param>
		void Info(object message, Exception exception);

		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information</param>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="messageParameters">
		/// An Object array containing zero or more objects to format
		/// </param>
		void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);

		/// <summary>
		/// Logs a formatted message string with the <c>INFO</c> level.
		/// </summary>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="args">
		/// An Object array containing zero or more objects to format
		/// </param>
		void InfoFormatted(string messageFormat, params object[] args);

		/// <summary>
		/// Logs a message object with the <c>WARN</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		void Warn(object message);

		/// <summary>
		/// Logs a message object with the <c>WARN</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		/// <param name="exception">the exception to log, including its stack trace.</param>
		void Warn(object message, Exception exception);

		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information</param>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="messageParameters">
		/// An Object array containing zero or more objects to format
		/// </param>
		void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);

		/// <summary>
		/// Logs a formatted message string with the <c>WARN</c> level.
		/// </summary>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="args">
		/// An Object array containing zero or more objects to format
		/// </param>
		void WarnFormatted(string messageFormat, params object[] args);

		/// <summary>
		/// Logs a message object with the <c>ERROR</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		void Error(object message);

		/// <summary>
		/// Logs a message object with the <c>ERROR</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		/// <param name="exception">the exception to log, including its stack trace.</param>
		void Error(object message, Exception exception);

		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information</param>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="messageParameters">
		/// An Object array containing zero or more objects to format
		/// </param>
		void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);

		/// <summary>
		/// Logs a formatted message string with the <c>ERROR</c> level.
		/// </summary>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="args">
		/// An Object array containing zero or more objects to format
		/// </param>
		void ErrorFormatted(string messageFormat, params object[] args);

		/// <summary>
		/// Logs a message object with the <c>FATAL</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		void Fatal(object message);

		/// <summary>
		/// Logs a message object with the <c>FATAL</c> level.
		/// </summary>
		/// <param name="message">the message object to log.</param>
		/// <param name="exception">the exception to log, including its stack trace.</param>
		void Fatal(object message, Exception exception);

		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information</param>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="messageParameters">
		/// An Object array containing zero or more objects to format
		/// </param>
		void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);

		/// <summary>
		/// Logs a formatted message string with the <c>FATAL</c> level.
		/// </summary>
		/// <param name="messageFormat">A String containing zero or more format items</param>
		/// <param name="args">
		/// An Object array containing zero or more objects to format
		/// </param>
		void FatalFormatted(string messageFormat, params object[] args);

        /// <summary>
        /// The Debug counterpart of the other IFormatProvider overloads. If the implementation
        /// formats with the given provider, passing CultureInfo.InvariantCulture keeps numbers
        /// stable across device locales. For example, 1.5 then renders as "1.5" rather than "1,5"
        /// under a comma-decimal culture.
        /// </summary>
        void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);

        /// <summary>
        /// The params array and any boxed arguments are built at the call site before the logger
        /// can check its level. So DebugFormatted("Read {0} rows", count) still allocates when
        /// debug logging is off, which is why busy paths test IsDebugEnabled first.
        /// </summary>
        void DebugFormatted(string messageFormat, params object[] messageParameters);

        /// <summary>
        /// Takes object rather than string, so any value can be logged, and the implementation
        /// decides how it is rendered.
        /// </summary>
        void Debug(object message);

        /// <summary>
        /// As with the other levels' two-argument overloads, the exception is passed alongside the
        /// message so its stack trace can be logged too.
        /// </summary>
        void Debug(object message, Exception exception);

	}
}
