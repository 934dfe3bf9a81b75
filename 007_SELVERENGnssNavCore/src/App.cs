/*
 * Holds application-wide services and distance formatting. The Ninject kernel and log4net logger
 * are static properties that must be assigned before use, and reading Kernel while it is unset
 * throws. The smart distance extensions read the current unit system from settings and pick one
 * unit by magnitude. The string, value and unit methods therefore share the same thresholds, which
 * keeps them in agreement.
 */
using System;
using System.ComponentModel;
using SELVEREN.Common.Units;
using SELVEREN.GIS.Units;
using SELVEREN.GnssNav.Core.Settings;
using log4net;
using log4net.Appender;
using log4net.Repository;
using Ninject;
using IKernel = Ninject.IKernel;


namespace SELVEREN.GnssNav.Core
{
    [Localizable(false)]
    public static class App
    {
        private static IKernel _kernel;

        /// <summary>
        /// Throws when read before it is assigned, so the kernel must be set before any service
        /// lookup.
        /// </summary>
        public static IKernel Kernel
        {
            get
            {
                if (_kernel == null) throw new Exception("No Ninject kernel set for app.");
                return _kernel;
            }
            set { _kernel = value;}
        }

#pragma warning disable 649
        /// <summary>
        /// Assigned from outside this class. CsvHelper and LazyProxy call it without a null check,
        /// so it must be set before they run.
        /// </summary>
        public static ILog Logger { get; set; }
#pragma warning restore 649
        
        /// <summary>
        /// Flushes only appenders derived from BufferingAppenderSkeleton, so that buffered log
        /// events are written out. The as-cast yields null for other appenders, and they are
        /// skipped.
        /// </summary>
        public static void FlushLogBuffers()
        {
            var loggerRepository = LogManager.GetRepository();
            foreach (var appender in loggerRepository.GetAppenders())
            {
                var buffered = appender as BufferingAppenderSkeleton;
                buffered?.Flush();
            }
        }

        /// <summary>
        /// Formats with one decimal place through the N1 numeric format.
        /// </summary>
        public static string ToSmartDistanceString(this GeoDistance distance)
        {
            return distance.ToSmartDistanceString("N1");
        }

        public static string ToSmartDistanceString(this GeoDistance distance, string format)
        {
            switch (AppSettings.Default.CurrentUnits)
            {
                case UnitSystem.Imperial:
                    // Imperial picks miles above 0.9 mi, yards above 1000 ft, and feet otherwise.
                    // For example, 0.5 mi is 2640 ft, so it shows 880 yards, while 800 ft stays in
                    // feet.
                    if (distance.Miles > .9)
                    {
                        return $"{distance.Miles.ToString(format)} {Unit.Mile.ToShortString()}";
                    }

                    return distance.Feet > 1000
                        ? $"{distance.Yards.ToString(format)} {Unit.Yard.ToShortString()}"
                        : $"{distance.Feet.ToString(format)} {Unit.Feet.ToShortString()}";
                case UnitSystem.Metric:
                    // Metric switches to kilometers above 0.9 km. For example, 1500 m gives 1.5 in
                    // kilometers, while 850 m stays in meters.
                    if (distance.Kilometers > .9)
                    {
                        return $"{distance.Kilometers.ToString(format)} {Unit.Kilometer.ToShortString()}";
                    }

                    return $"{distance.Meters.ToString(format)} {Unit.Meter.ToShortString()}";
                default:
                    // Any UnitSystem value other than Imperial or Metric throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the unformatted number that ToSmartDistanceString would print, so its thresholds
        /// must match that method.
        /// </summary>
        public static double GetSmartDistanceValue(this GeoDistance distance)
        {
            switch (AppSettings.Default.CurrentUnits)
            {
                case UnitSystem.Imperial:
                    if (distance.Miles > .9)
                    {
                        return distance.Miles;
                    }

                    return distance.Feet > 1000 ? distance.Yards : distance.Feet;
                case UnitSystem.Metric:
                    return distance.Kilometers > .9 ? distance.Kilometers : distance.Meters;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the unit that matches GetSmartDistanceValue. If the three threshold sets differ,
        /// value and unit will disagree.
        /// </summary>
        public static Unit GetSmartDistanceUnits(this GeoDistance distance)
        {
            switch (AppSettings.Default.CurrentUnits)
            {
                case UnitSystem.Imperial:
                    if (distance.Miles > .9)
                    {
                        return Unit.Mile;
                    }

                    return distance.Feet > 1000 ? Unit.Yard : Unit.Feet;
                case UnitSystem.Metric:
                    return distance.Kilometers > .9 ? Unit.Kilometer : Unit.Meter;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
