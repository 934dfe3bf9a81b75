/*
 * Lets callers catch this case separately from other DatabaseException errors or together with
 * them; each constructor just passes its message and cause upward.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class NullColumnInvalidException : DatabaseException
    {
        public NullColumnInvalidException(string message)
            : base(message)
        {
        }

        public NullColumnInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
