/*
 * Unit systems that the smart distance helpers switch between.
 */
#region

using System.Xml.Serialization;

#endregion

namespace SELVEREN.GnssNav.Core.Settings
{
    public enum UnitSystem
    {
        Imperial,
        Metric
    }
}
