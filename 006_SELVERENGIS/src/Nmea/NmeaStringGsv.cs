/*
 * Reads one satellites-in-view sentence. Three header fields give the message count, this
 * message's number and the total satellites in view, and each following group of four fields
 * describes one satellite. Each instance holds only the satellites carried by its own sentence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringGsv : NmeaString
    {
        #region Private Fields

        /// <summary>
        /// Filled only by ParseData and exposed read-only through SatellitesInView.
        /// </summary>
        private readonly List<Satellite> _satellitesInView;

        #endregion

        #region Constructors

        public NmeaStringGsv(string talker, string message, string data, int checksum) 
            : base(talker, message, data, checksum)
        {
            this._satellitesInView = new List<Satellite>();
        }

        #endregion

        public int? MessageNumber { get; private set; }

        public int? NumberOfMessages { get; private set; }

        public int? NumberOfSatellitesInView { get; private set; }

        /// <summary>
        /// Gets a readonly collection of the <see cref="Satellite"/>s in view.
        /// </summary>
        public ReadOnlyCollection<Satellite> SatellitesInView
        {
            // Wraps the live list in a new read-only view on each call, so callers cannot change
            // it.
            get { return new ReadOnlyCollection<Satellite>(this._satellitesInView); }
        }

        protected override void ParseData(string[] data)
        {
            // Header fields are read only when all three exist; otherwise they stay null.
            if (data.Length >= 3)
            {
                NumberOfMessages = GetInt(data[0]);
                MessageNumber = GetInt(data[1]);
                NumberOfSatellitesInView = GetInt(data[2]);
            }

            // Counts whole groups of four after the header, ignoring leftovers: 13 fields give (13
            // - 3) / 4 = 2 satellites. With fewer than three fields, integer division rounds
            // toward zero and the loop does not run.
            int numberOfSatellitesInView = (data.Length - 3) / 4;
            int nextIndex = 3;
            for (int satelliteIndex = 1; satelliteIndex <= numberOfSatellitesInView; satelliteIndex++)
            {
                int? number = GetInt(data[nextIndex]);
                nextIndex++;
                int? elevationAngle = GetInt(data[nextIndex]);
                nextIndex++;
                int? azimuth = GetInt(data[nextIndex]);
                nextIndex++;
                int? signalToNoiseRatio = GetInt(data[nextIndex]);
                nextIndex++;
                // A satellite needs number, elevation and azimuth; a missing signal-to-noise value
                // is stored as -1.
                if (number.HasValue && elevationAngle.HasValue && azimuth.HasValue)
                {
                    var satellite = new Satellite(number.Value, elevationAngle.Value, azimuth.Value, signalToNoiseRatio ?? -1);
                    this._satellitesInView.Add(satellite);
                }
            }
        }
    }
}
