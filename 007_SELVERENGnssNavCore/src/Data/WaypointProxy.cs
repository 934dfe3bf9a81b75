/*
 * Loads saved points from a file into Contents and records the outcome in Type as a directory, an
 * invalid format, no valid features, or a single- or multi-feature file. Open must run before
 * GetWaypoints, while ToKmlFeature opens the file itself when needed. Close clears Type, Contents
 * and Error, which returns the proxy to its unopened state. Navigation chooses a single-point or
 * multi-point provider according to how many points were loaded.
 */
using System;
using System.Linq;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SharpKml.Dom;

namespace SELVEREN.GnssNav.Core.Data
{
    public class WaypointProxy : GeoFeatureFileProxy<Waypoint>
    {
        public WaypointProxy(string originalFilepath) 
            : this(originalFilepath, false)
        {
        }

        public WaypointProxy(string originalFilepath, bool isDirectory) 
            : base(originalFilepath, isDirectory)
        {
            // A directory proxy is marked at construction, so Type is already set before Open
            // runs.
            if (isDirectory)
            {
                Type = FeatureFileType.Directory;
            }
        }

        public override INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint)
        {
            // With no points there is nothing to navigate to, so callers get null.
            if (Contents == null || Contents.Length == 0)
            {
                return null;
            }

            if (Contents.Length == 1)
            {
                return new SingleWaypointNavigationProvider(Contents[0]);
            }
            else
            {
                // Two or more points are passed as one list in the file's order.
                return new MultiWaypointNavigationProvider(Contents.Cast<Point3D>().ToList());
            }
        }

        public override SELVEREN.GIS.Positioning.GnssPosition GetFirstOrDefault()
        {
            if (Contents == null || Contents.Length == 0)
            {
                return null;
            }

            return Contents[0];
        }

        public override void Open()
        {
            App.Logger.Debug(String.Format("Opening waypoint proxy {0}", OriginalFilepath));

            // Directories are never parsed; Open only marks them.
            if (IsDirectory)
            {
                Type = FeatureFileType.Directory;
                return;
            }

            try
            {
                Contents = Waypoint.FromFile(OriginalFilepath);
            }
            catch (Exception e)
            {
                // A parse failure is kept in Error and marked InvalidFormat rather than thrown,
                // and Contents keeps its earlier value.
                App.Logger.Error(e.Message, e);

                Error = e;
                Type = FeatureFileType.InvalidFormat;

                return;
            }

            if (Contents == null || Contents.Length == 0)
            {
                Type = FeatureFileType.NoValidFeatures;
                return;
            }

            if (Contents.Length == 1)
            {
                // Only a lone point is given the source path; points from a multi-point file keep
                // their own Filepath.
                Contents[0].Filepath = this.OriginalFilepath;
                Type = FeatureFileType.SingleFeatureFile;
            }
            else
            {
                Type = FeatureFileType.MultiFeatureFile;
            }
        }

        public override void Close()
        {
            // Once Type is null, ToKmlFeature reloads the file and GetWaypoints throws until Open
            // runs again.
            Type = null;
            Contents = null;
            Error = null;
        }

        protected override Feature ToKmlFeature()
        {
            // Loads the file on the first export if it has not been opened yet.
            if (!Type.HasValue || !Type.HasValue) Open();

            if (Contents == null)
            {
                App.Logger.Warn(String.Format("No waypoints found in {0}", OriginalFilepath));
                return null;
            }
            else
            {
                return Waypoint.ToKmlFeature(Filename, Contents);
            }
        }


        public override void Open(bool quickOpen)
        {
            Open();
        }


        public Waypoint[] GetWaypoints()
        {
            if(!Type.HasValue) throw new InvalidOperationException("Proxy must be opened before waypoints can be retreived");
            if (Contents == null) return new Waypoint[0];

            // The caller gets a new array, so replacing its entries leaves Contents unchanged,
            // though the Waypoint objects are the same instances.
            var bank = new Waypoint[Contents.Length];
            Contents.CopyTo(bank, 0);

            return bank;
        }

    }
}
