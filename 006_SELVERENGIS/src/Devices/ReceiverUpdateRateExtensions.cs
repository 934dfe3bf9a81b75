/*
 * Converts receiver update rates between the enum, receiver command text, milliseconds between
 * fixes and a frequency in hertz. The text and millisecond conversions map each listed value
 * directly and throw for anything else. The two numeric conversions pick a listed rate by
 * thresholds.
 */
using System;

namespace SELVEREN.GIS.Devices
{
	public static class ReceiverUpdateRateExtensions
	{
		public static String AsHemisphereString(this ReceiverUpdateRates rate)
		{
			switch (rate)
			{
				case ReceiverUpdateRates.Zero:
					return "0";

				case ReceiverUpdateRates.One:
					return "1";

				case ReceiverUpdateRates.Two:
					return "2";

				case ReceiverUpdateRates.Four:
					return "4";

				case ReceiverUpdateRates.Five:
					return "5";

				case ReceiverUpdateRates.Ten:
					return "10";

				case ReceiverUpdateRates.Twenty:
					return "20";

				case ReceiverUpdateRates.FiveSeconds:
					// One fix every five seconds is 0.2 per second, written here with no leading
					// zero.
					return ".2";

				default:
					throw new ArgumentOutOfRangeException("rate");
			}
		}

		/// <summary>
		/// Converts an update rate in Hertz to an update rate enum.
		/// </summary>
		/// <param name="updateRate">The update rate.</param>
		/// <returns>The update rate enum matching the rate.</returns>
		public static ReceiverUpdateRates ToUpdateRate(this Double updateRate)
		{
			// Thresholds are checked from the highest rate down, so each value lands on the
			// highest rate it reaches: 3 Hz gives Two, 0.2 Hz gives One, and anything under 0.1
			// gives Zero. Four and FiveSeconds are never returned.
			if (updateRate >= 20)
			{
				return ReceiverUpdateRates.Twenty;
			}

			if (updateRate >= 10)
			{
				return ReceiverUpdateRates.Ten;
			}

			if (updateRate >= 5)
			{
				return ReceiverUpdateRates.Five;
			}

			if (updateRate >= 2)
			{
				return ReceiverUpdateRates.Two;
			}

			if (updateRate >= .1)
			{
				return ReceiverUpdateRates.One;
			}

			return ReceiverUpdateRates.Zero;
		}

		public static Int32 ToMilliseconds(this ReceiverUpdateRates rate)
		{
			switch (rate)
			{
				case ReceiverUpdateRates.Zero:
					return 0;
				case ReceiverUpdateRates.One:
					return 1000;
				case ReceiverUpdateRates.Two:
					return 500;
				case ReceiverUpdateRates.Four:
					return 250;
				case ReceiverUpdateRates.Five:
					return 200;
				case ReceiverUpdateRates.Ten:
					return 100;
				case ReceiverUpdateRates.Twenty:
					return 50;
				case ReceiverUpdateRates.FiveSeconds:
					return 5000;
				default:
					throw new ArgumentOutOfRangeException("rate");
			}
		}

		public static ReceiverUpdateRates FromMilliseconds(Double totalMilliseconds)
		{
			// Zero or negative intervals mean no updates.
			if (totalMilliseconds <= 0)
			{
				return ReceiverUpdateRates.Zero;
			}
			// Cut-offs fall between neighbouring intervals, so 250 ms gives Four and 1000 ms gives
			// One.
			if (totalMilliseconds < 50)
			{
				return ReceiverUpdateRates.Twenty;
			}
			if (totalMilliseconds < 150)
			{
				return ReceiverUpdateRates.Ten;
			}
			if (totalMilliseconds < 225)
			{
				return ReceiverUpdateRates.Five;
			}
			if (totalMilliseconds < 350)
			{
				return ReceiverUpdateRates.Four;
			}
			if (totalMilliseconds < 700)
			{
				return ReceiverUpdateRates.Two;
			}
			if (totalMilliseconds < 2000)
			{
				return ReceiverUpdateRates.One;
			}
			// Intervals from 2000 to 10000 ms map to FiveSeconds, and anything longer falls back
			// to Zero.
			if (totalMilliseconds > 10000)
			{
				return ReceiverUpdateRates.Zero;
			}
			return ReceiverUpdateRates.FiveSeconds;
		}
	}
}
