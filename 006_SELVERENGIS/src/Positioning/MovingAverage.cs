/*
 * Keeps a fixed-size window of recent values and reports their mean once the window has filled.
 * Until then the values are only summed. After that, each new value pushes out the oldest one and
 * the mean is adjusted in place rather than recomputed.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.GIS.Positioning
{
	/// <summary>
	/// Calculates a moving average over a defined number of points.
	/// </summary>
	public class MovingAverage
	{
		private readonly Int32 _numberOfAverages;
		private readonly Queue<Double> _values;
		private Double _average;
		/// <summary>
		/// Despite its name, this holds a running sum, not an average, of the values added while
		/// the window fills.
		/// </summary>
		private Double _buildupAverage;
		private Int32 _dataPointCount;

		/// <summary>
		/// Creates a new moving average calculator over a number of points.
		/// </summary>
		/// <param name="numberOfAverages">The number of averages.</param>
		public MovingAverage(Int32 numberOfAverages)
		{
			_numberOfAverages = numberOfAverages;
			_values = new Queue<Double>();
		}

		/// <summary>
		/// Gets the current average, if available; or <see langword="null"/> otherwise.
		/// </summary>
		/// <value>The average or null.</value>
		public Double? Average
		{
			get
			{
				// Null until exactly _numberOfAverages values have arrived since construction or
				// the last Clear.
				if (_numberOfAverages == _dataPointCount)
				{
					return _average;
				}
				return null;
			}
		}

		/// <summary>
		/// Adds the value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void AddValue(Double value)
		{
			// increase the amount of data points we have until we 
			// reach the set number of averages.
			if (_dataPointCount != _numberOfAverages)
			{
				_dataPointCount++;
				_values.Enqueue(value);
				_buildupAverage += value;
				if (_dataPointCount == _numberOfAverages)
				{
					_average = _buildupAverage / _numberOfAverages;
				}
				return;
			}

			// keep removing the last (oldest) value, and add this new one.
			// calculate the new average based on adding the new value to our average,
			// and removing the old value, dividing the value by the number of averages
			var lastValue = _values.Dequeue();
			// With a window of 3 holding 1, 2 and 3, the average is 2; adding 6 gives 2 - 1/3 +
			// 6/3 = 3.667, which is the mean of 2, 3 and 6.
			_average = _average - (lastValue / _numberOfAverages) + (value / _numberOfAverages);
			_values.Enqueue(value);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			// Resetting the count makes Average return null again until the window refills.
			_dataPointCount = 0;
			_average = 0;
			_buildupAverage = 0;
			_values.Clear();
		}
	}
}
