/*
 * Lets sensor code report failures, such as an UpdateInterval below 100 ms, as their own exception
 * type with an optional message and inner exception.
 */
using System;

namespace SELVEREN.Sensors
{
    /// <summary>
    /// Represents a sensor specific exception.
    /// </summary>
    public class SensorException : Exception
    {
        public SensorException()
        { }

        public SensorException(string message)
            : base(message)
        { }

        public SensorException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
