/*
 * Carries a completed-of-total count for progress handlers and derives a whole-number percentage
 * from it.
 */
namespace SELVEREN.GnssNav.Core.Csv
{
    public class ProgressEventArgs : System.EventArgs
    {
        private readonly int _completed;
        private readonly int _total;

        public ProgressEventArgs(int completed, int total)
        {
            _completed = completed;
            _total = total;
        }

        public int Completed { get { return _completed; } }
        public int Total { get { return _total; } }
        public int Percent 
        { 
            get 
            {
                if (Total == 0)
                    return 0;
                // Integer division truncates, so 1 of 3 gives 33. A zero Total returns 0 above
                // instead of dividing by zero.
                return Completed * 100 / Total; 
            } 
        }
    }
}
