/*
 * Defines named units of measure and converts numeric values between them. Each built-in unit is
 * created lazily by its static property, which calls Register. Register stores the unit in the
 * shared RegisteredUnits dictionary under a lock or, if the name is already present, merges the
 * new converters into the existing instance. Each unit holds converters keyed by source unit name.
 * Convert first tries a converter on the target unit, then derives a reverse factor by converting
 * Single through a converter held by the source unit. Units compare equal by name, and
 * unregistered names can be resolved through TryFindAndRegisterUnit, which scans the static
 * properties and then raises the FindAndRegisterUnit event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SELVEREN.Common.Core.Properties;


namespace SELVEREN.Common.Units
{
    /// <summary>
    /// Represents a type of value.
    /// </summary>
    [Serializable]
    public class Unit : IEquatable<Unit>
    {
        /// <summary>
        /// Shared by all units and keyed by unit name with the default ordinal, case-sensitive
        /// comparer; Register also locks on it. Entries appear as each static unit property is
        /// first read, so the contents depend on which properties have been touched so far.
        /// </summary>
        protected internal static readonly Dictionary<string, Unit> RegisteredUnits = new Dictionary<string, Unit>();
        /// <summary>
        /// Converters this unit applies to incoming values, keyed by the source unit's name. Every
        /// entry's ToUnitName must equal this unit's Name, which ValidateConverter checks before
        /// each insert.
        /// </summary>
        private readonly Dictionary<string, UnitConverter> _converters = new Dictionary<string, UnitConverter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Unit"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="shortDisplay">The short display name.</param>
        /// <param name="longDisplay">The long display name.</param>
        /// <param name="converters">The converters.</param>
        protected Unit(string name, string shortDisplay, string longDisplay, params UnitConverter[] converters)
        {
            // A null name is rejected because Name is the registry key and the basis of Equals and
            // GetHashCode; the display strings are not checked and may be null.
            if (name == null)
                throw new ArgumentNullException("name");

            _name = name;
            _shortDisplay = shortDisplay;
            _longDisplay = longDisplay;
            // An explicit null array is accepted and leaves the unit with no converters; omitting
            // the params argument gives an empty array instead.
            if (converters != null)
            {
                foreach (UnitConverter converter in converters)
                {
                    // Validation runs before insertion, so a converter aimed at another unit
                    // throws InvalidOperationException and the unit is never built.
                    ValidateConverter(converter);
                    // Add, unlike UpdateConverter, throws ArgumentException when two converters
                    // passed in the same call share a source name.
                    _converters.Add(converter.FromUnitName, converter);
                }
            }
        }

        /// <summary>
        /// Gets the name of this unit.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        #region Metric Units

        /// <summary>
        /// Default unit used when no unit conversion is possible or this unit appears by itself.
        /// </summary>
        public static Unit None
        {
            get
            {
                // None registers no converters, yet Convert returns any value unchanged when the
                // target is None, so every unit can be converted into it.
                if (_none == null)
                    _none = Register("None",
                                     string.Empty,
                                     string.Empty
                        );
                return _none;
            }
        }

        /// <summary>
        /// Gets the packets unit used to represent packet count.
        /// </summary>
        public static Unit Packets
        {
            get
            {
                // The single-argument UnitConverter.New overload must yield a converter whose
                // ToUnitName is "Packets"; otherwise the constructor's validation throws the first
                // time this property is read. Megahertz, Bytes and Count depend on the same rule
                // for their own names.
                if (_packets == null)
                    _packets = Register("Packets",
                                        Resource.ExtensionMethods_ToLongString_packets,
                                        Resource.ExtensionMethods_ToLongString_packets,
                        UnitConverter.New("Packets")
                        );
                return _packets;
            }
        }

        /// <summary>
        /// Represents degrees Celsius.
        /// </summary>
        public static Unit Celcius
        {
            get
            {
                // Celcius and Farenheit each hold a converter from the other, so both directions
                // use a direct converter rather than the reverse-factor path in Convert.
                if (_celcius == null)
                    _celcius = Register("Celcius",
                                        Resource.degreeCelsius,
                                        Resource.ExtensionMethods_ToLongString_degrees_celcius,
                        UnitConverter.New("Farenheit", "Celcius", ConvertFromFarenheitToCelcius)
                        );
                return _celcius;
            }
        }

        /// <summary>
        /// Represents degrees Fahrenheit.
        /// </summary>
        public static Unit Farenheit
        {
            get
            {
                if (_farenheit == null)
                    _farenheit = Register("Farenheit",
                                          Resource.degreeFerenheit,
                                          Resource.ExtensionMethods_ToLongString_degrees_Fahrenheit,
                        UnitConverter.New("Celcius", "Farenheit", ConvertFromCelciusToFarenheit)
                        );
                return _farenheit;
            }
        }

        /// <summary>
        /// Represents degrees
        /// </summary>
        public static Unit Degrees
        {
            // Registered with literal display strings rather than Resource entries, and with no
            // converters of its own.
            get { return _degree ?? (_degree = Register("Degrees", "°", "degrees")); }
        }


        /// <summary>
        /// Represents cubic inches.
        /// </summary>
        public static Unit CubicInches
        {
            get
            {
                // CubicInches holds no converters, so cubic centimeters to cubic inches use the
                // reverse path: 32.774128 divided by CubicCentimeters.Convert(1D, CubicInches) =
                // 16.387064 gives 2.
                if (_cubicInches == null)
                    _cubicInches = Register("CubicInches",
                                            Resource.inchCubic
                                            ,
                                            Resource.ExtensionMethods_ToLongString_cubic_inches
                        );
                return _cubicInches;
            }
        }

        /// <summary>
        /// Represents cubic centimeters.
        /// </summary>
        public static Unit CubicCentimeters
        {
            get
            {
                if (_cubicCentimeters == null)
                    _cubicCentimeters = Register("CubicCentimeters",
                                                 Resource.cmCubic
                                                 ,
                                                 Resource.ExtensionMethods_ToLongString_cubic_centimeters,
                        UnitConverter.New("CubicInches", "CubicCentimeters", ConvertFromCubicInchesToCubicCentimeters)
                        );
                return _cubicCentimeters;
            }
        }

        /// <summary>
        /// Represents grams
        /// </summary>
        public static Unit Grams
        {
            get
            {
                // Grams and Kilograms each hold converters from the other and from Pounds, so
                // conversions into either of them from those units are direct.
                if (_grams == null)
                    _grams = Register("Grams",
                                      Resource._g
                                      ,
                                      Resource.ExtensionMethods_ToLongString_grams,
                        UnitConverter.New("Kilograms", "Grams", ConvertFromKilogramsToGrams),
                        UnitConverter.New("Pounds", "Grams", ConvertFromPoundsToGrams)
                        );
                return _grams;
            }
        }

        /// <summary>
        /// Represents Kilograms.
        /// </summary>
        public static Unit Kilograms
        {
            get
            {
                if (_kilograms == null)
                    _kilograms = Register("Kilograms",
                                          Resource._kg
                                          ,
                                          Resource.ExtensionMethods_ToLongString_kilograms,
                        UnitConverter.New("Grams", "Kilograms", ConvertFromGramsToKilograms),
                        UnitConverter.New("Pounds", "Kilograms", ConvertFromPoundsToKilograms)
                        );
                return _kilograms;
            }
        }

        /// <summary>
        /// Represents grams per hectoliter
        /// </summary>
        public static Unit GramsPerHectoliter
        {
            get
            {
                if (_gramsPerHectoliter == null)
                    _gramsPerHectoliter = Register("GramsPerHectoliter",
                                                   Resource._g_hL
                                                   ,
                                                   Resource.ExtensionMethods_ToLongString_grams_per_hectoliter,
                        UnitConverter.New("KilogramsPerHectoliter", "GramsPerHectoliter",
                                          ConvertFromKilogramsPerHectoliterToGramsPerHectoliter),
                        UnitConverter.New("PoundsPerBushel", "GramsPerHectoliter",
                                          ConvertFromPoundsPerBushelToGramsPerHectoliter)
                        );
                return _gramsPerHectoliter;
            }
        }

        /// <summary>
        /// Represents Pounds
        /// </summary>
        public static Unit Pounds
        {
            get
            {
                // Pounds registers no converters, so grams or kilograms to pounds go through the
                // Pounds converters above in reverse: 907.18474 g divided by Grams.Convert(1D,
                // Pounds) = 453.59237 gives 2 lb.
                if (_pounds == null)
                    _pounds = Register("Pounds",
                                       Resource.ExtensionMethods_ToShortString_lb,
                                       Resource.ExtensionMethods_ToLongString_pounds
                        );
                return _pounds;
            }
        }

        /// <summary>
        /// Represents kilograms per hectoliter
        /// </summary>
        public static Unit KilogramsPerHectoliter
        {
            get
            {
                if (_kilogramsPerHectoliter == null)
                    _kilogramsPerHectoliter = Register("KilogramsPerHectoliter",
                                                       Resource.ExtensionMethods_ToShortString_kg_hL
                                                       ,
                                                       Resource.ExtensionMethods_ToLongString_kilograms_per_hectoliter,
                        UnitConverter.New("GramsPerHectoliter", "KilogramsPerHectoliter",
                                          ConvertFromGramsPerHectoliterToKilogramsPerHectoliter),
                        UnitConverter.New("PoundsPerBushel", "KilogramsPerHectoliter",
                                          ConvertFromPoundsPerBushelToKilogramsPerHectoliter)
                        );
                return _kilogramsPerHectoliter;
            }
        }


        /// <summary>
        /// Represents pounds per bushel
        /// </summary>
        public static Unit PoundsPerBushel
        {
            get
            {
                // Registers no converters, so hectoliter-based values into PoundsPerBushel use the
                // reverse path: 77.2311546 kg/hL divided by KilogramsPerHectoliter.Convert(1D,
                // PoundsPerBushel) = 1.28718591 gives 60.
                if (_poundsPerBushel == null)
                    _poundsPerBushel = Register("PoundsPerBushel",
                                                Resource.ExtensionMethods_ToShortString_lb_bu
                                                ,
                                                Resource.ExtensionMethods_ToLongString_pounds_per_bushel
                        );
                return _poundsPerBushel;
            }
        }


        /// <summary>
        /// Represents Microseconds.
        /// </summary>
        public static Unit Microseconds
        {
            get
            {
                // Microseconds and Milliseconds each hold a converter from the other, so both
                // directions are direct.
                if (_microseconds == null)
                    _microseconds = Register("Microseconds",
                                             Resource.ExtensionMethods_ToShortString_us
                                             ,
                                             Resource.ExtensionMethods_ToLongString_microseconds,
                        UnitConverter.New("Milliseconds", "Microseconds", ConvertFromMillisecondsToMicroseconds)
                        );
                return _microseconds;
            }
        }

        /// <summary>
        /// Represents Milliseconds.
        /// </summary>
        public static Unit Milliseconds
        {
            get
            {
                if (_milliseconds == null)
                    _milliseconds = Register("Milliseconds",
                                             Resource.ExtensionMethods_ToShortString_ms
                                             ,
                                             Resource.ExtensionMethods_ToLongString_milliseconds,
                        UnitConverter.New("Microseconds", "Milliseconds", ConvertFromMicrosecondsToMilliseconds)
                        );
                return _milliseconds;
            }
        }

        /// <summary>
        /// Represents millivolts.
        /// </summary>
        public static Unit Millivolts
        {
            get
            {
                // Millivolts, Microvolts and Volts each hold converters from the other two, so
                // every conversion inside this group is direct.
                if (_millivolts == null)
                    _millivolts = Register("Millivolts",
                                           Resource.ExtensionMethods_ToShortString_mV
                                           ,
                                           Resource.ExtensionMethods_ToLongString_millivolts,
                        UnitConverter.New("Microvolts", "Millivolts", ConvertFromMicrovoltsToMillivolts),
                        UnitConverter.New("Volts", "Millivolts", ConvertFromVoltsToMillivolts)
                        );
                return _millivolts;
            }
        }

        /// <summary>
        /// Represents microvolts.
        /// </summary>
        public static Unit Microvolts
        {
            get
            {
                if (_microvolts == null)
                    _microvolts = Register("Microvolts",
                                           Resource.ExtensionMethods_ToShortString_uV
                                           ,
                                           Resource.ExtensionMethods_ToLongString_microvolts,
                        UnitConverter.New("Volts", "Microvolts", ConvertFromVoltsToMicrovolts),
                        UnitConverter.New("Millivolts", "Microvolts", ConvertFromMillivoltsToMicrovolts)
                        );
                return _microvolts;
            }
        }

        /// <summary>
        /// Represents volts.
        /// </summary>
        public static Unit Volts
        {
            get
            {
                if (_volts == null)
                    _volts = Register("Volts",
                                      Resource.ExtensionMethods_ToShortString_V
                                      ,
                                      Resource.ExtensionMethods_ToLongString_volts,
                        UnitConverter.New("Microvolts", "Volts", ConvertFromMicrovoltsToVolts),
                        UnitConverter.New("Millivolts", "Volts", ConvertFromMillivoltsToVolts)
                        );
                return _volts;
            }
        }

        public static Unit Hertz
        {
            get
            {
                // Registered with no converters, so a conversion into Hertz depends on a converter
                // held by the source unit.
                return _hertz ??
                       (_hertz = Register("Hertz", Resource.ToShortString_Hertz, Resource.ToLongString_Hertz));
            }
        }

        /// <summary>
        /// Represents a percent.
        /// </summary>
        public static Unit Percent
        {
            get
            {
                // The converter is keyed on None, so Percent.Convert(value, None) runs
                // ConvertFromPercentToPercent, while converting a percent into None returns the
                // value unchanged through the None check in Convert.
                if (_percent == null)
                    _percent = Register("Percent",
                                        Resource._percent,
                                        Resource.ExtensionMethods_ToLongString_percent, UnitConverter.New("None",
                                                                                                          "Percent",
                                                                                                          ConvertFromPercentToPercent));
                return _percent;
            }
        }

        /// <summary>
        /// Represents QValues.
        /// </summary>
        public static Unit QValue
        {
            get
            {
                // QValue and DeviceQValue each hold a converter from the other, scaling by 10000
                // in opposite directions.
                if (_qValue == null)
                    _qValue = Register("QValue",
                                       string.Empty, string.Empty,
                                       UnitConverter.New("DeviceQValue", "QValue", ConvertFromDeviceQValueToQValue));

                return _qValue;
            }
        }

        /// <summary>
        /// Represents DeviceQValues.
        /// </summary>
        public static Unit DeviceQValue
        {
            get
            {
                if (_deviceQValue == null)
                    _deviceQValue = Register("DeviceQValue", string.Empty, string.Empty,
                                             UnitConverter.New("QValue", "DeviceQValue", ConvertFromQValueToDeviceQValue));

                return _deviceQValue;
            }
        }

        /// <summary>
        /// Represents a megahertz.
        /// </summary>
        public static Unit Megahertz
        {
            get
            {
                // Like Packets, this relies on the single-argument New producing a converter that
                // passes validation for the name Megahertz.
                if (_megahertz == null)
                    _megahertz = Register("Megahertz",
                                          Resource.ExtensionMethods_ToShortString_Mhz
                                          ,
                                          Resource.ExtensionMethods_ToLongString_megahertz,
                                          UnitConverter.New("Megahertz")
                        );
                return _megahertz;
            }
        }

        /// <summary>
        /// Gets a bytes unit used to represent byte values.
        /// </summary>
        public static Unit Bytes
        {
            get
            {
                // Both display strings come from the same long-form Resource entry, as with
                // Packets.
                if (_bytes == null)
                    _bytes = Register("Bytes",
                                      Resource.ExtensionMethods_ToLongString_bytes,
                                      Resource.ExtensionMethods_ToLongString_bytes,
                        UnitConverter.New("Bytes")
                        );
                return _bytes;
            }
        }

        /// <summary>
        /// Gets a count unit used to represent count values.
        /// </summary>
        public static Unit Count
        {
            get
            {
                if (_count == null)
                    _count = Register("Count",
                                      Resource.ExtensionMethods_ToShortString_cnt
                                      ,
                                      Resource.ExtensionMethods_ToLongString_count,
                                      UnitConverter.New("Count")
                        );
                return _count;
            }
        }

        /// <summary>
        /// Represents bushels per acre.
        /// </summary>
        public static Unit BushelsPerAcre
        {
            get
            {
                // BushelsPerAcre and HectoliterPerHectare each convert from the other with the
                // same 1.1484004 factor, multiplied in one direction and divided in the other.
                if (_bushelsPerAcre == null)
                    _bushelsPerAcre = Register("BushelsPerAcre",
                                               Resource.ExtensionMethods_ToShortString_bu_ac
                                               ,
                                               Resource.ExtensionMethods_ToLongString_bushels_per_acre, UnitConverter.New("HectoliterPerHectare","BushelsPerAcre", ConvertFromHectoliterPerHectareToBushelsPerAcre));
                return _bushelsPerAcre;
            }
        }

        /// <summary>
        /// Represents hectoliter per hectare.
        /// </summary>
        public static Unit HectoliterPerHectare
        {
            get
            {
                if (_hectoliterPerHectare == null)
                    _hectoliterPerHectare = Register("HectoliterPerHectare",
                                               Resource.ExtensionMethods_ToShortString_hL_ha
                                               ,
                                               Resource.ExtensionMethods_ToLongString_hectoliters_per_hectare, UnitConverter.New("BushelsPerAcre","HectoliterPerHectare", ConvertFromBushelsPerAcreToHectoliterPerHectare));
                return _hectoliterPerHectare;
            }
        }




        /// <summary>
        /// Represents a feet.
        /// </summary>
        public static Unit Feet
        {
            get
            {
                // Feet holds no converters, so conversions into feet use the reverse path: 24
                // inches divided by Inches.Convert(1D, Feet) = 12 gives 2 feet.
                return _feet ??
                       (_feet = Register("Feet",
                                         Resource.ExtensionMethods_ToShortString_ft,
                                         Resource.ExtensionMethods_ToLongString_feet));
            }
        }

        /// <summary>
        /// Represents inches.
        /// </summary>
        public static Unit Inches
        {
            get
            {
                // Inches holds converters from Feet and Meter; centimeters or millimeters into
                // inches use the Inches converters held by those units in reverse.
                if (_inches == null)
                    _inches = Register("Inches", Resource.ExtensionMethods_ToShortString_Inch,
                                       Resource.ToLongString_Inches,
                        UnitConverter.New("Feet", "Inches", ConvertFromFeetToInches),
                        UnitConverter.New("Meter", "Inches", ConvertFromMeterToInches)
                        );
                return _inches;
            }
        }



        /// <summary>
        /// Represents a miles
        /// </summary>
        public static Unit Mile
        {
            get
            {
                // Mile has no converter from Meter or Kilometer, so meters into miles use the
                // reverse path: 3218.688 m divided by Meter.Convert(1D, Mile) = 1609.344 gives 2
                // mi.
                if (_mile == null)
                    _mile = Register("Mile",
                                     Resource.ToShortString_Miles,
                                     Resource.ToLongString_Miles,
                        UnitConverter.New("Feet", "Mile", ConvertFeetToMile),
                        UnitConverter.New("Centimeters", "Mile", ConvertCentimeterToMile),
                        UnitConverter.New("Yard", "Mile", ConvertYardToMile),
                        UnitConverter.New("NauticalMile", "Mile", ConvertNauticalMileToMile),
                        UnitConverter.New("Millimeter", "Mile", ConvertMillimeterToMile)
                        );
                return _mile;
            }
        }

        /// <summary>
        /// Represents a yard
        /// </summary>
        public static Unit Yard
        {
            get
            {
                // Yard has no converter from Meter; Meter holds one from Yard, so 0.9144 m divided
                // by the divisor Meter.Convert(1D, Yard) = 0.9144 gives 1 yd.
                if (_yard == null)
                    _yard = Register("Yard",
                                     Resource.ToShortString_Yards,
                                     Resource.ToLongString_Yards,
                        UnitConverter.New("Feet", "Yard", ConvertFeetToYard),
                        UnitConverter.New("Centimeters", "Yard", ConvertCentimeterToYard),
                        UnitConverter.New("NauticalMile", "Yard", ConvertNauticalMileToYard),
                        UnitConverter.New("Millimeter", "Yard", ConvertMillimeterToYard)
                        );
                return _yard;
            }
        }


        /// <summary>
        /// Represents a nautic miles
        /// </summary>
        public static Unit NauticalMile
        {
            get
            {
                // Meter, Kilometer, Mile and Yard values reach nautical miles through those units'
                // own NauticalMile converters in reverse, since they are not keyed here.
                if (_nauticalMile == null)
                    _nauticalMile = Register("NauticalMile",
                                             Resource.ToShortString_NauticalMiles,
                                             Resource.ToLongString_NauticalMiles,
                        UnitConverter.New("Centimeters", "NauticalMile", ConvertCentimeterToNauticalMile),
                        UnitConverter.New("Millimeter", "NauticalMile", ConvertMillimeterToNauticalMile),
                        UnitConverter.New("Feet", "NauticalMile", ConvertFeetToNauticalMile));
                return _nauticalMile;
            }

        }


        /// <summary>
        /// Represents a kilometer
        /// </summary>
        public static Unit Kilometer
        {
            get
            {
                // Kilometer has no converter from Meter; Meter holds one from Kilometer, so 1500 m
                // divided by Meter.Convert(1D, Kilometer) = 1000 gives 1.5 km.
                if (_kilometer == null)
                    _kilometer =
                        Register("Kilometer", Resource.ToShortString_Kilometers,
                                 Resource.ToLongString_Kilometers,
                                 UnitConverter.New("Feet", "Kilometer", ConvertFeetToKilometer),
                                 UnitConverter.New("Centimeters", "Kilometer", ConvertCentimeterToKilometer),
                                 UnitConverter.New("Mile", "Kilometer", ConvertMileToKilometer),
                                 UnitConverter.New("Yard", "Kilometer", ConvertYardToKilometer),
                                 UnitConverter.New("NauticalMile", "Kilometer", ConverterNauticalMileToKilometer),
                                 UnitConverter.New("Millimeter", "Kilometer", ConvertMillimeterToKilometer),
                                 UnitConverter.New("Inches", "Kilometer", ConvertInchesToKilometer)
                            );

                return _kilometer;
            }
        }

        /// <summary>
        /// Represents a meter
        /// </summary>
        public static Unit Meter
        {
            get
            {
                // The Feet entry uses ConvertFromFeetToMeter while the composite helpers use the
                // equivalent ConvertFeetToMeter; both multiply by 0.3048. Meter has no Inches
                // converter, so inches to meters divide by Inches.Convert(1D, Meter), about 39.37.
                if (_meter == null)
                    _meter = Register("Meter",
                                      Resource.ExtensionMethods_ToShortString_m,
                                      Resource.ExtensionMethods_ToLongString_meters, UnitConverter.New
                                                                                                     ("Feet", "Meter",
                                                                                                      ConvertFromFeetToMeter),

                        UnitConverter.New("Centimeters", "Meter", ConvertCentimeterToMeter),
                        UnitConverter.New("Mile", "Meter", ConvertMileToMeter),
                        UnitConverter.New("Yard", "Meter", ConvertYardToMeter),
                        UnitConverter.New("NauticalMile", "Meter", ConverteNauticalMileToMeter),
                        UnitConverter.New("Millimeter", "Meter", ConvertMillimeterToMeter),
                        UnitConverter.New("Kilometer", "Meter", ConvertKilometerToMeter)
                        );
                return _meter;
            }
        }

        /// <summary>
        /// Represents a Centimeters
        /// </summary>
        public static Unit Centimeters
        {
            get
            {
                // All four converters here return a double for a boxed double input and a decimal
                // for anything else.
                if (_centimeters == null)
                    _centimeters = Register("Centimeters", Resource.ToShortString_Centimeters,
                                            Resource.ToLongString_Centimeters,
                        UnitConverter.New("Inches", "Centimeters", ConvertFromInchesToCentimeters),
                        UnitConverter.New("Feet", "Centimeters", ConvertFromFeetToCentimeters),
                        UnitConverter.New("Millimeter", "Centimeters", ConvertFromMillimeterToCentimeters),
                        UnitConverter.New("Meter", "Centimeters", ConvertFromMeterToCentimeters)
                        );
                return _centimeters;
            }
        }

        /// <summary>
        /// Represents a Milimeters
        /// </summary>
        public static Unit Millimeter
        {
            get
            {
                // These converters compute and return decimal for every input, so a boxed double
                // comes back as decimal.
                if (_millimeter == null)
                    _millimeter =
                        Register("Millimeter", Resource.ToShortString_Millimeters, Resource.ToLongString_Millimeters,
                                 UnitConverter.New("Meter", "Millimeter", ConvertMeterToMillimeter),
                                 UnitConverter.New("Centimeters", "Millimeter", ConvertCentimeterToMillimeter),
                                 UnitConverter.New("Feet", "Millimeter", ConvertFromFeetToMillimeter),
                                 UnitConverter.New("Inches", "Millimeter", ConvertFromInchesToMillimeters));
                return _millimeter;
            }
        }


        /// <summary>
        /// Represents a Feet per second
        /// </summary>
        public static Unit FeetPerSecond
        {
            get
            {
                // No converters of its own; MetersPerSecond, MilesPerHour, KilometersPerHour and
                // Knots each hold one from FeetPerSecond, so conversions into feet per second use
                // the reverse path.
                return _feetPerSecond ??
                       (_feetPerSecond = Register("FeetPerSecond", Resource.ToShortString_FeetPerSecond,
                                                  Resource.ToLongString_FeetPerSecond));
            }
        }

        /// <summary>
        /// Represents a MilesPerHour
        /// </summary>
        public static Unit MilesPerHour
        {
            get
            {
                // MilesPerHour has no converter from KilometersPerHour; 96.56064 km/h divided by
                // KilometersPerHour.Convert(1D, MilesPerHour) = 1.609344 gives 60 mph.
                if (_milesPerHour == null)
                    _milesPerHour = Register("MilesPerHour", Resource.ToShortString_MilesPerHour,
                                             Resource.ToLongString_MilesPerHour,
                        UnitConverter.New("FeetPerSecond", "MilesPerHour",
                                          ConvertFromFeetPerSecondToMilesPerHour),
                        UnitConverter.New("MetersPerSecond", "MilesPerHour",
                                          ConvertMetersPerSecondToMilesPerHour)
                        );
                return _milesPerHour;
            }
        }

        /// <summary>
        /// Represents a MetersPerSecond
        /// </summary>
        public static Unit MetersPerSecond
        {
            get
            {
                // Apart from FeetPerSecond, conversions into MetersPerSecond use the reverse path,
                // e.g. 36 km/h divided by KilometersPerHour.Convert(1D, MetersPerSecond) = 3.6
                // gives 10.
                if (_metersPerSecond == null)
                    _metersPerSecond = Register("MetersPerSecond", Resource.ToShortString_MetersPerSecond,
                                                Resource.ToLongString_MetersPerSecond,

                        UnitConverter.New("FeetPerSecond", "MetersPerSecond",
                                          ConvertFromFeetPerSecondToMetersPerSecond)
                        );
                return _metersPerSecond;
            }
        }

        /// <summary>
        /// Represents a KilometerPerHour
        /// </summary>
        public static Unit KilometersPerHour
        {
            get
            {
                if (_kilometersPerHour == null)
                    _kilometersPerHour = Register("KilometersPerHour", Resource.ToShortString_KilometersPerHour,
                                                  Resource.ToLongString_KilometersPerHour,
                        UnitConverter.New("FeetPerSecond", "KilometersPerHour",
                                          ConvertFromFeetPerSecondToKilometersPerHour),
                        UnitConverter.New("MetersPerSecond", "KilometersPerHour",
                                          ConvertFromMetersPerSecondToKilometersPerHour),
                        UnitConverter.New("MilesPerHour", "KilometersPerHour",
                                          ConvertFromMilesPerHourToKilometersPerHour)
                        );
                return _kilometersPerHour;
            }
        }

        /// <summary>
        /// Represents a knots
        /// </summary>
        public static Unit Knots
        {
            get
            {
                // Knots holds converters from each of the other four speed units, so conversions
                // into knots are direct, and conversions out of knots use the reverse path, e.g.
                // knots to m/s divide by Knots.Convert(1D, MetersPerSecond), about 1.9438.
                if (_knots == null)
                    _knots = Register("Knots", Resource.ToShortString_Knots, Resource.ToLongString_Knots,
                        UnitConverter.New("FeetPerSecond", "Knots", ConvertFromFeetPerSecondToKnots),
                        UnitConverter.New("MetersPerSecond", "Knots", ConvertMetersPerSecondToKnots),
                        UnitConverter.New("MilesPerHour", "Knots", ConvertMilesPerHourToKnots),
                        UnitConverter.New("KilometersPerHour", "Knots", ConvertKilometersPerHourToKnots)
                        );
                return _knots;
            }
        }


        /// <summary>
        /// Represents kilograms per hectare.
        /// </summary>
        public static Unit KilogramsPerHectare
        {
            get
            {
                // KilogramsPerHectare and MetricTonsPerHectare convert between themselves by a
                // factor of 1000; neither holds a converter from PoundsPerAcre or TonsPerAcre, nor
                // do those hold one from them, so Convert between the instances from these
                // properties throws UnitConversionException.
                if (_kilogramsPerHectare == null)
                    _kilogramsPerHectare = Register("KilogramsPerHectare",
                                                    Resource.ExtensionMethods_ToShortString_kg_ha
                                                    ,
                                                    Resource.ExtensionMethods_ToLongString_kilograms_per_hectare, UnitConverter.New("MetricTonsPerHectare","KilogramsPerHectare", ConvertFromMetricTonsPerHectareToKilogramsPerHectare));
                return _kilogramsPerHectare;
            }
        }

        /// <summary>
        /// Represents metric tons per hectare.
        /// </summary>
        public static Unit MetricTonsPerHectare
        {
            get
            {
                if (_metricTonsPerHectare == null)
                    _metricTonsPerHectare = Register("MetricTonsPerHectare",
                                                    Resource.ExtensionMethods_ToShortString_t_ha
                                                    ,
                                                    Resource.ExtensionMethods_ToLongString_tons_per_hectare, UnitConverter.New("KilogramsPerHectare","MetricTonsPerHectare", ConvertFromKilogramsPerHectareToMetricTonsPerHectare));
                return _metricTonsPerHectare;
            }
        }

        /// <summary>
        /// Represents pounds per acre.
        /// </summary>
        public static Unit PoundsPerAcre
        {
            get
            {
                // PoundsPerAcre and TonsPerAcre convert between themselves by a factor of 2000,
                // each holding the converter from the other.
                if (_poundsPerAcre == null)
                    _poundsPerAcre = Register("PoundsPerAcre",
                                              Resource.ExtensionMethods_ToShortString_lbs_ac
                                              ,
                                              Resource.ExtensionMethods_ToLongString_pounds_per_acre, UnitConverter.New("TonsPerAcre","PoundsPerAcre", ConvertFromTonsPerAcreToPoundsPerAcre) );
                return _poundsPerAcre;
            }
        }

        /// <summary>
        /// Represents tons per acre.
        /// </summary>
        public static Unit TonsPerAcre
        {
            get
            {
                if (_tonsPerAcre == null)
                    _tonsPerAcre = Register("TonsPerAcre",
                                            Resource.ExtensionMethods_ToShortString_t_ac
                                            ,
                                            Resource.ExtensionMethods_ToLongString_tons_per_acre, UnitConverter.New("PoundsPerAcre","TonsPerAcre", ConvertFromPoundsPerAcreToTonsPerAcre));
                return _tonsPerAcre;
            }
        }

        #endregion

        /// <summary>
        /// Display string for this unit such as "km".
        /// </summary>
        public string ShortDisplay
        {
            get { return _shortDisplay; }
        }

        /// <summary>
        /// Long display string for this unit such as "kilometers".
        /// </summary>
        public string LongDisplay
        {
            get { return _longDisplay; }
        }


        /// <summary>
        /// Counts RegisteredUnits entries, which grow lazily as unit properties are first read, so
        /// the figure depends on what has been touched so far.
        /// </summary>
        internal static int TotalRegistered
        {
            get { return RegisteredUnits.Count; }
        }

        #region IEquatable<Unit> Members

        /// <summary>
        /// Compares names with the ordinal, case-sensitive string.Equals; unlike Equals(object),
        /// this overload ignores the runtime type.
        /// </summary>
        public bool Equals(Unit other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(_name, other._name);
        }

        #endregion

        #region Conversions


        /// <summary>
        /// Chains three helpers, millimeters to meters (×0.001), meters to feet (÷0.3048) and feet
        /// to miles (÷5280), each boxing its decimal result: 1,609,344 mm gives 1609.344 m, then
        /// 5280 ft, then 1 mi.
        /// </summary>
        private static object ConvertMillimeterToMile(object arg)
        {
            object inMeters = ConvertMillimeterToMeter(arg);
            object inFeet = ConvertMeterToFeet(inMeters);
            return ConvertFeetToMile(inFeet);
        }

        /// <summary>
        /// Divides by 0.3048 rather than multiplying by a reciprocal, so 3.048 m gives exactly 10
        /// ft. Its caller is ConvertMillimeterToMile; it is not registered as a converter.
        /// </summary>
        private static object ConvertMeterToFeet(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return (1 * arg1) / (decimal)0.3048;
        }

        /// <summary>
        /// Goes through meters and yards: 1 nmi gives 1852 m, about 2025.37 yd, about 6076.12 ft
        /// and about 1.1508 mi. The meter-to-yard step multiplies by a rounded reciprocal, so the
        /// last decimal places can stray from the exact ratio.
        /// </summary>
        private static object ConvertNauticalMileToMile(object arg)
        {
            object inYards = ConvertNauticalMileToYard(arg);
            return ConvertYardToMile(inYards);
        }

        /// <summary>
        /// Triples yards into feet and reuses ConvertFeetToMile: 1760 yd gives 5280 ft and then 1
        /// mi.
        /// </summary>
        private static object ConvertYardToMile(object arg)
        {
            var yards = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            decimal arg1 = yards * 3;
            return ConvertFeetToMile(arg1);
        }


        /// <summary>
        /// The reciprocal 1/30.48 is computed in decimal first and rounded, so 160,934.4 cm gives
        /// about 5280 ft and about 1 mi, off only in far decimal places.
        /// </summary>
        private static object ConvertCentimeterToMile(object arg)
        {
            var centimeters = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            decimal arg1 = centimeters * (1 / (decimal)30.48);
            return ConvertFeetToMile(arg1);
        }

        /// <summary>
        /// Exact decimal division: 2640 ft gives 0.5 mi. The invariant culture matters only when a
        /// string is passed.
        /// </summary>
        private static object ConvertFeetToMile(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 / 5280;
        }

        /// <summary>
        /// The boxed meters value is turned back into decimal because ConvertMeterToYard takes a
        /// decimal parameter: 914.4 mm gives 0.9144 m and about 1 yd.
        /// </summary>
        private static object ConvertMillimeterToYard(object arg)
        {
            var inMeters = System.Convert.ToDecimal(ConvertMillimeterToMeter(arg), CultureInfo.InvariantCulture);
            return ConvertMeterToYard(inMeters);
        }

        /// <summary>
        /// 1 nmi gives 1852 m and then about 2025.3718 yd.
        /// </summary>
        private static object ConvertNauticalMileToYard(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            object @in = ConverteNauticalMileToMeter(arg1);

            return ConvertMeterToYard(System.Convert.ToDecimal(@in));
        }

        /// <summary>
        /// Multiplies by the decimal reciprocal of 0.9144, rounded to decimal precision, so 0.9144
        /// m yields a value within a tiny margin of 1 yd rather than exactly 1.
        /// </summary>
        private static decimal ConvertMeterToYard(decimal meter)
        {
            var arg = System.Convert.ToDecimal(meter);
            return arg * (1 / (decimal)0.9144);
        }

        /// <summary>
        /// 91.44 cm gives 0.9144 m and then about 1 yd.
        /// </summary>
        private static object ConvertCentimeterToYard(object arg)
        {
            var inMeters = System.Convert.ToDecimal(ConvertCentimeterToMeter(arg));
            return ConvertMeterToYard(inMeters);
        }

        /// <summary>
        /// 9 ft gives 3 yd; 10 ft gives 3.333… rounded to decimal precision.
        /// </summary>
        private static object ConvertFeetToYard(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);

            return arg1 / 3;
        }

        /// <summary>
        /// 1000 ft gives 304.8 m and then about 0.16458 nmi.
        /// </summary>
        private static object ConvertFeetToNauticalMile(object arg)
        {
            object inMeter = ConvertFeetToMeter(arg);
            return ConvertMeterToNauticalMile(inMeter);
        }

        /// <summary>
        /// Multiplies by the rounded decimal reciprocal of 1852: 926 m gives about 0.5 nmi.
        /// </summary>
        private static object ConvertMeterToNauticalMile(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);

            return arg1 * (1 / (decimal)1852);
        }

        /// <summary>
        /// Used by the composite helpers; ConvertFromFeetToMeter does the same multiplication for
        /// the registered Feet-to-Meter converter. 10 ft gives 3.048 m.
        /// </summary>
        private static object ConvertFeetToMeter(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 * (decimal)0.3048;
        }

        /// <summary>
        /// 1,852,000 mm gives 1852 m and then about 1 nmi.
        /// </summary>
        private static object ConvertMillimeterToNauticalMile(object arg)
        {
            object inMeters = ConvertMillimeterToMeter(arg);
            return ConvertMeterToNauticalMile(inMeters);
        }

        /// <summary>
        /// 185,200 cm gives 1852 m and then about 1 nmi.
        /// </summary>
        private static object ConvertCentimeterToNauticalMile(object arg)
        {
            object inMeters = ConvertCentimeterToMeter(arg);
            return ConvertMeterToNauticalMile(inMeters);
        }

        /// <summary>
        /// One factor with no intermediate step: 39,370 in gives 0.999998 km.
        /// </summary>
        private static object ConvertInchesToKilometer(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 * (decimal)0.0000254;
        }

        /// <summary>
        /// 2,500,000 mm gives 2.5 km.
        /// </summary>
        private static object ConvertMillimeterToKilometer(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 * (decimal)0.000001;
        }

        /// <summary>
        /// 2 nmi gives 3.704 km.
        /// </summary>
        private static object ConverterNauticalMileToKilometer(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 * (decimal)1.852;
        }

        /// <summary>
        /// 1000 yd gives 0.9144 km.
        /// </summary>
        private static object ConvertYardToKilometer(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return arg1 * (decimal)0.0009144;
        }

        /// <summary>
        /// Goes through feet and meters, all exact in decimal: 1 mi gives 5280 ft, 1609.344 m and
        /// 1.609344 km.
        /// </summary>
        private static object ConvertMileToKilometer(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            object metersArg = ConvertMileToMeter(placeHolder);
            object kmArg = ConvertMeterToKilometer(metersArg);
            return kmArg;
        }

        /// <summary>
        /// Used by ConvertMileToKilometer; 1500 m gives 1.5 km.
        /// </summary>
        private static object ConvertMeterToKilometer(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 250,000 cm gives 2.5 km.
        /// </summary>
        private static object ConvertCentimeterToKilometer(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.00001;
        }

        /// <summary>
        /// 1000 ft gives 0.3048 km.
        /// </summary>
        private static object ConvertFeetToKilometer(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.0003048;
        }

        /// <summary>
        /// 2500 mm gives 2.5 m; registered for Millimeter to Meter and also the first step of
        /// several composite helpers.
        /// </summary>
        private static object ConvertMillimeterToMeter(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 1.5 km gives 1500 m. Because Kilometer holds no Meter converter, Convert also calls this
        /// with Single to get the divisor 1000 for meters to kilometers.
        /// </summary>
        private static object ConvertKilometerToMeter(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 0.5 nmi gives 926 m; also the first step of the nautical-mile-to-yard and
        /// nautical-mile-to-mile chains.
        /// </summary>
        private static object ConverteNauticalMileToMeter(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * 1852;
        }

        /// <summary>
        /// 100 yd gives 91.44 m.
        /// </summary>
        private static object ConvertYardToMeter(object arg)
        {
            var yards = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return yards * (decimal)0.9144;
        }

        /// <summary>
        /// 2 mi gives 10,560 ft and then 3218.688 m; the boxed feet value from ConvertMileToFeet is
        /// unboxed again by ConvertFeetToMeter.
        /// </summary>
        private static object ConvertMileToMeter(object arg)
        {
            var miles = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            object inFeet = ConvertMileToFeet(miles);
            return ConvertFeetToMeter(inFeet);
        }

        /// <summary>
        /// Takes a decimal, so callers convert first; 0.25 mi gives 1320 ft.
        /// </summary>
        private static object ConvertMileToFeet(decimal mile)
        {
            return mile * 5280;
        }

        /// <summary>
        /// 150 cm gives 1.5 m.
        /// </summary>
        private static object ConvertCentimeterToMeter(object arg)
        {
            var placeHolder = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.01;
        }

        /// <summary>
        /// Returns LongDisplay as stored, so a null display stays null here, whereas ToString turns
        /// it into an empty string.
        /// </summary>
        public string ToLongString()
        {
            return LongDisplay;
        }

        /// <summary>
        /// Returns ShortDisplay as stored, e.g. an empty string for None.
        /// </summary>
        public string ToShortString()
        {
            return ShortDisplay;
        }

        /// <summary>
        /// A boxed double keeps double arithmetic and returns a double, and anything else is
        /// converted to decimal. Evaluation runs left to right as (x × 1) / 0.0254, so 1 m gives
        /// 39.37007874… in. Convert's reverse path calls this with Single when converting inches to
        /// meters.
        /// </summary>
        private static object ConvertFromMeterToInches(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                return tempArg * 1 / 0.0254;
            }
            decimal temp = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return temp * 1 / (decimal)0.0254;
        }

        /// <summary>
        /// 2.5 m gives 250 cm in either branch.
        /// </summary>
        private static object ConvertFromMeterToCentimeters(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                return tempArg * 100;
            }
            decimal temp = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return temp * 100;
        }

        /// <summary>
        /// (decimal)1 / 10 is exactly 0.1 in decimal, so 15 mm gives 1.5 cm; the double branch
        /// multiplies by the binary 0.1 instead.
        /// </summary>
        private static object ConvertFromMillimeterToCentimeters(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                return tempArg * 0.1;
            }
            decimal temp = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return temp * ((decimal)1 / 10);
        }

        /// <summary>
        /// 2 ft gives 60.96 cm.
        /// </summary>
        private static object ConvertFromFeetToCentimeters(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                return tempArg * 30.48;
            }
            decimal temp = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return temp * (decimal)30.48;
        }

        /// <summary>
        /// 1.5 ft gives 18 in. Convert's reverse path reads Inches.Convert(1D, Feet) from here,
        /// getting the double 12, to turn inches into feet.
        /// </summary>
        private static object ConvertFromFeetToInches(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                double result = tempArg * 12;
                return result;
            }
            decimal tempFeetArg = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            decimal tempResult = tempFeetArg * 12;
            return tempResult;
        }

        /// <summary>
        /// 10 in gives 25.4 cm.
        /// </summary>
        private static object ConvertFromInchesToCentimeters(object arg)
        {
            if (arg is double)
            {
                var tempArg = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                return tempArg * 2.54;
            }
            decimal temp = System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            return temp * (decimal)2.54;
        }

        /// <summary>
        /// Registered as Percent's converter from None. Values strictly between 0 and 1 are
        /// multiplied by 100 and all others pass through, so 0.25 gives 25 and 0.5 gives 50, while
        /// 0, 1, 45 and negative values come back unchanged. A double input returns a double.
        /// </summary>
        private static object ConvertFromPercentToPercent(object value)
        {
            if (value is double)
            {
                var tempValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (tempValue > 0 && tempValue < 1)
                    return tempValue * 100;
                
                    return tempValue;
                
            }
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if (temp > 0 && temp < 1)
                return temp * (decimal)100;
            
                return temp;
            
        }

        /// <summary>
        /// Evaluates (t − 32) × 5 first and then divides by 9: 212 gives 180 × 5 = 900, then 100;
        /// 98.6 gives 333 / 9 = 37.
        /// </summary>
        private static object ConvertFromFarenheitToCelcius(object value)
        {
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return (temp - 32) * (decimal)5 / (decimal)9;
        }

        /// <summary>
        /// 9/5 is evaluated first to exactly 1.8: 100 gives 180 + 32 = 212, and −40 stays −40.
        /// </summary>
        private static object ConvertFromCelciusToFarenheit(object value)
        {
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return (decimal)9 / (decimal)5 * temp + 32;
        }

        /// <summary>
        /// 2 in³ gives 32.774128 cm³.
        /// </summary>
        private static object ConvertFromCubicInchesToCubicCentimeters(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)16.387064;
        }

        /// <summary>
        /// 2500 g gives 2.5 kg.
        /// </summary>
        private static object ConvertFromGramsToKilograms(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 0.75 kg gives 750 g.
        /// </summary>
        private static object ConvertFromKilogramsToGrams(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 10 lb gives 4.5359237 kg.
        /// </summary>
        private static object ConvertFromPoundsToKilograms(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.45359237;
        }

        /// <summary>
        /// The factor is 1000 times the pounds-to-kilograms one: 2 lb gives 907.18474 g.
        /// </summary>
        private static object ConvertFromPoundsToGrams(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)453.59237;
        }

        /// <summary>
        /// 75 kg/hL gives 75,000 g/hL.
        /// </summary>
        private static object ConvertFromKilogramsPerHectoliterToGramsPerHectoliter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 75,000 g/hL gives 75 kg/hL.
        /// </summary>
        private static object ConvertFromGramsPerHectoliterToKilogramsPerHectoliter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 60 gives 77.2311546.
        /// </summary>
        private static object ConvertFromPoundsPerBushelToKilogramsPerHectoliter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)1.28718591;
        }

        /// <summary>
        /// The factor is 1000 times the kilograms-per-hectoliter one: 60 gives 77,231.1546.
        /// </summary>
        private static object ConvertFromPoundsPerBushelToGramsPerHectoliter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)1287.18591;
        }

        /// <summary>
        /// 2500 µs gives 2.5 ms.
        /// </summary>
        private static object ConvertFromMicrosecondsToMilliseconds(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 2.5 ms gives 2500 µs.
        /// </summary>
        private static object ConvertFromMillisecondsToMicroseconds(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 1.5 mV gives 1500 µV.
        /// </summary>
        private static object ConvertFromMillivoltsToMicrovolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 1500 mV gives 1.5 V.
        /// </summary>
        private static object ConvertFromMillivoltsToVolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 1500 µV gives 1.5 mV.
        /// </summary>
        private static object ConvertFromMicrovoltsToMillivolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.001;
        }

        /// <summary>
        /// 2,500,000 µV gives 2.5 V.
        /// </summary>
        private static object ConvertFromMicrovoltsToVolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.000001;
        }

        /// <summary>
        /// 0.0025 V gives 2500 µV.
        /// </summary>
        private static object ConvertFromVoltsToMicrovolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000000;
        }

        /// <summary>
        /// 0.25 V gives 250 mV.
        /// </summary>
        private static object ConvertFromVoltsToMillivolts(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 0.25 gives 2500.
        /// </summary>
        private static object ConvertFromQValueToDeviceQValue(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 10000;
        }

        /// <summary>
        /// 2500 gives 0.25; decimal division undoes the multiply above exactly for values with few
        /// digits like these.
        /// </summary>
        private static object ConvertFromDeviceQValueToQValue(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder / 10000;
        }

        /// <summary>
        /// Divides by the factor the opposite converter multiplies by: 1.1484004 gives 1.
        /// </summary>
        private static object ConvertFromBushelsPerAcreToHectoliterPerHectare(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder / (decimal)1.1484004;
        }

        /// <summary>
        /// 1 gives 1.1484004, and 10 gives 11.484004.
        /// </summary>
        private static object ConvertFromHectoliterPerHectareToBushelsPerAcre(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)1.1484004;
        }

        /// <summary>
        /// Unlike most converters here, this passes no culture, so a string input would be parsed
        /// with the current culture; boxed numbers are unaffected. 60 mph gives 96.56064 km/h.
        /// </summary>
        private static object ConvertFromMilesPerHourToKilometersPerHour(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * (decimal)1.609344;
        }

        /// <summary>
        /// 10 m/s gives 36 km/h; also passes no culture.
        /// </summary>
        private static object ConvertFromMetersPerSecondToKilometersPerHour(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * (decimal)3.6;
        }

        /// <summary>
        /// 3600 / 1609.344 is evaluated first, about 2.23694, so 10 m/s gives about 22.3694 mph.
        /// </summary>
        private static object ConvertMetersPerSecondToMilesPerHour(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * ((decimal)3600 / (decimal)1609.344);
        }

        /// <summary>
        /// 100 ft/s gives 109.728 km/h.
        /// </summary>
        private static object ConvertFromFeetPerSecondToKilometersPerHour(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * (decimal)1.09728;
        }

        /// <summary>
        /// 3600 / 5280 is evaluated first and rounded, so 88 ft/s yields a value within a tiny
        /// margin of 60 mph.
        /// </summary>
        private static object ConvertFromFeetPerSecondToMilesPerHour(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * ((decimal)3600 / (decimal)5280);
        }

        /// <summary>
        /// 10 ft/s gives 3.048 m/s; also the first step of ConvertFromFeetPerSecondToKnots.
        /// </summary>
        private static object ConvertFromFeetPerSecondToMetersPerSecond(object arg)
        {
            var arg1 = System.Convert.ToDecimal(arg);

            return arg1 * (decimal)0.3048;
        }

        /// <summary>
        /// 1.5 m gives 1500 mm.
        /// </summary>
        private static object ConvertMeterToMillimeter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 2.5 cm gives 25 mm.
        /// </summary>
        private static object ConvertCentimeterToMillimeter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 10;
        }

        /// <summary>
        /// 2 in gives 50.8 mm.
        /// </summary>
        private static object ConvertFromInchesToMillimeters(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)25.4;
        }

        /// <summary>
        /// 0.5 ft gives 152.4 mm.
        /// </summary>
        private static object ConvertFromFeetToMillimeter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)304.8;
        }

        /// <summary>
        /// Registered for Feet to Meter, with the same factor as ConvertFeetToMeter: 10 ft gives
        /// 3.048 m.
        /// </summary>
        private static object ConvertFromFeetToMeter(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * (decimal)0.3048;
        }

        /// <summary>
        /// 2500 kg/ha gives 2.5 t/ha.
        /// </summary>
        private static object ConvertFromKilogramsPerHectareToMetricTonsPerHectare(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder / 1000;
        }

        /// <summary>
        /// 2.5 t/ha gives 2500 kg/ha.
        /// </summary>
        private static object ConvertFromMetricTonsPerHectareToKilogramsPerHectare(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 1000;
        }

        /// <summary>
        /// 3000 lb/ac gives 1.5 t/ac.
        /// </summary>
        private static object ConvertFromPoundsPerAcreToTonsPerAcre(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder / 2000;
        }

        /// <summary>
        /// 1.5 t/ac gives 3000 lb/ac.
        /// </summary>
        private static object ConvertFromTonsPerAcreToPoundsPerAcre(object value)
        {
            decimal placeHolder = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return placeHolder * 2000;
        }

        /// <summary>
        /// Divides by 3.6 to reach meters per second, then reuses the knots helper: 36 km/h gives
        /// 10 m/s and about 19.4384 knots.
        /// </summary>
        private static object ConvertKilometersPerHourToKnots(object value)
        {
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            decimal temp1 = temp / (decimal)3.6;
            return ConvertMetersPerSecondToKnots(temp1);
        }

        /// <summary>
        /// 1609.344 / 3600 is exactly 0.44704, so 10 mph gives 4.4704 m/s and about 8.6898 knots.
        /// </summary>
        private static object ConvertMilesPerHourToKnots(object value)
        {
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            decimal temp1 = temp * ((decimal)1609.344 / (decimal)3600);
            return ConvertMetersPerSecondToKnots(temp1);
        }

        /// <summary>
        /// 900 / 463 is computed first, about 1.943844, so 463 m/s yields a value within a tiny
        /// margin of 900. The other knots converters finish here.
        /// </summary>
        private static object ConvertMetersPerSecondToKnots(object value)
        {
            decimal temp = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return temp * ((decimal)900 / (decimal)463);
        }

        /// <summary>
        /// 10 ft/s gives 3.048 m/s and then about 5.9248 knots.
        /// </summary>
        private static object ConvertFromFeetPerSecondToKnots(object value)
        {
            object temp = ConvertFromFeetPerSecondToMetersPerSecond(value);
            return ConvertMetersPerSecondToKnots(temp);
        }

        #endregion



        /// <summary>
        /// Caches behind the static properties; each stays null until its property is first read
        /// and then holds the registered instance. The getters test them without the lock, but
        /// Register returns the already-registered unit for a repeated name, so a second concurrent
        /// first read gets the same instance.
        /// </summary>
        private static Unit _none;
        private static Unit _packets;
        private static Unit _celcius;
        private static Unit _farenheit;
        
        private static Unit _cubicInches;
        private static Unit _cubicCentimeters;
        private static Unit _kilograms;
        private static Unit _grams;
        private static Unit _pounds;
        private static Unit _gramsPerHectoliter;
        private static Unit _kilogramsPerHectoliter;
        
        private static Unit _poundsPerBushel;
        private static Unit _microseconds;
        private static Unit _milliseconds;
        private static Unit _millivolts;
        private static Unit _microvolts;
        private static Unit _volts;
        private static Unit _percent;
        private static Unit _qValue;
        private static Unit _deviceQValue;
        private static Unit _megahertz;
        private static Unit _bytes;
        private static Unit _count;
        private static Unit _bushelsPerAcre;
        
        private static Unit _meter;
        private static Unit _feet;
        private static Unit _kilogramsPerHectare;
        private static Unit _metricTonsPerHectare;
        private static Unit _poundsPerAcre;
        private static Unit _tonsPerAcre;
        private static Unit _centimeters;
        private static Unit _inches;
        private static Unit _hectoliterPerHectare;
        private static Unit _millimeter;
        private static Unit _metersPerSecond;
        private static Unit _feetPerSecond;
        private static Unit _kilometersPerHour;
        private static Unit _milesPerHour;
        private static Unit _knots;
        private static Unit _kilometer;
        
        
        private static Unit _yard;
        private static Unit _mile;
        private static Unit _nauticalMile;
        
        /// <summary>
        /// Set once by the constructor and exposed through LongDisplay, Name and ShortDisplay.
        /// </summary>
        private readonly string _longDisplay;
        private readonly string _name;
        
        private readonly string _shortDisplay;
        private static Unit _hertz;
        private static Unit _degree;

        #region Global Unit goodness

        /// <summary>
        /// Registers a new unit for use.
        /// </summary>
        /// <param name="name">The unit name.</param>
        /// <param name="shortDisplay">The short display name.</param>
        /// <param name="longDisplay">The long display name.</param>
        /// <param name="converters">The converters.</param>
        private static Unit Register(string name, string shortDisplay, string longDisplay, params UnitConverter[] converters)
        {
            // Locks the shared dictionary so the check and the add below act as one step for
            // callers going through Register.
            lock (RegisteredUnits)
            {
                // A repeated name returns the existing instance: the display strings passed now
                // are ignored, and the converters are merged, replacing any with the same source
                // name, so repeated property reads leave the registry unchanged.
                if (IsRegistered(name))
                {
                    Unit unit = GetRegistered(name);
                    unit.AddConverter(converters);
                    return unit;
                }

                // The constructor validates the converters before RegisterUnit adds the unit, so a
                // validation failure leaves the registry unchanged.
                var newUnit = new Unit(name, shortDisplay, longDisplay, converters);
                return RegisterUnit(newUnit);
            }
        }

        /// <summary>
        /// A null array is tolerated, as in the constructor.
        /// </summary>
        private void AddConverter(params UnitConverter[] converters)
        {
            if (converters != null)
                foreach (UnitConverter converter in converters)
                    UpdateConverter(converter);
        }


        /// <summary>
        /// Unlike the constructor's Add, a second converter for the same source replaces the first
        /// instead of throwing; validation runs first, so a mismatched target throws
        /// InvalidOperationException and nothing changes.
        /// </summary>
        private void UpdateConverter(UnitConverter converter)
        {
            ValidateConverter(converter);
            if (_converters.ContainsKey(converter.FromUnitName))
            {
                _converters[converter.FromUnitName] = converter;
            }
            else
            {
                _converters.Add(converter.FromUnitName, converter);
            }
        }

        /// <summary>
        /// The exact-type check means a subclass instance never equals a plain Unit here even with
        /// the same name, although Equals(Unit) compares names only. The == and != operators reach
        /// this override through object.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Unit)obj);
        }

        /// <summary>
        /// Hashes the name, consistent with equality by name, so units work as dictionary and
        /// hash-set keys.
        /// </summary>
        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        /// <summary>
        /// Resolves to object.Equals(object, object): two nulls are equal, a single null is
        /// unequal, otherwise left.Equals(right) runs the override above, so comparing with == null
        /// does not recurse.
        /// </summary>
        public static bool operator ==(Unit left, Unit right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Unit left, Unit right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Matches the exact, case-sensitive name; a null name makes ContainsKey throw
        /// ArgumentNullException. A built-in unit whose property has not yet been read reports
        /// false.
        /// </summary>
        public static bool IsRegistered(string unitName)
        {
            return RegisteredUnits.ContainsKey(unitName);
        }

        /// <summary>
        /// Checks by name, so any instance carrying a registered name counts, including one built
        /// by Unknown; a null unit throws NullReferenceException.
        /// </summary>
        public static bool IsRegistered(Unit unit)
        {
            return IsRegistered(unit._name);
        }

        /// <summary>
        /// Throws InvalidOperationException for a duplicate name rather than replacing the entry;
        /// Register is the route that merges into an existing unit.
        /// </summary>
        public static Unit RegisterUnit(Unit unit)
        {
            if (IsRegistered(unit))
                throw new InvalidOperationException("Unit is already registered");
            RegisteredUnits.Add(unit._name, unit);
            return unit;
        }

        /// <summary>
        /// Requires every converter stored on a unit to produce that unit, using an ordinal string
        /// comparison; the constructor and UpdateConverter call it before each insert.
        /// </summary>
        private void ValidateConverter(UnitConverter converter)
        {
            if (converter.ToUnitName != Name)
                throw new InvalidOperationException(string.Format(
                                                        "This unit {0} cannot have a converter to convert {1} to {2}",
                                                        _name, converter.FromUnitName, converter.ToUnitName));
        }

        /// <summary>
        /// Gets a flag indicating if the specified unit can be converted to this unit.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public bool CanConvert(Unit unit)
        {
            // Equality here is by name; the argument must not be null, because the lookups below
            // read its Name and converters.
            if (unit == this)
                return true;

            // Mirrors the direct and reverse lookups of Convert; Convert also accepts any source
            // when this unit is None, a case not checked here.
            bool result = _converters.ContainsKey(unit.Name);

            if (result)
                return true;

            // The reverse case, which Convert handles by dividing by the converted value of
            // Single.
            result = unit._converters.ContainsKey(Name);

            return result;
        }

        /// <summary>
        /// Converts the specified value from its own unit to this unit.
        /// </summary>
        /// <param name="value">The value together with its unit.</param>
        /// <returns>The converted value.</returns>
        public object Convert(UnitValue value)
        {
            // Passes the value's Value and Units, so this unit is the target and the value's own
            // unit is the source.
            return Convert(value.Value, value.Units);
        }

        public double Convert(double value, Unit fromUnit)
        {
            return System.Convert.ToDouble(Convert((object)value, fromUnit));
        }

        public decimal Convert(decimal value, Unit fromUnit)
        {
            // A boxed decimal sends every converter down its decimal branch, and any double result
            // is converted back with ToDecimal.
            return 
            System.Convert.ToDecimal(Convert((object)value, fromUnit));
        }

        /// <summary>
        /// Tries, in order, identity, the None target, a converter this unit holds for the source,
        /// and a reverse factor from a converter the source holds for this unit, and throws
        /// UnitConversionException when none applies. A null fromUnit throws NullReferenceException
        /// unless this unit is None.
        /// </summary>
        public object Convert(object value, Unit fromUnit)
        {
            // Name equality, so two instances with the same name, such as Unknown("Feet") and
            // Feet, return the value untouched without any converter.
            if (fromUnit == this)
                return value;

            // Reading None registers it on first use; any value converted into None comes back as
            // given.
            if (this == None)
                return value;

            // Direct path: the converter's result is returned as is, so its type, double or
            // decimal, follows the converter.
            if (_converters.ContainsKey(fromUnit.Name))
            {
                return _converters[fromUnit.Name].Convert(value);
            }

            // Reverse path: converts one unit of this unit into the source unit and divides the
            // value by that. For 24 inches into Feet, Feet has no Inches converter but Inches has
            // a Feet one, so the divisor is Inches.Convert(1D, Feet) = 12 and the result 2.
            if (fromUnit._converters.ContainsKey(Name))
            {
                try
                {
                    // A double value keeps double arithmetic and returns a double; a zero divisor
                    // here produces infinity rather than an exception.
                    if (value is double)
                    {
                        double dividend = System.Convert.ToDouble(value);
                        double divisor = System.Convert.ToDouble(fromUnit.Convert(Single, this));
                        double result = dividend / divisor;
                        if (divisor.Equals(1))
                        {
                            result = 1 / dividend;
                        }

                        return System.Convert.ToDouble(result);
                    }
                    // Every other value, such as int, float or decimal, is divided in decimal; a
                    // zero divisor throws DivideByZeroException, which the catch below rewraps.
                    decimal dividendDecimal = System.Convert.ToDecimal(value);
                    decimal divisorDecimal = System.Convert.ToDecimal(fromUnit.Convert(Single, this));
                    decimal resultDecimal = dividendDecimal / divisorDecimal;
                    if (divisorDecimal.Equals(1))
                    {
                        resultDecimal = 1 / dividendDecimal;
                    }
                    return System.Convert.ToDecimal(resultDecimal);
                }
                catch
                {
                    // Any exception from the reverse path, including a decimal overflow or a
                    // converter failure, becomes UnitConversionException; the message formats
                    // fromUnit through ToString, which gives its LongDisplay, and this unit by
                    // Name.
                    throw new UnitConversionException(
                        string.Format("The reverse conversion from {0} to {1} cannot be inferred", fromUnit,
                                      Name));
                }
            }
            // Reached when neither unit holds a converter for the other, as with Hertz and Feet.
            throw new UnitConversionException(
                string.Format("No converter found to convert {0} to {1}", fromUnit, Name));
        }


        /// <summary>
        /// Gets a previously registered unit by its name.
        /// </summary>
        /// <param name="fromUnit"></param>
        /// <returns></returns>
        public static Unit GetRegistered(string fromUnit)
        {
            // Throws KeyNotFoundException for an unregistered name and ArgumentNullException for
            // null; Register and TryFindAndRegisterUnit call IsRegistered first.
            return  RegisteredUnits[fromUnit];
        }

        #endregion


        #region FindUnit Behavior

        /// <summary>
        /// Raised when a unit is not found registered when calling <see cref="TryFindAndRegisterUnit"/>.
        /// </summary>
        public static event EventHandler<FindUnitEventArgs> FindAndRegisterUnit;

        /// <summary>
        /// Raises the find and register unit.
        /// </summary>
        /// <param name="e">The <see cref="FindUnitEventArgs"/> instance containing the event data.</param>
        protected static void RaiseFindAndRegisterUnit(FindUnitEventArgs e)
        {
            // Copying the delegate to a local means a handler removed by another thread between
            // the null check and the call cannot cause a null invocation; handlers get a null
            // sender because the event is static.
            EventHandler<FindUnitEventArgs> handler = FindAndRegisterUnit;
            if (handler != null) handler(null, e);
        }

        /// <summary>
        /// First checks if the unit is registered by its name and if not, raises <see cref="FindAndRegisterUnit"/> to allow
        /// for finding the unit.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool TryFindAndRegisterUnit(string stringValue, out Unit unit)
        {
            // The registry holds a name once its property has been read or it was added through
            // RegisterUnit.
            if (IsRegistered(stringValue))
            {
                unit = GetRegistered(stringValue);
                return true;
            }
            Type type = typeof(Unit);

            // Reads public static Unit properties until a name matches; each read runs that
            // property's lazy Register, so the scan registers every unit it passes. GetProperties
            // returns them in no guaranteed order, which only changes which units are registered
            // before a match.
            foreach (PropertyInfo info in type.GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (info.PropertyType == typeof(Unit))
                {
                    var item = (Unit)info.GetValue(null, null);
                    if (item != null)
                    {
                        // Case-sensitive ordinal match against Name, the same rule the registry
                        // keys use.
                        if (item.Name.Equals(stringValue))
                        {
                            unit = item;
                            return true;
                        }
                    }
                }
            }

            // Subscribers may set Unit on the event arguments; a unit supplied this way is
            // returned as given and is not added to the registry by this method.
            var args = new FindUnitEventArgs(stringValue);
            RaiseFindAndRegisterUnit(args);
            

            if (args.Unit != null)
            {
                unit = args.Unit;
                return true;
            }
            // On failure the out value is None rather than null, so callers can use it without a
            // null check.
            unit = None;
            return false;
        }


        /// <summary>
        /// Creates an instanceof a unit that represents an unknown unit. Unconvertable to other units.
        /// </summary>
        /// <param name="unitName"></param>
        /// <returns></returns>
        public static Unit Unknown(string unitName)
        {
            // The result is not registered and holds an identity converter keyed by its own name;
            // it uses the given string as name, short display and long display, and equals any
            // other unit with that name, registered or not.
            return new Unit(unitName, unitName, unitName, UnitConverter.New(unitName, unitName, o => o));
        }

        #endregion

        /// <summary>
        /// Default unit of 1 to be used for conversions.
        /// </summary>
        protected internal virtual object Single
        {
            // The probe value Convert's reverse path passes to the source unit; it is a boxed
            // double, so converters take their double branch there. A subclass can override it to
            // change that probe.
            get { return 1D; }
        }

        public override string ToString()
        {
            // string.Format turns a null LongDisplay into an empty string; Convert's exception
            // messages use this text for the source unit.
            return string.Format("{0}", LongDisplay);
        }

        public int Convert(int value, Unit fromUnit)
        {
            // The result goes through Convert.ToInt32, which rounds half to even: 15 mm into
            // centimeters gives 1.5 and then 2, and 25 mm gives 2.5 and then 2.
            return System.Convert.ToInt32(Convert((object)value, fromUnit));
        }
    }
}
