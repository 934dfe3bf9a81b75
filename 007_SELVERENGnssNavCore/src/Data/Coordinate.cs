/*
 * Converts GnssPosition values to and from two stored forms: CSV cells keyed by CsvHeaders, and
 * KML SchemaData under a coordinate schema. CSV reading walks headers and cells in step by
 * position, parsing each non-empty cell into the matching property and logging cells that fail to
 * parse; CSV writing produces one header/text pair per requested header, in header order. The KML
 * side defines a schema whose field names are the string constants below, writes SimpleData
 * entries for the values a position has, and reads them back by switching on those same names.
 * Both readers gather the three dilution values in locals and set Accuracy once, after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SharpKml.Dom;
using SchemaData = SharpKml.Dom.SchemaData;


namespace SELVEREN.GnssNav.Core.Data
{
	/// <summary>
	/// Contains both helper methods and data members for saving coordinates in certain file formats.
	/// </summary>
	public static class Coordinate
	{
		internal static readonly DateTime S_NoTimeStamp = new DateTime(2000, 1, 1, 1, 1, 11, 111);

		#region Csv Data

		/// <summary>
		/// Headers and cells are paired by index: the i-th header names the i-th cell. The loop
		/// stops when the cells run out, so a short row leaves the later properties at their
		/// defaults, and cells beyond the header count are never read. A cell that fails to parse
		/// is logged with the row number, and the property keeps its default; the row as a whole is
		/// never rejected.
		/// </summary>
		internal static GnssPosition GetCoordinateFromCsvRow(IList<string> row,
		                                                     IList<CsvHeaders> headers,
		                                                     int line )
		{
			// Index into row. It must advance on every path, including the empty-cell skip below,
			// or every later cell would be read under the wrong header.
			int count = 0;

			var coordinate = new GnssPosition();
			// Dilution values are kept here, not set on the position, because GnssPositionAccuracy
			// is built from all three together after the loop.
			double? hdop = null;
			double? pdop = null;
			double? vdop = null;


			foreach (var header in headers)
			{
				if (count >= row.Count) break;

				string val = row[count];
				if (string.IsNullOrEmpty(val))
				{
					count++;
					continue;
				}

				switch (header)
				{
					case CsvHeaders.TimeStamp:
						DateTime ts;
						if (System.SafeParse.TryParseDateTime(val, out ts))
							coordinate.TimeStamp = ts;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse date time from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Latitude:
						double lat;
						if(System.SafeParse.TryParseDouble(val, out lat))
							coordinate.Latitude = lat;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse latitude from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Longitude:
						double longitude;
						if (System.SafeParse.TryParseDouble(val, out longitude))
							coordinate.Longitude = longitude;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse Longitude from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Altitude:
						double altitude;
						if (System.SafeParse.TryParseDouble(val, out altitude))
							coordinate.SeaLevelAltitude = altitude;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse SeaLevelAltitude from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.GeoidalAltitude :
						double hae;
						if (System.SafeParse.TryParseDouble(val, out hae))
							coordinate.GeoidalAltitude = hae;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse GeoidalAltitude from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Speed:
						double speed;
						if (System.SafeParse.TryParseDouble(val, out speed))
							coordinate.Speed = new Speed { MetersPerSecond = speed };
						else
						{
							App.Logger.Warn(String.Format("Unable to parse speed from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Heading:
						double heading;
						if (System.SafeParse.TryParseDouble(val, out heading))
							coordinate.TrueHeading = heading;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse heading from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.MagneticHeading :
						double mheading;
						if (System.SafeParse.TryParseDouble(val, out mheading))
							coordinate.MagneticHeading = mheading;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse MagneticHeading from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Hdop:
						double hdop1;
						if (System.SafeParse.TryParseDouble(val, out hdop1))
							hdop = hdop1;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse HDOP from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Vdop:
						double vdop1;
						if (System.SafeParse.TryParseDouble(val, out vdop1))
							vdop = vdop1;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse VDOP from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.Pdop:
						double pdop1;
						if (System.SafeParse.TryParseDouble(val, out pdop1))
							pdop = pdop1;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse PDOP from cell {0} on row {1}", val, line));
						}

						break;
					case CsvHeaders.FixQuality:
						// Unlike the numeric cases, a fix quality or fix type that does not parse
						// is dropped without a log entry.
						FixQuality fix;
						if (EnumHelper.TryParse(val, out fix)) coordinate.FixQuality = fix;

						break;
					case CsvHeaders.FixType:
						SELVEREN.GIS.Positioning.FixType type;
						if (EnumHelper.TryParse(val, out type)) coordinate.FixType = type;

						break;
					case CsvHeaders.SatellitesInFix:
						int satInFix;
						if (System.SafeParse.TryParseInt32(val, out satInFix))
							coordinate.SatellitesInFix = satInFix;
						else
						{
							App.Logger.Warn(String.Format("Unable to parse SatellitesInFix from cell {0} on row {1}", val, line));
						}

						break;
					// These headers are known but carry nothing this method stores, so they are
					// skipped without logging; only headers outside the listed cases reach the
					// Info log below.
					case CsvHeaders.Type:
					case CsvHeaders.Description:
					case CsvHeaders.Notes:
					case CsvHeaders.Name:
					case CsvHeaders.ElapsedTime:
					case CsvHeaders.Unknown:
						break;

					default:
						App.Logger.Info(String.Format("Line {2}: Unknown or unsupported header type [{0}] with cell value [{1}]", header,val,line));
						break;
				}
				count++;
			}

			// Accuracy is always replaced, even when no dilution column was present. In that case
			// the position gets a non-null accuracy whose three values are all null.
			coordinate.Accuracy = new GnssPositionAccuracy(hdop, vdop, pdop);

			return coordinate;
		}

		/// <summary>
		/// Type column gets "W" for Waypoint instances and an empty string for any other position.
		/// </summary>
		internal static List<KeyValuePair<CsvHeaders, string>> ToCsvData(this GnssPosition coord,
		                                                                 IList<CsvHeaders> csvHeader)
		{

			string type = (coord is Waypoint) ? "W" : String.Empty;
			return ToCsvData(coord, csvHeader, type);
		}

		/// <summary>
		/// Yields exactly one pair per entry in csvHeader, in the same order and including repeats.
		/// Headers without a case here get an empty string, so the output always lines up with the
		/// header row.
		/// </summary>
		internal static List<KeyValuePair<CsvHeaders, string>> ToCsvData(this GnssPosition coord,
		                                                                 IList<CsvHeaders> csvHeader,
		                                                                 string type)
		{
			var retval = new List<KeyValuePair<CsvHeaders, string>>();
			foreach (CsvHeaders header in csvHeader)
			{
				switch (header)
				{
					case CsvHeaders.Type:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, type));
						break;
					case CsvHeaders.TimeStamp:
						// "o" is the round-trip format, so the time keeps full precision and its
						// kind or offset information.
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, (coord.TimeStamp.HasValue ? coord.TimeStamp.Value.ToString("o") : string.Empty)));
						break;
					case CsvHeaders.Latitude:
						// "N6" formats with six decimals under the current culture; for example, a
						// latitude of 51.5 becomes "51.500000" where the culture uses '.' as its
						// decimal separator.
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Latitude.ToString("N6")));
						break;
					case CsvHeaders.Longitude:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Longitude.ToString("N6")));
						break;
					case CsvHeaders.Altitude:
						// SeaLevelAltitude is formatted directly, so this column always has text,
						// unlike the nullable columns that fall back to an empty string.
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.SeaLevelAltitude.ToString("N2")));
						break;
					case CsvHeaders.GeoidalAltitude:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.GeoidalAltitude.HasValue ? coord.GeoidalAltitude.Value.ToString("N2") : string.Empty));
						break;
					case CsvHeaders.Speed:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Speed.HasValue ? coord.Speed.Value.MetersPerSecond.ToString("N2") : string.Empty));
						break;
					case CsvHeaders.Heading:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.TrueHeading.HasValue ? coord.TrueHeading.Value.ToString("N1") : string.Empty));
						break;
					case CsvHeaders.MagneticHeading:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.MagneticHeading.HasValue ? coord.MagneticHeading.Value.ToString("N1") : string.Empty));
						break;
					case CsvHeaders.Hdop:
						// A missing Accuracy object and a missing single dilution value both
						// produce an empty cell.
						if (coord.Accuracy != null)
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Accuracy.HorizontalDilution.HasValue ? coord.Accuracy.HorizontalDilution.Value.ToString("N1") : string.Empty));
						else
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, string.Empty));
						break;
					case CsvHeaders.Vdop:
						if (coord.Accuracy != null)
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Accuracy.VerticalDilution.HasValue ? coord.Accuracy.VerticalDilution.Value.ToString("N1") : string.Empty));
						else
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, string.Empty));
						break;
					case CsvHeaders.Pdop:
						if (coord.Accuracy != null)
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.Accuracy.PositionalDilution.HasValue ? coord.Accuracy.PositionalDilution.Value.ToString("N1") : string.Empty));
						else
							retval.Add(new KeyValuePair<CsvHeaders, string>(header, string.Empty));
						break;
					case CsvHeaders.FixQuality:
						// Enum names are written as text, which EnumHelper.TryParse reads back in
						// GetCoordinateFromCsvRow.
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.FixQuality.ToString()));
						break;
					case CsvHeaders.FixType:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.FixType.ToString()));
						break;
					case CsvHeaders.SatellitesInFix:
						// Formatted with the invariant culture; zero satellites is written as "0",
						// not left empty.
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, coord.SatellitesInFix.ToString(CultureInfo.InvariantCulture)));
						break;

					default:
						retval.Add(new KeyValuePair<CsvHeaders, string>(header, string.Empty));
						break;
				}
			}

			return retval;
		}

		#endregion

		#region Kml SchemaData

		/// <summary>
		/// The names below are the KML field names. CreateCoordinateSchema and
		/// CreateCoordinateSchemaData write them, and the switch in
		/// PopulateCoordinateFromSchemaData matches on them, so renaming one changes the stored
		/// format for both writing and reading.
		/// </summary>
		internal const string COORDINATE_SCHEMA_NAME = "coordinateSchema";

		internal const string COORDINATE_SCHEMA_ID = "coordinateSchemaId";

		internal const string TIMESTAMP = "timestamp";

		internal const string HORIZONTAL_ACCURACY = "hdop";

		internal const string VERTICAL_ACCURACY = "vdop";

		internal const string PDOP_VALUE = "pdop";

		internal const string SPEED = "speed";

		internal const string TRUE_HEADING = "heading";

		internal const string SAT_IN_FIX = "visSat";

		internal const string GEOALT = "hae";

		internal const string FIX_QUALITY = "fixQuality";

		internal const string FIX_TYPE = "fixType";

		/// <summary>
		/// Builds the schema declaration that SchemaData entries point at through its Id. It
		/// declares ten typed fields, one for each name constant except the schema name and Id.
		/// </summary>
		internal static SharpKml.Dom.Schema CreateCoordinateSchema()
		{
			SharpKml.Dom.Schema schema = new SharpKml.Dom.Schema()
			{
				Name = COORDINATE_SCHEMA_NAME,
				Id = COORDINATE_SCHEMA_ID
			};

			schema.AddField(new SimpleField() { FieldType = "datetime", Name = TIMESTAMP });
			schema.AddField(new SimpleField() { FieldType = "double", Name = GEOALT });
			schema.AddField(new SimpleField() { FieldType = "double", Name = HORIZONTAL_ACCURACY });
			schema.AddField(new SimpleField() { FieldType = "double", Name = VERTICAL_ACCURACY });
			schema.AddField(new SimpleField() { FieldType = "double", Name = PDOP_VALUE });
			schema.AddField(new SimpleField() { FieldType = "double", Name = SPEED });
			schema.AddField(new SimpleField() { FieldType = "string", Name = FIX_QUALITY });
			schema.AddField(new SimpleField() { FieldType = "string", Name = FIX_TYPE });

			schema.AddField(new SimpleField() { FieldType = "double", Name = TRUE_HEADING });
			schema.AddField(new SimpleField() { FieldType = "int", Name = SAT_IN_FIX });

			return schema;
		}

		internal static SchemaData CreateCoordinateSchemaData(this GnssPosition position)
		{
			SchemaData schemaData = new SharpKml.Dom.SchemaData();
			// The fragment must equal "#" followed by COORDINATE_SCHEMA_ID to refer to the schema
			// built above. It is written as a literal, so it must be changed along with that
			// constant.
			schemaData.SchemaUrl = new Uri("#coordinateSchemaId", UriKind.Relative);

			// Set only when Accuracy is non-null or Speed has a value. A timestamp or heading
			// alone does not set it.
			bool hasData = false;

			// The timestamp uses the "o" round-trip format. The number fields below use the
			// invariant culture, matching how PopulateCoordinateFromSchemaData parses them.
			if(position.TimeStamp.HasValue) schemaData.AddData(new SimpleData() { Name = TIMESTAMP, Text = position.TimeStamp.Value.ToString("o") });

			if(position.Accuracy != null)
			{
				hasData = true;
				if(position.Accuracy.HorizontalDilution.HasValue)
					schemaData.AddData(new SimpleData()
					                   	{
					                   		Name = HORIZONTAL_ACCURACY,
					                   		Text = position.Accuracy.HorizontalDilution.Value.ToString(CultureInfo.InvariantCulture)
					                   	});
				if (position.Accuracy.VerticalDilution.HasValue)
					schemaData.AddData(new SimpleData()
					{
						Name = VERTICAL_ACCURACY,
						Text = position.Accuracy.VerticalDilution.Value.ToString(CultureInfo.InvariantCulture)
					});
				if (position.Accuracy.PositionalDilution.HasValue)
					schemaData.AddData(new SimpleData()
					{
						Name = PDOP_VALUE,
						Text = position.Accuracy.PositionalDilution.Value.ToString(CultureInfo.InvariantCulture)
					});
			}
			if (position.Speed.HasValue)
			{
				hasData = true;
				schemaData.AddData(new SimpleData() { Name = SPEED, Text = position.Speed.Value.MetersPerSecond.ToString(CultureInfo.InvariantCulture) });
			}

			if (position.TrueHeading.HasValue) 
				schemaData.AddData(new SimpleData() { Name = TRUE_HEADING, Text = position.TrueHeading.Value.ToString(CultureInfo.InvariantCulture) });
			// Satellites, geoidal altitude, fix quality and fix type are written only when hasData
			// is set. Example: with Speed at 3 m/s, Accuracy null, TrueHeading 90 and
			// SatellitesInFix 0, the entries are speed "3", heading "90", fixQuality and fixType.
			// No visSat entry is written, and a geoidal altitude would also be written if it had a
			// value.
			if (hasData)
			{
				// A satellite count of zero is left out, so on reading the property keeps whatever
				// value it had.
				if(position.SatellitesInFix!=0) schemaData.AddData(new SimpleData() { Name = SAT_IN_FIX, Text = position.SatellitesInFix.ToString(CultureInfo.InvariantCulture) });
				if(position.GeoidalAltitude.HasValue)
					schemaData.AddData(new SimpleData()
					                   	{
					                   		Name = GEOALT,
					                   		Text = position.GeoidalAltitude.Value.ToString(CultureInfo.InvariantCulture)
					                   	});
				schemaData.AddData(new SimpleData()
				                   	{
				                   		Name = FIX_QUALITY,
				                   		Text = position.FixQuality.ToString()
				                   	});
				schemaData.AddData(new SimpleData()
				                   	{
				                   		Name = FIX_TYPE,
				                   		Text = position.FixType.ToString()
				                   	});
			}


			return schemaData;
		}

		/// <summary>
		/// Initialize an object using data with the coordinate Kml schema.
		/// </summary>
		/// <param name="data">The schema data.</param>
		public static void PopulateCoordinateFromSchemaData(this GnssPosition coordinate, SchemaData data)
		{
			double? hdop = null;
			double? vdop = null;
			double? pdop = null;

			var coordinateSchema = CreateCoordinateSchema();
			foreach (var simpleData in data.SimpleData)
			{
				try
				{
					if (!string.IsNullOrEmpty(simpleData.Text))
					{
						switch (simpleData.Name)
						{

							case GEOALT:
								double geoAltValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out geoAltValue))
									coordinate.GeoidalAltitude = geoAltValue;
								break;
							case TIMESTAMP:
								DateTime ts;
								// The timestamp is parsed with the current culture, while every
								// numeric field uses the invariant culture.
								if (System.SafeParse.TryParseDateTime(simpleData.Text, CultureInfo.CurrentCulture, DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces, out ts))
									coordinate.TimeStamp = ts;
								break;
							case HORIZONTAL_ACCURACY:
								double hdopValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out hdopValue))
									hdop = hdopValue;
								break;
							case VERTICAL_ACCURACY:
								double vdopValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out vdopValue))
									vdop = vdopValue;
								break;
							case PDOP_VALUE:
								double pdopValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out pdopValue))
									pdop = pdopValue;
								break;
							case SPEED:
								double speedValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out speedValue))
									coordinate.Speed = new Speed(speedValue);
								break;
							case TRUE_HEADING:
								double headingValue;
								if (System.SafeParse.TryParseDouble(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out headingValue))
									coordinate.TrueHeading = headingValue;
								break;
							case SAT_IN_FIX:
								int satInFix;
								if (System.SafeParse.TryParseInt32(simpleData.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out satInFix))
									coordinate.SatellitesInFix =satInFix;
								break;
							case FIX_QUALITY:
								try
								{
									// Parses case-insensitively. Enum.Parse also accepts numeric
									// strings, and a name it cannot match throws an
									// ArgumentException, which is logged here while FixQuality
									// keeps its previous value.
									coordinate.FixQuality = (GIS.Positioning.FixQuality) Enum.Parse(typeof(GIS.Positioning.FixQuality), simpleData.Text, true);
								}
								catch(ArgumentException aex)
								{
									App.Logger.Warn(aex.Message, aex);
								}
								break;
							case FIX_TYPE:
								try
								{
									coordinate.FixType = (GIS.Positioning.FixType) Enum.Parse(typeof (GIS.Positioning.FixType), simpleData.Text, true);
								}
								catch (ArgumentException aex)
								{
									App.Logger.Warn(aex.Message, aex);
								}
								break;
							default:
								App.Logger.Info(String.Format("Unknown coordinate schema data {0}:{1}", simpleData.Name, simpleData.Text));
								break;
						}
					}
				}
				catch (Exception ex)
				{
					App.Logger.Warn(ex.Message);
				}
			}

			// Accuracy is always replaced. Any dilution value absent from this data becomes null,
			// even if the position had one before the call.
			coordinate.Accuracy = new GnssPositionAccuracy(hdop, vdop, pdop);
		}

		#endregion
	}
}
