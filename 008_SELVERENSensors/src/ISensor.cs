/*
 * The sensor contracts: every sensor polls at an update interval and is disposed when no longer read; a
 * compass gives its best heading in degrees, or null when it has none.
 */
using System;

namespace SELVEREN.Sensors
{
    public interface ISensor : IDisposable
    {
        int UpdateInterval { get; set; }
    }

    public interface ICompass : ISensor
    {
        double? BestHeading { get; }
    }
}
