/*
 * Tests the unit library: converting through both UnitConverter.ConvertValue and Unit.Convert,
 * short and long labels, unit names, equality of UnitValue across units, and refusing to convert
 * between unrelated units.
 */
extern alias lib;
using lib::SELVEREN.Common.Units;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 6: convert units and label them.
    public class UnitTests
    {
        [Fact]
        public void ConvertsAndLabelsDistancesAndSpeeds()
        {
            Assert.Equal(3.28084, UnitConverter.ConvertValue(1d, Unit.Meter, Unit.Feet), 5);
            // The direction is the reverse of ConvertValue: the value is given in the argument
            // unit (1 mile) and comes back in the receiver unit (1609.344 m).
            Assert.Equal(1609.344, Unit.Meter.Convert(1d, Unit.Mile), 6);
            // 36 km/h is 36000 m over 3600 s, which gives 10 m/s.
            Assert.Equal(10d, UnitConverter.ConvertValue(36d, Unit.KilometersPerHour, Unit.MetersPerSecond), 9);
            Assert.Equal("ft", Unit.Feet.ToShortString());
            Assert.Equal("Nautical Miles", Unit.NauticalMile.ToLongString());
            Assert.Equal("km/h", Unit.KilometersPerHour.ToShortString());
            // Equality compares quantities, not units, so 1 km equals 1000 m.
            Assert.Equal(new UnitValue(1000d, Unit.Meter), new UnitValue(1d, Unit.Kilometer));
        }

        [Fact]
        public void EachUnitKeepsItsOwnNameAndLabel()
        {
            Assert.Equal("HectoliterPerHectare", Unit.HectoliterPerHectare.Name);
            Assert.NotEqual(Unit.BushelsPerAcre, Unit.HectoliterPerHectare);
            Assert.True(Unit.HectoliterPerHectare.CanConvert(Unit.BushelsPerAcre));
            Assert.Equal("µV", Unit.Microvolts.ToShortString());
            Assert.Equal("µs", Unit.Microseconds.ToShortString());
            Assert.Equal("mV", Unit.Millivolts.ToShortString());
        }

        [Fact]
        public void UnrelatedUnitsDoNotConvert()
        {
            Assert.False(Unit.Meter.CanConvert(Unit.Volts));
            // Both orders are checked so that equality with a default value is symmetric and does
            // not throw.
            Assert.False(new UnitValue(1d, Unit.Meter).Equals(default(UnitValue)));
            Assert.False(default(UnitValue).Equals(new UnitValue(1d, Unit.Meter)));
            Assert.ThrowsAny<System.Exception>(() => UnitConverter.ConvertValue(1d, Unit.Meter, Unit.Volts));
        }
    }
}
