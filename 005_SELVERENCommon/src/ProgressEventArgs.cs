/*
 * Event data that reports work done against a total, along with a derived percentage.
 */
using System;

namespace SELVEREN.Common
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long current, long total)
            : this(current, total, string.Empty)
        {
        }

        public ProgressEventArgs(long current, long total, string status)
        {
            // Clamps current to total so the percentage never goes above 100: current 150 with
            // total 100 gives CurrentWork 100 and 100 percent.
            CurrentWork = current > total ? total : current;
            TotalWork = total;
            Status = status;

            // A zero or negative total gives 0 percent instead of dividing by zero; otherwise 25
            // of 200 gives 12.5.
            if (total <= 0)
            {
                ProgressPercent = 0;
            }
            else
            {
                ProgressPercent = ((double)CurrentWork / total) * 100;
            }
        }
            
        public long CurrentWork { get; private set; }
        public long TotalWork { get; private set; }
        public string Status { get; private set; }
        public double ProgressPercent { get; private set; }
    }
}
