/*
 * Converts values between units in two ways: static helpers that call Convert on the target Unit,
 * and instances that pair two unit names with a conversion delegate. Instances keep the names and
 * resolve them through Unit.GetRegistered on every property access.
 */
using System;

namespace SELVEREN.Common.Units
{
	public class UnitConverter
	{
		private readonly string _fromUnit;
		private readonly string _toUnit;
		private readonly Func<object, object> _convert;

		/// <summary>
		/// When the input is a double, the result is turned back into a double using the current
		/// culture, so a boxed double in gives a double out; other inputs are returned as Convert
		/// gave them.
		/// </summary>
		public static object ConvertValue(object value, Unit fromUnit, Unit to)
		{
			var convert = to.Convert(value, fromUnit);
			if (value is double)
				return System.Convert.ToDouble(convert, System.Globalization.CultureInfo.CurrentCulture);
			
			return convert;
		}
		public static double ConvertValue(double value, Unit fromUnit, Unit to)
		{
			return to.Convert(value, fromUnit);
		}
		public static decimal ConvertValue(decimal value, Unit fromUnit, Unit to)
		{
			return to.Convert(value, fromUnit);
		}
		public static int ConvertValue(int value, Unit fromUnit, Unit to)
		{
			return to.Convert(value, fromUnit);
		}

		/// <summary>
		/// Generic method that will try to convert object to decimal. Will also check to see if the conversion can be made generically.
		/// </summary>
		/// <param name="value">Value to test</param>
		/// <param name="fromUnit">Unit to convert from</param>
		/// <param name="to">Unit to convert to</param>
		/// <returns></returns>
		public static bool CanConvertValue(object value, Unit fromUnit, Unit to)
		{
			if (!to.CanConvert(fromUnit))
				return false;

			try
			{
				// A string with Unit.None on both sides counts as convertible even when it is not
				// numeric, so "abc" returns true here.
				if(value is String && fromUnit == Unit.None && to == Unit.None)
					return true;

				// The parse uses the invariant culture, and any exception it throws makes the
				// method return false.
				System.Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}
		
		public UnitConverter(string fromUnitName, string toUnitName, Func<object, object> convert)
		{
			if (fromUnitName == null) throw new ArgumentNullException("fromUnitName");
			if (toUnitName == null) throw new ArgumentNullException("toUnitName");
			if (convert == null) throw new ArgumentNullException("convert");

			_fromUnit = fromUnitName;
			_toUnit = toUnitName;
			_convert = convert;
		}

		public Unit FromUnit
		{
			// Because the lookup happens on each access, the result follows whatever is registered
			// under the name at that moment.
			get { return Unit.GetRegistered(_fromUnit); }
		}

		public Unit ToUnit
		{
			get { return Unit.GetRegistered(_toUnit); }
		}

		public string ToUnitName
		{
			get { return _toUnit; }
		}

		public string FromUnitName
		{
			get { return _fromUnit; }
		}

		public object Convert(object value)
		{
			var result = _convert(value);
			return result;
		}

		public static UnitConverter New(string propertyName)
	    {
            // Builds an identity converter that uses the same name on both sides and returns its
            // input unchanged.
            return new UnitConverter(propertyName, propertyName, delegate(object d) { return d; });
	    }

        public static UnitConverter New(string fromUnit, string toUnit, Func<object,object> converter)
        {
            return new UnitConverter(fromUnit,toUnit,converter);
        }
	}
}
