/*
 * Tests the unit types. GeoDistance and Speed convert between metres (or metres per second) and
 * other units through settable properties, compare and add with operators, and print with a unit
 * chosen by the type. MovingAverage and AngularMovingAverage return null until their window is
 * full, then average only the newest values.
 */
extern alias lib;
using System;
using lib::SELVEREN.Common.Units;
using lib::SELVEREN.GIS.Geometry;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GIS.Units;
using Xunit;

namespace SELVEREN.Tests.Part006
{
    public class Units006
    {
        [Fact]
        public void ConvertsDistancesAndSpeeds()
        {
            // 1609.344 m is exactly one statute mile and 1852 m one nautical mile, so these check
            // the factors to nine places.
            Assert.Equal(1, new GeoDistance(1609.344).Miles, 9);
            Assert.Equal(1, new GeoDistance(1852).NauticalMiles, 9);
            Assert.Equal(3.28084, new GeoDistance(1).Feet, 5);
            Assert.Equal(1.093613, new GeoDistance(1).Yards, 6);
            Assert.Equal(1.5, new GeoDistance(1500).Kilometers, 9);
            // Setting Miles stores metres: 2 × 1609.344 = 3218.688.
            var distance = new GeoDistance { Miles = 2 };
            Assert.Equal(3218.688, distance.Meters, 6);
            // The points are one degree apart; 111319.49 m is one degree of arc on a sphere of
            // radius 6378137 m (6378137 × π / 180).
            Assert.Equal(111319.49, GeoDistance.PointDistance(new Point2D(0, 0), new Point2D(1, 0)).Meters, 2);

            var speed = new Speed(10);
            // Speed holds metres per second: 10 × 3.6 = 36 km/h and 10 / 0.514444 ≈ 19.4384 knots.
            Assert.Equal(36, speed.KilometersPerHour, 9);
            Assert.Equal(19.4384, speed.Knots, 4);
            Assert.Equal(22.3694, speed.MilesPerHour, 4);
            Assert.Equal(32.8084, speed.FeetPerSecond, 4);
            Assert.Equal(36, speed.ToUnit(Unit.KilometersPerHour), 9);
            Assert.Equal(0.514444, new Speed { Knots = 1 }.MetersPerSecond, 6);
            // 10 m/s prints in km/h but 2 m/s prints in m/s, so the unit shown depends on the
            // value.
            Assert.Equal("36 km/h", speed.ToString());
            Assert.Equal("2 m/s", new Speed(2).ToString());
            Assert.Equal("999 m", new GeoDistance(999).ToString());
        }

        [Fact]
        public void ComparesAndCombinesUnits()
        {
            Assert.True(new GeoDistance(3) < new GeoDistance(4));
            Assert.Equal(new GeoDistance(7), new GeoDistance(3) + new GeoDistance(4));
            Assert.True(new Speed(1) > new Speed(0.5));
            Assert.Equal(new Speed(3), new Speed(1) + new Speed(2));
            // Asking a speed for a distance unit throws instead of converting.
            Assert.Throws<InvalidOperationException>(() => new Speed(1).ToUnit(Unit.Meter));
        }

        [Fact]
        public void AveragesOverAWindow()
        {
            var average = new MovingAverage(3);
            average.AddValue(1);
            average.AddValue(2);
            Assert.Null(average.Average);
            average.AddValue(3);
            // With 1, 2, 3 the window of 3 is full and the mean is 2. Adding 6 drops the 1: (2 + 3
            // + 6) / 3 ≈ 3.667.
            Assert.Equal(2, average.Average);
            average.AddValue(6);
            Assert.Equal(3.667, average.Average.Value, 3);

            var angles = new AngularMovingAverage(2);
            angles.AddAngle(350);
            Assert.Null(angles.Average);
            angles.AddAngle(10);
            // 350° and 10° average to 0, not the arithmetic 180, so angles are averaged around the
            // circle. Then 10 and 50 give 30, and 50 and 110 give 80.
            Assert.Equal(0, angles.Average);
            angles.AddAngle(50);
            Assert.Equal(30, angles.Average.Value, 9);
            angles.AddAngle(110);
            Assert.Equal(80, angles.Average.Value, 9);
        }
    }
}
