/*
 * Holds the satellites a GNSS receiver reports, either from a given list or by merging NMEA GSV
 * and GSA sentences. GSV sentences are read first to build a distinct satellite list and the
 * largest reported in-view count. GSA sentences then mark satellites as used in the fix. UsedInFix
 * is filled in for the rest only when at least one GSA sentence exists, and otherwise stays null
 * to mean unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Positioning
{
    public sealed class GnssSatelliteInfo
    {
        private readonly List<Satellite> _satellites;

        public GnssSatelliteInfo(IEnumerable<Satellite> satellites)
        {
            _satellites = new List<Satellite>(satellites);
        }

        internal GnssSatelliteInfo(IEnumerable<NmeaStringGsa> gsaStrings, IEnumerable<NmeaStringGsv> gsvStrings)
        {
            _satellites = new List<Satellite>();
            foreach (NmeaStringGsv gsv in gsvStrings)
            {
                if (gsv.NumberOfSatellitesInView != null)
                {
                    // Keeps the largest count across sentences and ignores null values. For
                    // example, counts 11, null and 12 give 12.
                    if (!NumberOfSatellitesInView.HasValue ||
                        gsv.NumberOfSatellitesInView > NumberOfSatellitesInView)
                    {
                        NumberOfSatellitesInView = gsv.NumberOfSatellitesInView;
                    }
                }

                foreach (Satellite sat in gsv.SatellitesInView)
                {
                    // Duplicates are judged by Satellite's own equality through List.Contains.
                    if (!_satellites.Contains(sat))
                    {
                        _satellites.Add(sat);
                    }
                }
            }

            bool add = false;
            foreach (NmeaStringGsa stringGsa in gsaStrings)
            {
                // Becomes true as soon as any GSA sentence is present, even one that lists no
                // satellites.
                add = true;
                IEnumerable<int> channels = stringGsa.SatellitesInUse;
                foreach (int i in channels)
                {
                    int id = i;
                    Satellite sat = _satellites.FirstOrDefault(s => s.Id == id);
                    if (sat != null)
                    {
                        sat.UsedInFix = true;
                        continue;
                    }

                    // A satellite used in the fix but absent from every GSV sentence is still
                    // recorded, with -1 for the other three constructor values.
                    _satellites.Add(new Satellite(id, -1, -1, -1)
                        {
                            UsedInFix = true
                        });
                }
            }

            //overwrite data only if there is valid gsa
            if (add)
            {   
                foreach (Satellite sat in _satellites)
                {
                    if (!sat.UsedInFix.HasValue)
                        sat.UsedInFix = false;
                }
            }
        }

        public IList<Satellite> Satellites
        {
            get { return _satellites; }
        }

        public IList<Satellite> SatellitesInFix
        {
            // Builds a new list on each call. Satellites whose UsedInFix is null are excluded
            // along with those marked false.
            get { return _satellites.Where(s => s.UsedInFix != null && s.UsedInFix.Value).ToList(); }
        }


        public int? NumberOfSatellitesInView { get; private set; }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // This counts list entries, including GSA-only placeholders, rather than
            // NumberOfSatellitesInView.
            buffer.Append("Satellites In View: " + Satellites.Count).Append("\r\n");
            buffer.Append("Satellites In Use: " + SatellitesInFix.Count).Append("\r\n");
            buffer.Append("Channel Indexes:").Append("\r\n");
            buffer.Append("\r\n");
            buffer.Append("Satellites:").Append("\r\n");

            foreach (Satellite sat in Satellites)
            {
                // Only the public constructor can introduce null entries, and they are left out of
                // the text.
                if (sat != null)
                {
                    buffer.Append(sat).Append("\r\n");
                }
            }

            return buffer.ToString();
        }
    }
}
