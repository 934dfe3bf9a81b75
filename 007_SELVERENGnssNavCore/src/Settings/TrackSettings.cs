/*
 * Holds track-recording options and applies them to a GnssPositionTracker. Most options use
 * nullable fields in which null means unset and the getter supplies a default, so LoadDefaults
 * restores them by clearing the fields. DisableBacklightDim is a plain property that defaults to
 * false and is left untouched by LoadDefaults.
 */
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.GnssNav.Core.Properties;

namespace SELVEREN.GnssNav.Core.Settings
{
    public class TrackSettings
    {
        private string _prefix;
        private int? _incrementStepSizeValue;
        private int? _currentIncrementValue;
        private double? _collectionMinTimeValue;
        private bool? _collectionModeTime;
        private bool? _collectionModeDistance;
        private GeoDistance? _collectionMinDistanceValue;
        private bool? _disableSuspend;

        public string Prefix
        {
            // The first read stores the resource string in the field, so later reads return that
            // value until LoadDefaults clears it.
            get { return _prefix ?? (_prefix = Resources.TrackSettings_Prefix_Track); }
            set { _prefix = value; }
        }

        public int IncrementStepSize
        {
            get { return _incrementStepSizeValue ?? 1; }
            set { _incrementStepSizeValue = value; }
        }

        public int CurrentIncrementValue
        {
            get { return _currentIncrementValue ?? 1; }
            set { _currentIncrementValue = value; }
        }

        public bool DisableBacklightDim { get; set; }

        public bool DisableSuspend
        {
            get { return _disableSuspend ?? true; }
            set { _disableSuspend = value; }
        }

        public bool TimeLimited
        {
            get { return _collectionModeTime ?? true; }
            set { _collectionModeTime = value; }
        }

        public double MinimumTime
        {
            get { return _collectionMinTimeValue ?? 1; }
            set { _collectionMinTimeValue = value; }
        }

        public bool DistanceLimited
        {
            get { return _collectionModeDistance ?? true; }
            set { _collectionModeDistance = value; }
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Reuse)]
        public GeoDistance MinimumDistance
        {
            get { return _collectionMinDistanceValue ?? new GeoDistance(1); }
            set { _collectionMinDistanceValue = value; }
        }

        /// <summary>
        /// A disabled time or distance limit is passed as null. MinimumTime is in seconds, so the
        /// default 1 becomes a one-second interval. The two prevent flags are only ever set to true
        /// here, so turning an option off does not clear a flag that an earlier call set on the
        /// same tracker.
        /// </summary>
        public void ConfigureTracker(GnssPositionTracker tracker)
        {
            tracker.MinimumTime = TimeLimited ? System.TimeSpan.FromSeconds(MinimumTime) : (System.TimeSpan?) null;
            tracker.MinimumDistance = DistanceLimited ? MinimumDistance : (SELVEREN.GIS.Units.GeoDistance?) null;

            if (DisableBacklightDim)
                tracker.PreventBacklightDim = true;
            if (DisableSuspend)
                tracker.PreventDeviceSuspend = true;
        }

        public void LoadDefaults()
        {
            _prefix = null;
            _incrementStepSizeValue = null;
            _currentIncrementValue = null;
            _collectionMinTimeValue = null;
            _collectionModeTime = null;
            _collectionModeDistance = null;
            _collectionMinDistanceValue = null;
            _disableSuspend = null;
        }
    }
}
