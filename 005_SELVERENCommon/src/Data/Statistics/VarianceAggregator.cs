using System;

namespace SELVEREN.Common.Data.Statistics
{
    /// <summary>
    /// Uses Welford's method for calculating variance in a single pass.
    /// This method does have numeric stability and will not become imprecise
    /// with large sample sets.
    /// </summary>
    /// <remarks>
    /// http://software.intel.com/file/8594
    /// http://www.rowan.edu/open/stuorgs/asl/doc/var.doc
    /// </remarks>
    public class VarianceAggregator
    {
        private int _dataCount;
        private double _max;
        private double _mean;
        private double _min;
        private double _sumOfSquares;

        public int DataPointCount
        {
            get { return _dataCount; }
        }

        public double? Max
        {
            get { return DataPointCount == 0 ? (double?) null : _max; }
        }

        public double? Mean
        {
            get { return DataPointCount == 0 ? (double?) null : _mean; }
        }

        public double? Min
        {
            get { return DataPointCount == 0 ? (double?) null : _min; }
        }

        public double? StandardDeviation
        {
            get
            {
                if (DataPointCount > 2)
                {
                    double? variance = Variance;
                    if (variance.HasValue)
                        return Math.Sqrt(variance.Value);
                }

                return 0d;
            }
        }

        /// <summary>
        /// This returns the variance of the current aggregation range.
        /// This returns null when there are two or fewer data points.
        /// </summary>
        public double? Variance
        {
            get
            {
                if (_dataCount > 2)
                    return _sumOfSquares/(_dataCount - 1);
                else
                    return null;
            }
        }

        public void AddDataPoint(double dataPoint)
        {
            _dataCount++;

            if (_dataCount == 1)
            {
                _sumOfSquares = 0;
                _mean = dataPoint;
                _min = dataPoint;
                _max = dataPoint;
            }
            else
            {
                double delta = dataPoint - _mean;
                _mean = _mean + delta/_dataCount;
                _sumOfSquares = _sumOfSquares + delta*(dataPoint - _mean);

                if (dataPoint < _min)
                    _min = dataPoint;

                if (dataPoint > _max)
                    _max = dataPoint;
            }
        }

        public void Reset()
        {
            _dataCount = 0;
            _mean = 0;
            _sumOfSquares = 0;
            _min = 0;
            _max = 0;
        }
    }
}
