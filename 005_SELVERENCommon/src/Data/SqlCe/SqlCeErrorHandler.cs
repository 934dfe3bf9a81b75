/*
 * Turns a SQL Server Compact exception into a typed DatabaseException subclass, chosen by its
 * native error number. Each result keeps the original message and holds the original exception as
 * its inner exception. Native error 0 is resolved from the HResult instead. Any number or HResult
 * without a mapping falls back to a plain DatabaseException. ThrowDatabaseException and
 * GetDatabaseException share this mapping, so callers can either throw at once or inspect the
 * result first.
 */
using System.Data.SqlServerCe;

using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeErrorHandler
    {
        /// <summary>
        /// Never returns normally: it throws whatever GetDatabaseException maps the input to.
        /// </summary>
        public void ThrowDatabaseException(SqlCeException sqlCeException)
        {
            throw GetDatabaseException(sqlCeException);
        }

        public DatabaseException GetDatabaseException(SqlCeException sqlCeException)
        {
            switch (sqlCeException.NativeError)
            {
                // Native error 0 is sent to the HResult check rather than the table of native
                // numbers below.
                case 0:
                    return ProcessSqlHResultError(sqlCeException);
                case 25005:
                    return new NullColumnInvalidException(sqlCeException.Message, sqlCeException);
                case 25008:
                    return new InvalidDatabaseParameterException(sqlCeException.Message, sqlCeException);
                case 25009:
                    return new InvalidDatabasePathException(sqlCeException.Message, sqlCeException);
                case 25010:
                    return new InvalidDatabaseFileNameException(sqlCeException.Message, sqlCeException);
                case 25025:
                    return new ForeignKeyConstraintException(sqlCeException.Message, sqlCeException);
                case 25026:
                    return new PrimaryKeyConstraintException(sqlCeException.Message, sqlCeException);
                case 25011:
                    return new UnknownDatabaseFileFormatException(sqlCeException.Message, sqlCeException);
                case 25016:
                    return new DuplicateRecordException(sqlCeException.Message, sqlCeException);
                case 25035:
                    return new DatabaseFileSharingException(sqlCeException.Message, sqlCeException);
                case 25037:
                    return new DiskFullForDatabaseException(sqlCeException.Message, sqlCeException);
                case 25046:
                    return new DatabaseFileNotFoundException(sqlCeException.Message, sqlCeException);
                case 25114:
                    return new DatabaseFileAlreadyExistsException(sqlCeException.Message, sqlCeException);
            }

            return new DatabaseException(sqlCeException.Message, sqlCeException);
        }

        private DatabaseException ProcessSqlHResultError(SqlCeException sqlCeException)
        {
            // Removes a base from the HResult. A value above 0x80040000, read as unsigned, has
            // 0x80040000 subtracted; any other value has 0x40000 subtracted. For example, an
            // HResult of 0x80040E37 becomes 0xE37, which is 3639 and maps to
            // DatabaseTableDoesNotExistException.
            int hResult = (uint)sqlCeException.HResult > 0x80040000u ? unchecked((int)(sqlCeException.HResult - 0x80040000L)) : unchecked(sqlCeException.HResult - 0x40000);

            switch (hResult)
            {
                case 3639:
                    return new DatabaseTableDoesNotExistException(sqlCeException.Message, sqlCeException);
                case 3647:
                    return new DatabaseTableAlreadyExistsException(sqlCeException.Message, sqlCeException);
            }

            return new DatabaseException(sqlCeException.Message, sqlCeException);
        }
    }
}
