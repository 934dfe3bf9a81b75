/*
 * Gives this case its own type, so handlers can catch it apart from other DatabaseException
 * errors; both constructors only forward their arguments to the base.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe.Exceptions
{
    public class DiskFullForDatabaseException : DatabaseException
    {
        public DiskFullForDatabaseException(string message)
            : base(message)
        {
        }

        public DiskFullForDatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
