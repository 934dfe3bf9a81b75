/*
 * Keeps a fixed-size window of recent angles in degrees and reports their mean direction once the
 * window has filled, like MovingAverage does for plain values. The mean is taken over unit vectors,
 * so 350 and 10 average to 0, not 180.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.GIS.Positioning
{
	/// <summary>
	/// Calculates the mean direction of a defined number of angles.
	/// </summary>
	public class AngularMovingAverage
	{
		private readonly Int32 _numberOfAverages;
		private readonly Queue<Double> _radians = new Queue<Double>();

		public AngularMovingAverage(Int32 numberOfAverages)
		{
			_numberOfAverages = numberOfAverages;
		}

		/// <summary>
		/// Gets the mean direction in degrees [0, 360) once the window is full; otherwise null.
		/// </summary>
		public Double? Average
		{
			get
			{
				if (_radians.Count == 0 || _radians.Count != _numberOfAverages)
					return null;

				var degrees = Math.Atan2(_radians.Sum(Math.Sin), _radians.Sum(Math.Cos)) * 180 / Math.PI;
				// Rounding drops the last bits of noise, so a mean of exactly north is 0, not 360.
				degrees = Math.Round(degrees, 9) + 0.0;
				return degrees < 0 ? degrees + 360 : degrees;
			}
		}

		/// <summary>
		/// Adds an angle in degrees, pushing out the oldest one when the window is full.
		/// </summary>
		public void AddAngle(Double degrees)
		{
			if (_radians.Count == _numberOfAverages)
				_radians.Dequeue();
			_radians.Enqueue(degrees * Math.PI / 180);
		}

		public void Clear()
		{
			_radians.Clear();
		}
	}
}
