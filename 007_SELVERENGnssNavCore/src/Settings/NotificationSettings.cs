/*
 * Holds three beep options, each backed by a nullable field in which null means unset, so an
 * option reads true until it is set. LoadDefaults restores this by clearing the fields rather than
 * writing true.
 */
namespace SELVEREN.GnssNav.Core.Settings
{
    public class NotificationSettings
    {
        private bool? _beepOnWaypointCollect;
        private bool? _beepOnWaypointArrival;
        private bool? _beepOnTrackCollect;

        public bool BeepOnWaypointCollect
        {
            get { return _beepOnWaypointCollect ?? true; }
            set { _beepOnWaypointCollect = value; }
        }
        public bool BeepOnWaypointArrival
        {
            get { return _beepOnWaypointArrival ?? true; }
            set { _beepOnWaypointArrival = value; }
        }
        public bool BeepOnTrackCollect
        {
            get { return _beepOnTrackCollect ?? true; }
            set { _beepOnTrackCollect = value; }
        }
        public void LoadDefaults()
        {
            _beepOnWaypointCollect = null;
            _beepOnWaypointArrival = null;
            _beepOnTrackCollect = null;
        }
    }
}
