/*
 * Collects dilution of precision values and error estimates from GSA, GBS, GST and RRE NMEA
 * sentences for one position, and derives horizontal and vertical error from them. Direct
 * estimates take priority over the DOP-based values from CalculateEstimatedErrors. That method
 * must be called after UpdateFromGsa for its results to follow new DOPs.
 */
using System;

namespace SELVEREN.GIS.Positioning {
	public class GnssPositionAccuracy {
		/// <summary>
		/// Written only by CalculateEstimatedErrors and used as the last fallback.
		/// </summary>
		private double? _estimatedHorizontalError;
		private double? _estimatedVerticalError;

		public GnssPositionAccuracy(double? hDop, double? vDop, double? pDop) {
			HorizontalDilution = hDop;
			VerticalDilution = vDop;
			PositionalDilution = pDop;
		}

		internal GnssPositionAccuracy() {}

		/// <summary>
		/// Returns a new instance on each read, with every value null.
		/// </summary>
		public static GnssPositionAccuracy Empty { get { return new GnssPositionAccuracy(); } }

		public double? AltitudeErrorEstimation { get; internal set; }
		public double? EstimatedHorizontalError {
			get {
				// The order is the RRE estimate, then the root sum of squares of the latitude and
				// longitude errors (3 and 4 give 5), then the DOP-based value.
				if (EstimatedHorizontalPositionError != null)
					return EstimatedHorizontalPositionError;
				if (LatitudeErrorEstimation != null && LongitudeErrorEstimation != null) {
					return Math.Sqrt(Math.Pow(LongitudeErrorEstimation.Value, 2) + Math.Pow(LatitudeErrorEstimation.Value, 2));
				}
				return _estimatedHorizontalError;
			}
		}

		public double? EstimatedVerticalError {
			get {
				// The RRE estimate comes first, then the GBS altitude error, then the DOP-based
				// value.
				if (EstimatedVerticalPositionError != null) {
					return EstimatedVerticalPositionError;
				}
				return AltitudeErrorEstimation == null ? _estimatedVerticalError : (double?)AltitudeErrorEstimation;
			}
		}
		public double? HorizontalDilution { get; private set; }
		public double? EstimatedHorizontalPositionError { get; private set; }
		public double? EstimatedVerticalPositionError { get; private set; }

		public double? LatitudeErrorEstimation { get; internal set; }
		public double? LongitudeErrorEstimation { get; internal set; }
		public double? ExcludedMeasurementErrorEstimate { get; internal set; }
		public double? PositionalDilution { get; private set; }
		public int? PrnOfFailedSatellite { get; internal set; }
		public double? StandardDeviationOfPosition { get; internal set; }

		public double? VerticalDilution { get; private set; }

		/// <summary>
		/// Only the three DOPs are compared; error estimates do not affect equality or the hash.
		/// </summary>
		protected bool Equals(GnssPositionAccuracy other) {
			return HorizontalDilution.Equals(other.HorizontalDilution) && PositionalDilution.Equals(other.PositionalDilution) && VerticalDilution.Equals(other.VerticalDilution);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((GnssPositionAccuracy)obj);
		}

		public override int GetHashCode() {
			unchecked {
				var hashCode = HorizontalDilution.GetHashCode();
				hashCode = (hashCode * 397) ^ PositionalDilution.GetHashCode();
				hashCode = (hashCode * 397) ^ VerticalDilution.GetHashCode();
				return hashCode;
			}
		}

		public static bool operator ==(GnssPositionAccuracy left, GnssPositionAccuracy right) {
			// Static object.Equals handles null on either side before calling the override.
			return Equals(left, right);
		}

		public static bool operator !=(GnssPositionAccuracy left, GnssPositionAccuracy right) {
			return !Equals(left, right);
		}

		public void CalculateEstimatedErrors(GnssErrorSourceSettings settings, double sigma) {
			// A missing DOP on either axis clears both estimates rather than leaving old ones.
			if (HorizontalDilution == null || VerticalDilution == null) {
				_estimatedHorizontalError = null;
				_estimatedVerticalError = null;
				return;
			}

			// Each error is UERE times sigma times the DOP; for example, UERE 5, sigma 2 and HDOP
			// 1.2 give 12.
			_estimatedHorizontalError = settings.UERE * sigma * HorizontalDilution.Value;
			_estimatedVerticalError = settings.UERE * sigma * VerticalDilution.Value;
		}

		public void UpdateFromGsa(SELVEREN.GIS.Nmea.NmeaStringGsa gsa) {
			PositionalDilution = gsa.Pdop;
			HorizontalDilution = gsa.Hdop;
			VerticalDilution = gsa.Vdop;
		}
		public void UpdateFromGbs(SELVEREN.GIS.Nmea.NmeaStringGbs gbs) {
			// Values are assigned as given, including nulls, and replace earlier values from GST.
			LatitudeErrorEstimation = gbs.LatitudeErrorEstimation;
			LongitudeErrorEstimation = gbs.LongitudeErrorEstimation;
			AltitudeErrorEstimation = gbs.AltitudeErrorEstimation;
			PrnOfFailedSatellite = gbs.PrnOfFailedSatellite;
			ExcludedMeasurementErrorEstimate = gbs.MeasurementErrorEstimate;
			StandardDeviationOfPosition = gbs.StandardDeviationOfPosition;
		}
		public void UpdateFromRre(SELVEREN.GIS.Nmea.NmeaStringRre rre) {
			EstimatedHorizontalPositionError = rre.HorizontalErrorEstimate;
			EstimatedVerticalPositionError = rre.VerticalErrorEstimate;
		}

		public void UpdateFromGst(SELVEREN.GIS.Nmea.NmeaStringGst gst) {
			// GST fills the latitude and longitude errors only while both are null, so values from
			// GBS or an earlier GST are kept.
			if (LatitudeErrorEstimation == null && LongitudeErrorEstimation == null) {
				LatitudeErrorEstimation = gst.LatitudeErrorStandardDeviation;
				LongitudeErrorEstimation = gst.LongitudeErrorStandardDeviation;
			}
		}
	}
}
