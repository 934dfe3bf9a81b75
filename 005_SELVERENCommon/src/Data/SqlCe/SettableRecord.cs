/*
 * Adapts either a SQL Server Compact result set or an updatable record to one settable-record
 * interface, so callers can write column values without knowing which object is underneath. Each
 * constructor stores exactly one of the two wrapped objects and leaves the other field null. Every
 * setter tests both fields and forwards to whichever is set, so each call writes once. Record
 * exposes the same wrapped object for reading. The TrySet methods first turn a column name into an
 * ordinal and write only when that name is found.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SettableRecord : ISettableRecord
    {
        /// <summary>
        /// Assigned only by the result-set constructor; null when the instance wraps an updatable
        /// record instead.
        /// </summary>
        private readonly SqlCeResultSet _resultSet;
        /// <summary>
        /// Assigned only by the updatable-record constructor; null when the instance wraps a result
        /// set.
        /// </summary>
        private readonly SqlCeUpdatableRecord _updatableRecord;

        /// <summary>
        /// A null argument throws before any field is assigned, so a constructed instance always
        /// holds one non-null target.
        /// </summary>
        public SettableRecord(SqlCeResultSet resultSet)
        {
            if (resultSet == null)
            {
                throw new ArgumentNullException("resultSet");
            }

            _resultSet = resultSet;
            Record = resultSet;
        }

        /// <summary>
        /// Same guard as the result-set constructor; after it, only the updatable-record field and
        /// Record are set.
        /// </summary>
        public SettableRecord(SqlCeUpdatableRecord updatableRecord)
        {
            if (updatableRecord == null)
            {
                throw new ArgumentNullException("updatableRecord");
            }

            _updatableRecord = updatableRecord;
            Record = updatableRecord;
        }

        /// <summary>
        /// The wrapped object seen as a read-only record, so callers can read values back through
        /// the same instance they write through; it is assigned once, by whichever constructor ran.
        /// </summary>
        public IDataRecord Record { get; private set; }

        /// <summary>
        /// Forwards to whichever target is set. Every typed setter below repeats this test of both
        /// fields, and because only one of them is non-null, the value reaches a single object.
        /// </summary>
        public void SetBoolean(int ordinal, bool value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetBoolean(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetBoolean(ordinal, value);
            }
        }

        public void SetByte(int ordinal, byte value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetByte(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetByte(ordinal, value);
            }
        }

        /// <summary>
        /// The five arguments pass unchanged to the wrapped object: length bytes taken from buffer
        /// starting at bufferIndex, written into the field starting at offset dataIndex.
        /// </summary>
        public void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
            }
            if (_resultSet != null)
            {
                _resultSet.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
            }
        }

        public void SetChar(int ordinal, char value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetChar(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetChar(ordinal, value);
            }
        }

        /// <summary>
        /// Same pass-through as SetBytes, for character data: length chars from buffer starting at
        /// bufferIndex, written at offset dataIndex in the field.
        /// </summary>
        public void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);
            }
            if (_resultSet != null)
            {
                _resultSet.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);
            }
        }

        public void SetDateTime(int ordinal, DateTime value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDateTime(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetDateTime(ordinal, value);
            }
        }

        public void SetDecimal(int ordinal, decimal value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDecimal(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetDecimal(ordinal, value);
            }
        }

        /// <summary>
        /// Asks the wrapped object to put the column's default value into the ordinal, rather than
        /// a value supplied by the caller.
        /// </summary>
        public void SetDefault(int ordinal)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDefault(ordinal);
            }
            if (_resultSet != null)
            {
                _resultSet.SetDefault(ordinal);
            }
        }

        public void SetDouble(int ordinal, double value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDouble(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetDouble(ordinal, value);
            }
        }

        public void SetFloat(int ordinal, float value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetFloat(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetFloat(ordinal, value);
            }
        }

        public void SetGuid(int ordinal, Guid value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetGuid(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetGuid(ordinal, value);
            }
        }

        public void SetInt16(int ordinal, short value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt16(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetInt16(ordinal, value);
            }
        }

        public void SetInt32(int ordinal, int value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt32(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetInt32(ordinal, value);
            }
        }

        public void SetInt64(int ordinal, long value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt64(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetInt64(ordinal, value);
            }
        }

        /// <summary>
        /// Null and empty strings do not go through SetString. Both go through SetValue with null,
        /// so null and "" reach the column the same way, while "abc" is written with SetString.
        /// </summary>
        public void SetString(int ordinal, string value)
        {
            if (_updatableRecord != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _updatableRecord.SetValue(ordinal, null);
                }
                else
                {
                    _updatableRecord.SetString(ordinal, value);
                }
            }
            if (_resultSet != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _resultSet.SetValue(ordinal, null);
                }
                else
                {
                    _resultSet.SetString(ordinal, value);
                }
            }
        }

        /// <summary>
        /// Takes an untyped value; matching it to the column type is left to the wrapped object.
        /// </summary>
        public void SetValue(int ordinal, object value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetValue(ordinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetValue(ordinal, value);
            }
        }

        /// <summary>
        /// Passes the array straight through; matching its length and order to the columns is left
        /// to the wrapped object.
        /// </summary>
        public void SetValues(object[] values)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetValues(values);
            }
            if (_resultSet != null)
            {
                _resultSet.SetValues(values);
            }
        }

        /// <summary>
        /// Finds the ordinal for fieldName on whichever target is set. When the name is unknown, it
        /// returns false and writes nothing. Otherwise it writes at that ordinal and returns true.
        /// </summary>
        public bool TrySetBoolean(string fieldName, bool value)
        {
            // These starting values are replaced by the lookup, since a constructor always leaves
            // one target set for the checks below.
            var fieldOrdinal = 0;
            var exists = false;

            if (_updatableRecord != null)
            {
                exists = _updatableRecord.TryGetOrdinal(fieldName, out fieldOrdinal);
            }
            if (_resultSet != null)
            {
                exists = _resultSet.TryGetOrdinal(fieldName, out fieldOrdinal);
            }

            // An unknown column name ends the call here, so a missing field is reported through
            // the return value and no exception is thrown.
            if (!exists)
            {
                return false;
            }

            if (_updatableRecord != null)
            {
                _updatableRecord.SetBoolean(fieldOrdinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetBoolean(fieldOrdinal, value);
            }
            return true;
        }

        /// <summary>
        /// Same lookup-then-write pattern as TrySetBoolean, for a 16-bit integer column.
        /// </summary>
        public bool TrySetInt16(string fieldName, short value)
        {
            var fieldOrdinal = 0;
            var exists = false;

            if (_updatableRecord != null)
            {
                exists = _updatableRecord.TryGetOrdinal(fieldName, out fieldOrdinal);
            }
            if (_resultSet != null)
            {
                exists = _resultSet.TryGetOrdinal(fieldName, out fieldOrdinal);
            }

            if (!exists)
            {
                return false;
            }

            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt16(fieldOrdinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetInt16(fieldOrdinal, value);
            }
            return true;
        }

        /// <summary>
        /// Same lookup-then-write pattern, but the value goes to SetString exactly as given, with
        /// no mapping of null or empty text to SetValue as SetString above does.
        /// </summary>
        public bool TrySetString(string fieldName, string value)
        {
            var fieldOrdinal = 0;
            var exists = false;
            if (_updatableRecord != null)
            {
                exists = _updatableRecord.TryGetOrdinal(fieldName, out fieldOrdinal);
            }
            if (_resultSet != null)
            {
                exists = _resultSet.TryGetOrdinal(fieldName, out fieldOrdinal);
            }

            if (!exists)
            {
                return false;
            }

            if (_updatableRecord != null)
            {
                _updatableRecord.SetString(fieldOrdinal, value);
            }
            if (_resultSet != null)
            {
                _resultSet.SetString(fieldOrdinal, value);
            }
            return true;
        }
    }
}
