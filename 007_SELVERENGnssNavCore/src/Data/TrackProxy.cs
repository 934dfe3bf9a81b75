using SELVEREN.GIS.Positioning;
using SharpKml.Dom;
using System;

namespace SELVEREN.GnssNav.Core.Data
{
    public class TrackProxy : GeoFeatureFileProxy<Track>
    {
        /// <summary>
        /// Track type used for file exports
        /// </summary>
        public static TrackType ExportType;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackProxy"/> class.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
        public TrackProxy(string filepath, bool isDirectory)
            : base(filepath, isDirectory)
        {
            if (isDirectory)
                Type = FeatureFileType.Directory;
        }

        /// <summary>
        /// Gets the navigation provider for the file from the specified startpoint.
        /// </summary>
        /// <param name="startPoint">The start point type.</param>
        /// <returns></returns>
        public override INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint)
        {
            if (Contents == null || Contents.Length == 0) return null;

            return Contents[0].GetNavigationProvider(startPoint);
        }

        /// <summary>
        /// Gets the first GNSSPosition from the file
        /// </summary>
        /// <returns></returns>
        public override GnssPosition GetFirstOrDefault()
        {
            if (Contents == null) return null;

            if (Contents.Length > 0 && Contents[0].Count > 0)
            {
                return Contents[0].First;
            }

            return null;
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="quickOpen">if set to <c>true</c> [quick open].</param>
        public override void Open(bool quickOpen)
        {
            App.Logger.Debug(String.Format("Opening track proxy {0}", OriginalFilepath));

            if (IsDirectory)
            {
                Type = FeatureFileType.Directory;
                return;
            }

            try
            {
                FeatureFileType? ty;
                Contents = Track.FromFile(OriginalFilepath, quickOpen, out ty);
                Type = ty;
            }
            catch (Exception e)
            {
                App.Logger.Error(e.Message, e);
                this.Error = e;
                Type = FeatureFileType.InvalidFormat;
                return;
            }

            if (Type.HasValue == false)
            {
                if (Contents == null || Contents.Length == 0)
                {
                    Type = FeatureFileType.NoValidFeatures;
                }
                else if (Contents.Length == 1)
                {
                    Contents[0].Filepath = OriginalFilepath;
                    Type = FeatureFileType.SingleFeatureFile;
                }
                else
                {
                    Type = FeatureFileType.MultiFeatureFile;
                }
            }
        }

        /// <summary>
        /// Closes the file
        /// </summary>
        public override void Close()
        {
            Type = null;
            Contents = null;
            Error = null;
        }

        /// <summary>
        /// Converts the file to a KML container Placemark/Document/Folder that represents the file.
        /// </summary>
        /// <returns></returns>
        protected override Feature ToKmlFeature()
        {
            // convert the file if needed.
            if (Type.HasValue == false || Contents == null)
            {
                Open();
            }

            if (Contents == null)
            {
                App.Logger.Warn(String.Format("No tracks found in {0}", OriginalFilepath));
                return null;
            }

            return Track.ToKmlFeature(Filename, Contents, ExportType);
        }

        /// <summary>
        /// Wraps the open method for all non-quick file openings. Performs a full open.
        /// </summary>
        public override void Open()
        {
            Open(false);
        }
    }
}
