/*
 * The sensor contract: every sensor polls at an update interval and is disposed when no longer read.
 */
using System;

namespace SELVEREN.Sensors
{
    public interface ISensor : IDisposable
    {
        int UpdateInterval { get; set; }
    }
}
