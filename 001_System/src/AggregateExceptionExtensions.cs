/*
 * Builds a new AggregateException with the new fault's message, listing that fault first and then
 * the existing inner exceptions. The original is left untouched.
 */
using System.Collections.Generic;

namespace System
{
    public static class AggregateExceptionExtensions
    {
        public static AggregateException Combine(this AggregateException exception, Exception newFault)
        {
            var faults = new List<Exception> { newFault };
            faults.AddRange(exception.InnerExceptions);

            return new AggregateException(newFault.Message, faults);
        }
    }
}
