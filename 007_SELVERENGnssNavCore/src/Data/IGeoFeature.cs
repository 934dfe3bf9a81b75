using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SELVEREN.GnssNav.Core.Csv;
using SELVEREN.GIS.Geometry;

namespace SELVEREN.GnssNav.Core.Data
{

    /// <summary>
    /// Interface for all trackable geo features such as a track and waypoint
    /// </summary>
    public interface IGeoFeature
    {
        GeometryType Type { get; }

        string Filepath { get; set; }

        string Name { get; set; }

        string Note { get; set; }

        string Description { get; set; }

        bool Delete();
        /// <summary>
        /// Saves the feature. This overload should not create a new filename
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="overwrite"></param>
        void Save(string filepath, bool overwrite);

        /// <summary>
        /// Saves the features with the filepath set. Exception is generated if the filepath was not previously set.
        /// </summary>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        string Save(bool overwrite);

        string Save(bool overwrite, GeoFeatureFormat format);

        string Save();



        string Save(GeoFeatureFormat format);

        /// <summary>
        /// Checks the conditions for whether a feature can be saved
        /// </summary>
        /// <returns></returns>
        bool CanBeSaved();

        /// <summary>
        /// Creates the filepath, sets it and returns the filepath without saving
        /// </summary>
        string CreateFilepath();

        string CreateFilepath(GeoFeatureFormat format);

        /// <summary>
        /// Creates the filepath, sets it and returns the filepath without saving
        /// </summary>
        string CreateFilepath(string rootDir);

        /// <summary>
        /// Creates the filepath from name or returns original filepath if not null
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="useExisting"></param>
        /// <returns></returns>
        string CreateFilepath(string rootDir, bool useExisting);

        /// <summary>
        /// Creates the filepath from name or returns original filepath if not null
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="useExisting"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        string CreateFilepath(string rootDir, bool useExisting, GeoFeatureFormat format);

        void ToCsv(string filepath, bool overwrite);

        string ToKml();

        bool AddCustomData(string name, string value);

        string GetCustomData(string name);

        IDictionary<string, string> CustomData { get; }

        Task SaveAsync();

        event EventHandler Saved;

        /// <summary>
        /// Serializes a feature to csv
        /// </summary>
        /// <param name="header"></param>
        /// <param name="exporter"></param>
        void ToCsv(IList<string> header, CsvExporter exporter);

        void Close();

        void Move(string newFilepath);
    }
}
