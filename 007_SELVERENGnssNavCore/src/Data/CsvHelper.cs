/*
 * Maps CSV columns to CsvHeaders and works on rows held as ordered lists of header/value pairs.
 * CreateCsvHeaders builds its lookup from CreateLocalizedCsvHeader, which walks DefaultCsvHeader,
 * so localized names and default headers line up index by index. Columns with no exact match go
 * through name heuristics before becoming Unknown. The row helpers find, replace or flatten cells
 * by header without changing column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace SELVEREN.GnssNav.Core.Data
{

    public static class CsvHelper
    {
        /// <summary>
        /// Cache for DefaultCsvHeader, built on first access and reused after that.
        /// </summary>
        private static IList<CsvHeaders> _header;

        /// <summary>
        /// Returns the value of the first cell with the given header, or null when the row has no
        /// such column.
        /// </summary>
        public static string GetFirst(this IList<KeyValuePair<CsvHeaders, string>> csvRow, CsvHeaders header)
        {

            return
                csvRow.Where(value => value.Key == header)
                      .Select(value => value.Value)
                      .FirstOrDefault();
        }

        public static bool HasColumn(this IList<KeyValuePair<CsvHeaders, string>> csvRow, CsvHeaders header)
        {
            return csvRow.Any(value => value.Key == header);
        }

        /// <summary>
        /// Replaces only the first matching cell and keeps its position. When the header is absent
        /// it returns false and adds nothing.
        /// </summary>
        public static bool SetFirst(this IList<KeyValuePair<CsvHeaders, string>> csvRow, CsvHeaders header, string value)
        {
            for (var i = 0; i < csvRow.Count; i++)
            {
                if (csvRow[i].Key == header)
                {
                    csvRow[i] = new KeyValuePair<CsvHeaders, string>(header, value);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops the headers and keeps the cells in their original order.
        /// </summary>
        public static IList<string> ToRow(this IList<KeyValuePair<CsvHeaders, string>> csvRow)
        {


            return csvRow.Select(cell => cell.Value).ToList();
        }

        /// <summary>
        /// Returns one CsvHeaders entry per input column, in input order, so the indices match the
        /// cells of each data row. Matching ignores case and surrounding spaces.
        /// </summary>
        internal static IList<CsvHeaders> CreateCsvHeaders(ICollection<string> header)
        {
            var localizedHeaders = CreateLocalizedCsvHeader();

            var localisedToInternalMap = new Dictionary<string, CsvHeaders>();

            var i = 0;
            // The counter i pairs each localized name with the DefaultCsvHeader entry at the same
            // position. This works because CreateLocalizedCsvHeader walks DefaultCsvHeader in
            // order. If two names uppercase to the same text, Add throws.
            foreach (var localizedHeader in localizedHeaders)
            {
                localisedToInternalMap.Add(localizedHeader.ToUpper(), DefaultCsvHeader[i]);
                i++;
            }

            var foundAndKnown = new List<CsvHeaders>();

            foreach (var rawHeader in header)
            {

                var lHeader = rawHeader.Trim().ToUpper();

                if (localisedToInternalMap.ContainsKey(lHeader))
                {
                    foundAndKnown.Add(localisedToInternalMap[lHeader]);
                }
                else
                {
                    // App.Logger is called here for every unmatched column, so it must be set
                    // before this runs.
                    App.Logger.Debug($"Unknown header {rawHeader}");

                    // Blank or whitespace-only headers skip the heuristics and become Unknown.
                    if (!string.IsNullOrEmpty(lHeader))
                    {
                        // Each heuristic applies only until its header has been found once, so a
                        // second latitude-like column falls through. For example, LAT2 after a
                        // Latitude column matches none of the checks and becomes Unknown.
                        if (!foundAndKnown.Contains(CsvHeaders.Latitude))
                        {
                            // LAT_DEG matches because it starts with L and contains LAT, and
                            // POS_LATITUDE matches through LATITUDE. FLAT does not match, because
                            // it starts with F.
                            if ((lHeader.Contains("LAT") && lHeader[0] == 'L') || lHeader.Contains("LATITUDE"))
                            {
                                foundAndKnown.Add(CsvHeaders.Latitude);
                                continue;
                            }
                        }

                        if (!foundAndKnown.Contains(CsvHeaders.Longitude))
                        {

                            // LNG, LON_E and X_LONG all map to Longitude. XLNG does not, because
                            // LNG only counts when the header starts with L.
                            if (((lHeader.Contains("LNG") || lHeader.StartsWith("LON")) && lHeader[0] == 'L') || lHeader.Contains("LONG"))
                            {
                                foundAndKnown.Add(CsvHeaders.Longitude);
                                continue;
                            }
                        }

                        if (!foundAndKnown.Contains(CsvHeaders.Name))
                        {
                            // Any header containing NAME, such as FILENAME, becomes Name if no
                            // Name column has been seen yet.
                            if (lHeader.Contains("NAME"))
                            {
                                foundAndKnown.Add(CsvHeaders.Name);

                                continue;
                            }
                        }

                    }

                    foundAndKnown.Add(CsvHeaders.Unknown);
                }
            }


            return foundAndKnown;
        }

        /// <summary>
        /// Sets the column order for export and for localized name lookup. Unknown is left out, and
        /// ElapsedTime comes before Name, Description and Notes, unlike the enum order.
        /// </summary>
        internal static IList<CsvHeaders> DefaultCsvHeader
        {
            get
            {
                return _header ??
                          (_header =
                           new List<CsvHeaders>
                           {
                               CsvHeaders.Type,
                               CsvHeaders.TimeStamp,
                               CsvHeaders.Latitude,
                               CsvHeaders.Longitude,
                               CsvHeaders.Altitude,
                               CsvHeaders.GeoidalAltitude,
                               CsvHeaders.Speed,
                               CsvHeaders.Heading,
                               CsvHeaders.MagneticHeading,
                               CsvHeaders.Hdop,
                               CsvHeaders.Vdop,
                               CsvHeaders.Pdop,
                               CsvHeaders.FixQuality,
                               CsvHeaders.FixType,
                               CsvHeaders.SatellitesInFix,
                               CsvHeaders.ElapsedTime,
                               CsvHeaders.Name,
                               CsvHeaders.Description,
                               CsvHeaders.Notes
                           });
            }
        }

        /// <summary>
        /// Returns localized names in DefaultCsvHeader order. Any header added to that list needs a
        /// case here, or the default branch throws.
        /// </summary>
        internal static IList<string> CreateLocalizedCsvHeader()
        {
            var localized = new List<string>();

            foreach (var header in DefaultCsvHeader)
            {
                switch (header)
                {
                    case CsvHeaders.Type:
                        localized.Add(Properties.Resources.Type);
                        break;
                    case CsvHeaders.TimeStamp:
                        localized.Add(Properties.Resources.DateTime);
                        break;
                    case CsvHeaders.Latitude:
                        localized.Add(Properties.Resources.Latitude);
                        break;
                    case CsvHeaders.Longitude:
                        localized.Add(Properties.Resources.Longitude);
                        break;
                    case CsvHeaders.Altitude:
                        localized.Add(Properties.Resources.Altitude);
                        break;
                    case CsvHeaders.GeoidalAltitude:
                        localized.Add(Properties.Resources.GeoidalAltitude);
                        break;
                    case CsvHeaders.Speed:
                        localized.Add(Properties.Resources.Speed);
                        break;
                    case CsvHeaders.Heading:
                        localized.Add(Properties.Resources.Heading);
                        break;
                    case CsvHeaders.MagneticHeading:
                        localized.Add(Properties.Resources.MagneticHeading);
                        break;
                    case CsvHeaders.Hdop:
                        localized.Add(Properties.Resources.Hdop);
                        break;
                    case CsvHeaders.Vdop:
                        localized.Add(Properties.Resources.Vdop);
                        break;
                    case CsvHeaders.Pdop:
                        localized.Add(Properties.Resources.Pdop);
                        break;
                    case CsvHeaders.FixQuality:
                        localized.Add(Properties.Resources.FixQuality);
                        break;
                    case CsvHeaders.FixType:
                        localized.Add(Properties.Resources.FixType);
                        break;
                    case CsvHeaders.SatellitesInFix:
                        localized.Add(Properties.Resources.SattelitesInFix);
                        break;
                    case CsvHeaders.Notes:
                        localized.Add(Properties.Resources.Notes);
                        break;
                    case CsvHeaders.Description:
                        localized.Add(Properties.Resources.Description);
                        break;
                    case CsvHeaders.Name:
                        localized.Add(Properties.Resources.Name);
                        break;
                    case CsvHeaders.ElapsedTime:
                        localized.Add(Properties.Resources.TimeElapsed);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();


                }
            }

            return localized;
        }
    }
}
