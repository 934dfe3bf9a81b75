using System;

namespace SELVEREN.Common.Units
{
    /// <summary>
    /// Exception that is thrown when physical unit conversions fail.
    /// </summary>
    [Serializable]
    public class UnitConversionException : Exception
    {
        /// <summary>
        /// Creates an instance of the <see cref="UnitConversionException"/> class.
        /// </summary>
        public UnitConversionException()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="UnitConversionException"/> class.
        /// </summary>
        public UnitConversionException(String message) : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="UnitConversionException"/> class.
        /// </summary>
        public UnitConversionException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
