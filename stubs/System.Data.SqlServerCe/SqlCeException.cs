/*
 * Stand-in (see SqlCeConnection.cs): the SQL CE error, carrying the native error number that SQL CE
 * would give for the SQLite failure it wraps. Missing tables and existing tables have native error
 * 0 and the SQL CE HResults 0x80040E37 and 0x80040E3F.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Run catches SQLiteException and rethrows it as SqlCeException, with From choosing the native
    /// error number by message text first and then by result code; a failure matching neither keeps
    /// SQLite's own result code as its native number, unlike SQL CE.
    /// </summary>
    public sealed class SqlCeException : DbException
    {
        internal SqlCeException(string message, int nativeError, int hResult, Exception innerException)
            : base(message, innerException)
        {
            NativeError = nativeError;
            if (hResult != 0)
            {
                HResult = hResult;
            }
        }

        public int NativeError { get; private set; }

        internal static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SQLiteException ex)
            {
                throw From(ex);
            }
        }

        private static SqlCeException From(SQLiteException ex)
        {
            string message = ex.Message;
            int native = (int)ex.ResultCode;
            int hResult = 0;

            if (message.Contains("no such table"))
            {
                native = 0;
                hResult = unchecked((int)0x80040E37);
            }
            else if (message.Contains("already exists"))
            {
                native = 0;
                hResult = unchecked((int)0x80040E3F);
            }
            else if (message.Contains("UNIQUE constraint") || message.Contains("PRIMARY KEY constraint"))
            {
                native = 25016;
            }
            else if (message.Contains("NOT NULL constraint"))
            {
                native = 25005;
            }
            else if (message.Contains("FOREIGN KEY constraint"))
            {
                native = 25025;
            }
            else
            {
                switch (ex.ResultCode)
                {
                    case SQLiteErrorCode.CantOpen: native = 25046; break;
                    case SQLiteErrorCode.Busy:
                    case SQLiteErrorCode.Locked: native = 25035; break;
                    case SQLiteErrorCode.Full: native = 25037; break;
                    case SQLiteErrorCode.NotADb: native = 25011; break;
                }
            }

            return new SqlCeException(message, native, hResult, ex);
        }
    }
}
