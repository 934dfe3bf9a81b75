/*
 * Exception that holds a list of inner exceptions. The array overloads cast to IEnumerable so they
 * route to the sequence constructors, and the message-plus-inner constructor also records that
 * inner exception in the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System
{
    /// <summary>
    ///     Some declarative re-implementation to have .NET 3.5 support
    ///     aggregated exceptions.
    /// </summary>
    public class AggregateException : Exception
    {
        private readonly List<Exception> _exceptions = new List<Exception>();

        public AggregateException() { }

        public AggregateException(string message, IEnumerable<Exception> exceptions)
            : this(message)
        {
            // AddRange copies the sequence at construction, so later changes to the caller's
            // collection are not seen.
            _exceptions.AddRange(exceptions);
        }

        public AggregateException(IEnumerable<Exception> exceptions)
        { 
            _exceptions.AddRange(exceptions);
        }

        public AggregateException(Exception[] exceptions)
            : this((IEnumerable<Exception>)exceptions)
        { }

        public AggregateException(string message, Exception[] exceptions)
            : this(message, (IEnumerable<Exception>)exceptions)
        { }

        public AggregateException(string message) 
            : base(message)
        { }

        public AggregateException(string message, Exception innerException)
            : base(message, innerException)
        {
            _exceptions.Add(innerException);
        }

        public ReadOnlyCollection<Exception> InnerExceptions
        {
            // Each read wraps the live list in a new read-only view, so callers can't add or
            // remove entries.
            get { return new ReadOnlyCollection<Exception>(_exceptions); }
        }
    }
}
