/*
 * Models one navigation fix that adds a name, description, note and a dictionary of free-form
 * custom fields to an inherited GNSS position, and converts it to and from KML and CSV. Export
 * builds one placemark per waypoint. Each placemark's extended data holds coordinate schema data,
 * untyped custom entries and typed waypoint schema data, and every placemark points at one shared
 * balloon style. Import walks a parsed KML tree through documents, folders and placemarks and
 * reverses that mapping, while CSV export fills one row per waypoint against a shared header and
 * CSV import rebuilds waypoints row by row. Save, path creation and the Saved event go through a
 * per-instance feature helper, while Move, Delete and Open work directly on the stored file path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SharpKml;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GnssNav.Core.Csv;
using SELVEREN.GnssNav.Core.Properties;
using ColorStyle = SharpKml.Dom.ColorStyle;
using Document = SharpKml.Dom.Document;
using Point = SharpKml.Dom.Point;
using StyleState = SharpKml.Dom.StyleState;
using Task = System.Threading.Tasks.Task;

namespace SELVEREN.GnssNav.Core.Data
{

    /// <summary>
    /// Stores waypoints
    /// </summary>
    public class Waypoint : GnssPosition, IEquatable<Waypoint>, ICloneable, IGeoFeature
    {
        #region Variables
        /// <summary>
        /// Import checks the schema name and id together, so a document only counts as carrying
        /// waypoint schema data when both match what CreateWaypointSchema writes.
        /// </summary>
        private const string WAYPOINT_SCHEMA_NAME = "WaypointSchema";
        internal const string WAYPOINT_SCHEMA_ID = "WaypointSchemaId";
        /// <summary>
        /// Prefix for placemark ids; CreatePlacemark appends the current WaypointIndex value to it.
        /// </summary>
        public const string WAYPOINT_ID = "jsWaypoint";
        /// <summary>
        /// These keys serve three roles at once: schema field names, SimpleData names written per
        /// placemark, and placeholders in the balloon template, so renaming one changes all three
        /// and files written with the old key no longer match on import.
        /// </summary>
        private const string NAME = "name";
        private const string NOTES = "note";
        private const string LATITUDE = "lat";
        private const string LONGITUDE = "lng";

        /// <summary>
        /// Free-form fields keyed by name; keys are unique and the first value added for a key is
        /// kept, see AddCustomData.
        /// </summary>
        private readonly Dictionary<string, string> _customData = new Dictionary<string, string>();
        /// <summary>
        /// Built with this instance in every constructor and used for saving, path creation and the
        /// Saved event.
        /// </summary>
        private readonly GeoFeatureHelper<Waypoint> _featureHelper;
        #endregion

        #region Properites
        public string Note { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Waypoint index being created.
        /// This should ONLY be used internally when serializing Waypoints in Xml
        /// </summary>
        public static int WaypointIndex { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Export single waypoint
        /// </summary>
        /// <returns>KML string</returns>
        public string ToKml()
        {
            // Wraps this instance in a one-element array so single and batch export share one code
            // path and produce the same document layout.
            return ToKml(new[] {this});
        }

        /// <summary>
        /// Export Waypoint object to a KML string
        /// </summary>
        /// <returns></returns>
        public static string ToKml(IEnumerable<Waypoint> waypoints)
        {
            // Built before the placemarks; every placemark's waypoint schema data refers back to
            // this schema through its id fragment.
            Schema waypointSchema = CreateWaypointSchema();

            List<Placemark> placeMarks = new List<Placemark>();
            foreach (Waypoint waypoint in waypoints)
            {
                // Placemarks are collected first so that a failure for one waypoint is logged by
                // name and skipped without stopping the export of the rest.
                var placeMark = waypoint.CreatePlacemark();
                if (placeMark != null)
                {
                    placeMarks.Add(placeMark);
                }
                else
                {
                    App.Logger.Warn(string.Format("Failed to add {0} to waypoint file", waypoint.Name));
                }
            }

            // The document is assembled in order: waypoint schema, coordinate schema, all
            // placemarks, then the shared style that their StyleUrl points to.
            var document = new Document();
            document.AddSchema(waypointSchema);
            //Also add support for coordinate schema so that we can apply that schema and its data to placemarks
            document.AddSchema(Coordinate.CreateCoordinateSchema());

            foreach (var placeMark in placeMarks)
            {
                document.AddFeature(placeMark);
            }

            var waypointStyle = CreateWaypointStyle();
            document.AddStyle(waypointStyle);

            // The document becomes the root feature of the kml element, which is the first shape
            // FromKml(Element) looks for on import.
            var kml = new Kml();
            kml.Feature = document;

            var serializer = new Serializer();
            serializer.Serialize(kml);

            // Only the serialized XML text is returned; nothing is written to disk here.
            return serializer.Xml;
        }

        /// <summary>
        /// Creates the waypoint placemarks
        /// </summary>
        /// <returns>The waypoint as a placemark.</returns>
        private Placemark CreatePlacemark()
        {
            // Building the extended data also replaces a null or empty Note on this instance with
            // an empty string, as a side effect.
            ExtendedData extendedData = CreateWaypointExtendedData();
            Point point = new Point();

            // When either coordinate is null the point gets no coordinate, and the reader rejects
            // such a placemark, so a waypoint without a full position does not survive a round
            // trip.
            if (Latitude != null && Longitude != null)
            {
                // SharpKml's Vector takes latitude, then longitude, then altitude, which is the
                // order the reader takes them back out of Point.Coordinate.
                point.Coordinate = new Vector(Latitude.Value, Longitude.Value, SeaLevelAltitude);
            }

            Placemark placemark;
            // The id is the fixed prefix plus the static WaypointIndex, which then advances, so
            // placemarks written one after another get distinct ids.
            placemark = new Placemark { Name = Name, Id = WAYPOINT_ID + WaypointIndex++ };

            // A description element is written only when one exists, and the reader reads it back
            // only when present, so a null description stays null across a round trip.
            if (Description != null)
            {
                placemark.Description = new Description { Text = Description };
            }

            placemark.Geometry = point;
            placemark.ExtendedData = extendedData;
            // The leading hash makes this a reference to a style inside the same document, namely
            // the one CreateWaypointStyle adds under the same id.
            placemark.StyleUrl = new Uri("#" + GetBalloonStyleId(), UriKind.Relative);

            return placemark;
        }

        /// <summary>
        /// Creates a style for waypoint
        /// </summary>
        /// <returns></returns>
        internal static StyleSelector CreateWaypointStyle()
        {
            // Label texts come from the localized resources, so the balloon shows them in the
            // current UI language while the field placeholders stay fixed.
            string timestampColon = Resources.TimeColon;
            string latColon = Resources.LatColon;
            string longColon = Resources.LongColon;

            // The balloon text uses KML entity replacement, where the viewer swaps a
            // $[schema/field] placeholder for that placemark's schema data value. With these
            // format arguments {0}/{3} becomes WaypointSchema/name for the heading, {6}/{4}
            // becomes coordinateSchema/timestamp, {0}/{1} and {0}/{2} become lat and lng, and
            // {0}/{5} becomes the note.
            Style style = new Style
                          {
                              Id = GetBalloonStyleId(),
                              Balloon =
                                  new BalloonStyle
                                  {
                                      Text = string.Format(@"<![CDATA[         
          <h2>$[{0}/{3}]</h2>         
          <b>{7}</b> $[{6}/{4}].<br><br>
          <b>{8} </b>$[{0}/{1}], <b>{9} </b>$[{0}/{2}]<br><br>
          <b>Notes</b><br>$[{0}/{5}]
           <img src='http://www.vendor.example/images/logo.jpg' />
        ]]>", WAYPOINT_SCHEMA_NAME, LATITUDE, LONGITUDE, NAME, "timestamp", NOTES, "coordinateSchema", timestampColon, latColon, longColon),
                                      TextColor = new Color32(255, 86, 52, 18)
                                  }
                          };
            // All waypoints share this one icon style, drawn at 1.1 times its normal size.
            style.Icon = new IconStyle
                         {
                             Icon = new IconStyle.IconLink(new Uri(@"http://maps.google.com/mapfiles/kml/paddle/grn-blank.png")),
                             Hotspot = new Hotspot { X = 32, Y = 1},
                             Scale = 1.1
                         };
            return style;
        }

        /// <summary>
        /// Gets the style id for all waypoints
        /// </summary>
        /// <returns>Style id</returns>
        static string GetBalloonStyleId()
        {
            // CreatePlacemark and CreateWaypointStyle both use this id, so a placemark's style
            // reference and the style's id always agree.
            return "waypoint-balloon-template";
        }

        /// <summary>
        /// Creates the extended data with the waypoint attributes.
        /// </summary>
        /// <returns></returns>
        private ExtendedData CreateWaypointExtendedData()
        {
            var extendedData = new ExtendedData();

            // Coordinate schema data is added first and kept separate from the waypoint schema
            // data, which is attached at the end.
            extendedData.AddSchemaData(Coordinate.CreateCoordinateSchemaData(this));

            // The relative URL points at the waypoint schema by id; on import the fragment of this
            // URL is compared with WAYPOINT_SCHEMA_ID to decide how the entries are read.
            var serializeData = new SchemaData { SchemaUrl = new Uri("#" + WAYPOINT_SCHEMA_ID, UriKind.Relative) };
            {

                if (Latitude != null) {
                    // Invariant culture keeps a period as the decimal separator whatever the
                    // device locale, so 47.25 is written as "47.25" rather than "47,25".
                    serializeData.AddData(new SimpleData { Name = LATITUDE, Text = Latitude.Value.ToString(CultureInfo.InvariantCulture) });
                }

                if (Longitude != null) {
                    serializeData.AddData(new SimpleData { Name = LONGITUDE, Text = Longitude.Value.ToString(CultureInfo.InvariantCulture) });
                }

                // Normalizing null to an empty string writes an empty note instead of a missing
                // one, and it changes this waypoint's Note for good, which also affects Equals and
                // GetHashCode afterwards.
                if (string.IsNullOrEmpty(Note))
                {
                    Note = string.Empty;
                }

                serializeData.AddData(new SimpleData { Name = NOTES, Text = Note });
                serializeData.AddData(new SimpleData { Name = NAME, Text = Name });

                // Custom fields are written as untyped Data elements directly on the extended
                // data, not inside the schema data, and that is where CreateWaypointFromPlaceMark
                // reads them back into custom data.
                foreach (var customData in _customData)
                {
                    extendedData.AddData(new SharpKml.Dom.Data { Name = customData.Key, Value = customData.Value });
                }

                // The waypoint schema data is attached last, after the coordinate schema data and
                // the custom entries.
                extendedData.AddSchemaData(serializeData);
                return extendedData;
            }
        }

        /// <summary>
        /// Creates the waypoint schema.
        /// </summary>
        /// <returns></returns>
        internal static Schema CreateWaypointSchema()
        {

            // On import these field types drive conversion: TryGetValue maps each FieldType
            // through GetTypeFromSimpleName before converting the SimpleData text.
            Schema waypointSchema = new Schema { Name = WAYPOINT_SCHEMA_NAME, Id = WAYPOINT_SCHEMA_ID };
            {
                waypointSchema.AddField(new SimpleField { FieldType = "string", Name = NAME });
                waypointSchema.AddField(new SimpleField { FieldType = "double", Name = LATITUDE });
                waypointSchema.AddField(new SimpleField { FieldType = "double", Name = LONGITUDE });
                waypointSchema.AddField(new SimpleField { FieldType = "string", Name = NOTES });
  
                return waypointSchema;
            }
        }

        /// <summary>
        /// Loads the waypoints from a file.
        /// </summary>
        /// <param name="filepath">The path to the file.</param>
        /// <returns>The waypoints loaded.</returns>
        /// <exception cref="IOException">File does not appear to be a .kml, .kmz or .csv file</exception>
        public static Waypoint[] FromFile(string filepath)
        {
            // Checked up front so a missing path gives a clear IOException instead of failing
            // inside the KML or CSV readers.
            if (!File.Exists(filepath))
                throw new IOException("File does not exist");

            // The extension is lowercased, so "Points.KMZ" and "points.kmz" take the same branch;
            // any extension other than kml, kmz or csv is rejected with IOException.
            var ext = Path.GetExtension(filepath).ToLower();
            if (!ext.Equals(".kml") && !ext.Equals(".kmz")) {
                if (ext.Equals(".csv")) {
                    // CSV files use a separate reader and return directly, so the file path
                    // stamping below only runs in the KML and KMZ case.
                    return FromCsvFile(filepath);
                }

                throw new IOException("File does not appear to be a .kml or .kmz or .csv file");
            }

            // The parsed root element goes to the element-based overload, which decides from the
            // root's shape how to collect waypoints.
            KmlFile kmlFile = FileHandler.ReadFile(filepath);
            IList<Waypoint> waypointList = Waypoint.FromKml(kmlFile.Root);

            // A null result means the root had none of the shapes FromKml recognizes; it reaches
            // the caller as null, not as an empty array.
            if (waypointList == null)
                return null;

            foreach (var waypoint in waypointList)
            {
                // Each waypoint remembers its source file, which Delete, Move and Open() read
                // later.
                waypoint.Filepath = filepath;
            }

            return waypointList.ToArray();
        }

        /// <summary>
        /// Imports waypoints from KML stream
        /// </summary>
        /// <param name="input"></param>
        /// <returns>List of Waypoints</returns>
        public static IList<Waypoint> FromKml(Stream input)
        {
            // The stream is parsed in full before the root is checked. With no root the result is
            // NotSupportedException; a root without any recognized waypoint shape gives null from
            // the element overload.
            Parser parser = new Parser();
            parser.Parse(input);

            if (parser.Root != null)
            {
                return FromKml(parser.Root);
            }

            throw new NotSupportedException("KML format not supported or does not contain placemarks.");
        }

        /// <summary>
        /// Imports waypoints from KML string
        /// </summary>
        /// <param name="kml"></param>
        public static IList<Waypoint> FromKml(string kml)
        {
            Parser parser = new Parser();
            // Handled like the stream overload: a parsed root goes to the element overload,
            // otherwise NotSupportedException is thrown.
            parser.ParseString(kml, false);

            if (parser.Root != null)
            {
                return FromKml(parser.Root);
            }

            throw new NotSupportedException("KML format not supported or does not contain placemarks.");
        }


        /// <summary>
        /// Parses the KML objects to import the waypoints
        /// </summary>
        /// <param name="element">The root element of the kml file</param>
        /// <returns>List of waypoints imported</returns>
        internal static IList<Waypoint> FromKml(Element element)
        {
            Kml kml;
            Document document;

            // A kml root is unwrapped to its top-level feature, which is tried as a document
            // first, then as a lone placemark, then as a folder; ToKml always produces the
            // document shape.
            if ((kml = (element as Kml)) != null)
            {
                if ((document = (kml.Feature as Document)) != null)
                {
                    return GetWaypointsFromDocument(document);
                }

                //Try to get it from an .kml placemark
                App.Logger.Debug("KML does not appear to be a waypoint document");
                var placeMark = kml.Feature as Placemark;
                if (placeMark != null)
                {
                    // A lone placemark has no surrounding document to hold a schema, so null is
                    // passed and any schema data on it is turned into custom data.
                    Waypoint waypoint = CreateWaypointFromPlaceMark(placeMark, null);

                    // When the single placemark is rejected, for missing Point geometry or a
                    // missing coordinate, the whole import returns null rather than an empty list.
                    if (waypoint == null)
                        return null;

                    return new List<Waypoint>() { waypoint };
                }
                
                //Or just get it from the folder as a last resort
                var folder = kml.Feature as Folder;
                if (folder != null)
                {
                    // A top-level folder has no schema either, so schema data inside it becomes
                    // custom data unless a nested document supplies its own schema.
                    return GetWaypointsFromFolder(folder, null);
                }
            }
            else
            {
                //Try to get waypoints from KMZ document
                if ((document = (element as Document)) != null)
                {
                    // Without a kml wrapper the element itself is tried in the same order:
                    // document, placemark, folder.
                    return GetWaypointsFromDocument(document);
                }

                //Try to get it from an .kml placemark
                var placeMark = element as Placemark;
                if (placeMark != null)
                {
                    Waypoint waypoint = CreateWaypointFromPlaceMark(placeMark, null);

                    if (waypoint == null)
                        return null;

                    return new List<Waypoint>() { waypoint };
                }

                //Try to get waypoints from folder in KMZ file
                var folder = element as Folder;
                if (folder != null)
                {
                    return GetWaypointsFromFolder(folder, null);
                }
            }     

            // Reached for any other element type, or for a kml wrapper whose feature is none of
            // the three shapes; null means nothing could be imported, and FromFile passes that on.
            App.Logger.Info(string.Format("Failed to import waypoints from KML element {0}", element));
            return null;
        }

        /// <summary>
        /// Extracts all the waypoints the specified waypoint document.
        /// </summary>
        /// <param name="waypointDocument">The waypoint document.</param>
        /// <returns></returns>
        private static IList<Waypoint> GetWaypointsFromDocument(Document waypointDocument)
        {
            // The schema counts only when both name and id match. If it is absent, null flows to
            // every placemark and folder at this level, and their schema data is turned into
            // custom data.
            var waypointSchema = waypointDocument.Schemas.FirstOrDefault(schema => schema.Name == WAYPOINT_SCHEMA_NAME && schema.Id == WAYPOINT_SCHEMA_ID);
            if (waypointSchema == null)
            {
                App.Logger.Debug("KML file does not have a waypoint schema.");
            }

            List<Waypoint> waypoints = new List<Waypoint>();

            //Recursion for folders and any subdocuments
            foreach (Feature child in waypointDocument.Features)
            {
                Folder folder;
                Document document;
                // Child folders inherit this document's schema, while child documents look up
                // their own, so a nested document without the schema does not reuse the parent's.
                if ((folder = (child as Folder)) != null)
                {
                    waypoints.AddRange(GetWaypointsFromFolder(folder, waypointSchema));
                }

                if ((document = (child as Document)) != null)
                {
                    waypoints.AddRange(GetWaypointsFromDocument(document));
                }
            }

            //Get all the placemarks at this level and attempt to parse out waypoint data
            var currentLevelWaypoints =
                waypointDocument.Features.OfType<Placemark>()
                                         .Select(placemark => CreateWaypointFromPlaceMark(placemark, waypointSchema))
                                         .Where(waypoint => waypoint != null)
                                         .ToList();
            // Waypoints from nested folders and documents come first in the result, followed by
            // the placemarks directly under this document, whatever their order in the file;
            // placemarks that fail validation were dropped by the null filter.
            waypoints.AddRange(currentLevelWaypoints);

            return waypoints;
        }

        /// <summary>
        /// Extracts all the waypoints from the specified folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns></returns>
        private static IList<Waypoint> GetWaypointsFromFolder(Folder folder, Schema waypointSchema)
        {
            // Walks the folder's direct children; features that are neither documents, folders nor
            // placemarks are ignored.
            var waypoints = new List<Waypoint>();

            //Recursion for folders and any subdocuments
            foreach (Feature child in folder.Features)
            {
                Document document;
                if ((document = (child as Document)) != null)
                {
                    waypoints.AddRange(GetWaypointsFromDocument(document));
                }
                //N.B. two folders named same thing with the same parent need to be appended.
                else if (child is Folder)
                {
                    // Subfolders recurse with the same schema, so schema lookups happen only at
                    // document level.
                    waypoints.AddRange(GetWaypointsFromFolder((Folder)child, waypointSchema));
                }
                else
                {
                    Placemark placemark;
                    if ((placemark = (child as Placemark)) != null)
                    {
                        var waypoint = CreateWaypointFromPlaceMark(placemark, waypointSchema);

                        // Placemarks that CreateWaypointFromPlaceMark rejects are skipped here;
                        // the reason was already logged there.
                        if (waypoint != null)
                        {
                            waypoints.Add(waypoint);
                        }
                    }
                }
            }

            return waypoints;
        }

        /// <summary>
        /// Creates the waypoint from place mark.
        /// </summary>
        /// <param name="placemark">The placemark.</param>
        /// <returns></returns>
        private static Waypoint CreateWaypointFromPlaceMark(Placemark placemark, Schema waypointSchema)
        {
            // Only point placemarks become waypoints. Lines, polygons and placemarks with no
            // geometry are logged and give null; a null geometry also ends here, because the is
            // test is false for null.
            if (!(placemark.Geometry is Point))
            {
                App.Logger.Warn(string.Format("Invalid waypoint geometry. Placemark {0} does not have Point geometry but is of type {1}", placemark.Name, placemark.Geometry));

                return null;
            }

            //Create the waypoint by first getting a coordinate
            Waypoint waypoint = new Waypoint {Name = placemark.Name};

            if (placemark.Description != null)
            {
                waypoint.Description = placemark.Description.Text;
            }

            // This cast cannot give null here, because the geometry was just checked to be a
            // Point.
            var point = placemark.Geometry as Point;

            //Set the waypoint location or throw away the placemark if it doesn't have one.
            if (point.Coordinate == null)
            {
                App.Logger.Warn(string.Format("Invalid waypoint geometry. Placemark {0} does not have a vaild coordinate {1}", placemark.Name, placemark.Geometry));
                return null;
            }
            // Latitude, longitude and altitude come from the point geometry, not from the lat and
            // lng schema fields, so the geometry decides the position on import.
            waypoint.Latitude = point.Coordinate.Latitude;
            waypoint.Longitude = point.Coordinate.Longitude;
            waypoint.SeaLevelAltitude = point.Coordinate.Altitude;

            if (placemark.ExtendedData != null)
            {
                // Data entries are read first. AddCustomData refuses an empty name or a name
                // already in the dictionary, and that case is only logged, so for duplicates the
                // first value wins.
                if (placemark.ExtendedData.Data != null)
                {
                    //Now get any custom data.
                    foreach (SharpKml.Dom.Data data in placemark.ExtendedData.Data)
                    {
                        if (!waypoint.AddCustomData(data.Name, data.Value))
                        {
                            App.Logger.Warn(string.Format("Failed to add custom data {0}:{1}", data.Name, data.Value));
                        }
                    }
                }

                //Get extended data that utilizes the waypoint schema in the doc
                if (waypointSchema != null && placemark.ExtendedData.SchemaData != null)
                {
                    // Each schema data block is routed by its schema URL: waypoint schema blocks
                    // supply the note, coordinate schema blocks go to the coordinate reader, and
                    // anything else is logged and skipped.
                    foreach (SchemaData schemaExtendedData in placemark.ExtendedData.SchemaData)
                    {
                        // An absolute URL whose local path differs from the waypoint schema id
                        // refers to an outside schema and is skipped. Relative URLs, such as the
                        // one CreateWaypointExtendedData writes, go on to the fragment check.
                        if (schemaExtendedData.SchemaUrl.IsAbsoluteUri && schemaExtendedData.SchemaUrl.LocalPath != WAYPOINT_SCHEMA_ID)
                        {
                            App.Logger.Debug(string.Format("Skipping schema data {0} because it is not using the waypoint schema (it's an absolute URI)", schemaExtendedData.SchemaUrl));
                            continue;
                        }

                        string fragment = schemaExtendedData.SchemaUrl.GetFragment();
                        if (WAYPOINT_SCHEMA_ID.Equals(fragment))
                        {
                            // Every SimpleData entry is matched against every field of the
                            // document's waypoint schema by name, and only fields with a declared
                            // type are converted.
                            foreach (SimpleData data in schemaExtendedData.SimpleData)
                            {
                                foreach (SimpleField simpleField in waypointSchema.Fields)
                                {
                                    try
                                    {
                                        if (simpleField.Name.Equals(data.Name) && simpleField.FieldType != null)
                                        {
                                            object value;
                                            // Conversion uses the type declared in the document's
                                            // schema, so a "double" field whose text is "abc"
                                            // fails here, is logged and is skipped without
                                            // stopping the other entries.
                                            if (!TryGetValue(simpleField.FieldType, data.Text, out value))
                                            {
                                                App.Logger.Warn(string.Format("Failed to get value {0} of type {1} from {2}", data.Text, simpleField.FieldType, data.Name));
                                                continue;
                                            }

                                            // A conversion that succeeds with a null value leaves
                                            // the waypoint unchanged.
                                            if (value == null)
                                            {
                                                continue;
                                            }

                                            // Only the note is taken from schema data. The name
                                            // comes from the placemark name and the position from
                                            // its geometry, so the name, lat and lng entries are
                                            // converted here but never assigned.
                                            switch (data.Name)
                                            {
                                                case NOTES:
                                                    waypoint.Note = (string)value;
                                                    break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one field is logged by its message only,
                                        // and the loop moves on to the next field.
                                        App.Logger.Warn(ex.Message);
                                        continue;
                                    }
                                }
                            }
                            // Once a waypoint schema block is handled, the coordinate and
                            // unsupported-schema checks below are skipped for it.
                            continue;
                        }

                        //Add coordinate data if it's there
                        if (fragment.Equals("coordinateSchemaId"))
                        {
                            // Coordinate details from this block are applied on top of the
                            // position already taken from the geometry.
                            Coordinate.PopulateCoordinateFromSchemaData(waypoint, schemaExtendedData);
                            continue;
                        }
                        App.Logger.Info(string.Format("Unsupported schema: {0}", fragment));
                        continue;
                    }
                }
                else if (placemark.ExtendedData != null && placemark.ExtendedData.SchemaData != null && placemark.ExtendedData.SchemaData.Any())
                {                    
                    // With no waypoint schema in scope, every SimpleData in every schema block is
                    // kept as custom data under its own name, and AddCustomData drops repeated
                    // names after the first without a log entry.
                    App.Logger.Info(String.Format("Currently only waypoint schema data is supported.  Existing schema data will be converted to custom data (with no schema) on placemark [{0}].", placemark.Name));

                    foreach (var schemaExtendedData in placemark.ExtendedData.SchemaData)
                    {
                        foreach (SimpleData data in schemaExtendedData.SimpleData)
                        {
                            waypoint.AddCustomData(data.Name, data.Text);
                        }
                    }
                }
            }
            return waypoint;
        }

        /// <summary>
        /// Tries to parse an object from a field type, text, and its value.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <param name="text">The text to convert to an object.</param>
        /// <param name="value">The converted object</param>
        /// <returns>bool true:if conversion successfull, false: otherwise</returns>
        internal static bool TryGetValue(string fieldType, string text, out object value)
        {
            // The KML field type name is mapped to a .NET type and the text converted to it; a
            // true result still allows value to be null.
            Type type = fieldType.GetTypeFromSimpleName();

            return ValueConverter.TryGetValue(type, text, out value);
        }

        /// <summary>
        /// Adds the custom data to a waypoint
        /// </summary>
        /// <param name="name">The name of the data field</param>
        /// <param name="value">The value</param>
        /// <returns>bool true:if the data was added, false: otherwise</returns>
        public bool AddCustomData(string name, string value)
        {
            // Null or empty names are refused; a null value is accepted and stored as given.
            if (string.IsNullOrEmpty(name))
                return false;
            // A key already present is never overwritten: the call returns false and keeps the
            // first value, and the importers use that result to log the rejected entry.
            if (!_customData.ContainsKey(name))
            {
                _customData.Add(name, value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the custom data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GetCustomData(string name)
        {
            // Gives null for an unknown name, which looks the same as a stored null value; a null
            // name makes the dictionary lookup throw ArgumentNullException.
            if (!_customData.ContainsKey(name)) return null;
            return _customData[name];
        }
        #endregion
        #region Factory Methods

        /// <summary>
        /// Creates the kml schema for the waypoints that will be writen out.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="waypoints">The waypoints.</param>
        /// <returns></returns>
        public static Feature ToKmlFeature(string filename, Waypoint[] waypoints)
        {
            // The folder takes the filename argument as its name and holds the placemarks when
            // there is more than one waypoint.
            Folder folderNode = new Folder { Name = filename };

            CreateWaypointSchema();

            foreach (var waypoint in waypoints)
            {
                // Null entries are skipped without a log entry.
                if (waypoint == null)
                    continue;
                Placemark waypointNode = waypoint.CreatePlacemark();

                if (waypointNode == null)
                    continue;
                // A one-element array gives the bare placemark instead of a folder. The check uses
                // the array length, so an array holding a single null entry falls through and
                // gives an empty folder.
                if (waypoints.Length == 1)
                    return waypointNode;
                folderNode.AddFeature(waypointNode);
            }
            return folderNode;
        }
        #endregion
        #region GeoFeature Implementations

        /// <summary>
        /// Initializes a new instance of the <see cref="Waypoint"/> class.
        /// </summary>
        public Waypoint() 
        {
            // Both coordinates start as null, which the setters store as NaN in the base position
            // so the getters report them as missing.
            Latitude = null;
            Longitude = null;

            // The helper is given this instance, so every constructed waypoint gets its own helper
            // bound to itself.
            _featureHelper = new GeoFeatureHelper<Waypoint>(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Waypoint" /> class.
        /// </summary>
        /// <param name="position">The position.</param>
        public Waypoint(GnssPosition position) : this(null, position)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Waypoint"/> class.
        /// </summary>
        public Waypoint(string waypointName, GnssPosition position)
        {
            // Coordinates are not reset to null here; the position values come from
            // InitializeFromGeoPosition.
            _featureHelper = new GeoFeatureHelper<Waypoint>(this);
            Name = waypointName;
            InitializeFromGeoPosition(position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Waypoint"/> class.
        /// </summary>
        /// <param name="toCopy">The waypoint to copy.</param>
        public Waypoint(Waypoint toCopy)
        {
            // Takes position, name, note, description, file path and custom data from the source,
            // see InitializeFromWaypoint.
            _featureHelper = new GeoFeatureHelper<Waypoint>(this);
            InitializeFromWaypoint(toCopy);
        }

        /// <summary>
        /// Gets or sets the waypoint of this feature.
        /// </summary>
        public double? Latitude
        {
            get
            {
                // Double.Equals treats NaN as equal to NaN, unlike the == operator, so this check
                // finds the NaN the setter stores for a missing latitude and turns it back into
                // null.
                if (base.Latitude.Equals(Double.NaN))
                    return null;
                else
                    return base.Latitude;
            }
            set 
            { 
                // The nullable value is kept in _latitude and mirrored into the base position,
                // with null stored there as NaN: setting null gives NaN in the base and null from
                // the getter, while setting 12.5 gives 12.5 both ways.
                _latitude = value;

                base.Latitude = _latitude != null ? _latitude.Value : Double.NaN;
            }
        }
        
        /// <summary>
        /// Gets or sets the waypoint of this feature.
        /// </summary>
        public double? Longitude
        {
            get 
            {
                // Same NaN-to-null mapping as Latitude, relying on Double.Equals matching NaN.
                if (base.Longitude.Equals(Double.NaN))
                    return null;
                else
                    return base.Longitude;
            }
            set 
            { 
                // Mirrors the value into the base position, with null stored as NaN.
                _longitude = value;

                base.Longitude = _longitude != null ? _longitude.Value : Double.NaN; 
            }
        }

        /// <summary>
        /// Gets the PDOP of this waypoint
        /// </summary>
        public double? PDOP
        {
            get
            {
                // Null when no accuracy data is attached; otherwise the positional dilution as
                // stored.
                if (Accuracy == null)
                    return null;


                return Accuracy.PositionalDilution;
            }
        }

        /// <summary>
        /// Gets the horizontal error;
        /// </summary>
        public double? HorizontalError
        {
            get 
            {
                if (Accuracy == null)
                    return null;

                // A stored estimate is returned as is. Otherwise TryCalculateEstimatedErrors is
                // tried, and the estimate it fills in is returned when it reports success; a
                // failed calculation gives null.
                var horzError = Accuracy.EstimatedHorizontalError;
                if (horzError != null)
                    return Accuracy.EstimatedHorizontalError;

                if (this.TryCalculateEstimatedErrors())
                    return Accuracy.EstimatedHorizontalError;

                return null;
            }
        }  
        
        /// <summary>
        /// These hold the last nullable values given to the setters; the getters read the base
        /// position instead.
        /// </summary>
        private double? _latitude;
        private double? _longitude;

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Determines whether the specified Waypoint is equal to the current Waypoint.
        /// </summary>
        /// <param name="other">The Waypoint to compare with the current Waypoint.</param>
        /// <returns>
        ///   <c>true</c> if the current Waypoint is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Waypoint other)
        {
            // Null is never equal, and the same instance always is.
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality compares the base position plus name, satellites in fix, note and
            // description; custom data and file path are not compared.
            bool equals = base.Equals(other)
                   && string.Equals(Name, other.Name)
                   && SatellitesInFix == other.SatellitesInFix
                   && string.Equals(Note, other.Note)
                   && string.Equals(Description, other.Description);
            return equals;
        }

        /// <summary>
        /// Saves the feature.
        /// </summary>
        /// <returns></returns>
        public string Save()
        {
            // Every Save and CreateFilepath overload passes straight to the feature helper built
            // in the constructor; this class adds no logic of its own to them.
            return _featureHelper.Save();
        }

        /// <summary>
        /// Saves the feature.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public string Save(GeoFeatureFormat format)
        {
            return _featureHelper.Save(format);
        }

        /// <summary>
        /// Saves the feature.
        /// </summary>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="format">The format.</param>
        public string Save(bool overwrite, GeoFeatureFormat format)
        {
            return _featureHelper.Save(overwrite, format);
        }

        /// <summary>
        /// Saves the feature.
        /// </summary>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public string Save(bool overwrite)
        {
            return _featureHelper.Save(overwrite);
        }

        /// <summary>
        /// Creates the filepath.
        /// </summary>
        /// <returns></returns>
        public string CreateFilepath()
        {
            return _featureHelper.CreateFilepath();
        }

        /// <summary>
        /// Creates the filepath.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public string CreateFilepath(GeoFeatureFormat format)
        {
            return _featureHelper.CreateFilepath(format);
        }

        /// <summary>
        /// Creates the filepath.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="useExisting">if set to <c>true</c> [use existing].</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public string CreateFilepath(string directoryPath, bool useExisting, GeoFeatureFormat format)
        {
            return _featureHelper.CreateFilepath(directoryPath, useExisting, format);
        }

        /// <summary>
        /// Gets the custom data.
        /// </summary>
        /// <value>
        /// The custom data.
        /// </value>
        public IDictionary<string, string> CustomData { get { return _customData; } }

        /// <summary>
        /// Saves the feature In an asynchronous fashion.
        /// </summary>
        public Task SaveAsync()
        {
            // The task comes straight from the helper; this method adds no work of its own.
            return _featureHelper.SaveAsync();
        }

        /// <summary>
        /// Occurs after the feature is saved.
        /// </summary>
        public event EventHandler Saved
        {
            // Handlers are added to and removed from the helper's Saved event, so they run
            // whenever the helper raises it.
            add { _featureHelper.Saved += value; }
            remove { _featureHelper.Saved -= value; }
        }


        /// <summary>
        /// Moves the file.
        /// </summary>
        /// <param name="newFilepath">The new path.</param>
        public void Move(string newFilepath)
        {
            // A waypoint with no file yet is saved straight to the new path with overwrite on,
            // which replaces any file already there.
            if (string.IsNullOrEmpty(Filepath))
            {
                Save(newFilepath, true);
                return;
            }

            string oldpath = this.Filepath;
            // File.Move takes the file as it is on disk; changes held only in this instance are
            // not written in this branch.
            File.Move(oldpath, newFilepath);
            Filepath = newFilepath;
        }
        public string CreateFilepath(string directoryPath)
        {
            return _featureHelper.CreateFilepath(directoryPath);
        }
        public string CreateFilepath(string rootDir, bool useExisting)
        {
            return _featureHelper.CreateFilepath(rootDir, useExisting);
        }
        public void Save(string filepath, bool overwrite)
        {
            _featureHelper.Save(filepath, overwrite);
        }
        /// <summary>
        /// Waypoints always report point geometry.
        /// </summary>
        public GeometryType Type { get { return GeometryType.Point3D; }}

        /// <summary>
        /// FromFile sets this for KML imports and InitializeFromWaypoint copies it; Move, Delete
        /// and Open() read it.
        /// </summary>
        public string Filepath { get; set; }
        #endregion

        public bool HasGpsData
        {
            get { 
                // GPS data counts as present only when both speed and PDOP are known, and PDOP
                // needs accuracy data to be non-null.
                if (Speed == null)
                    return false;
                return PDOP != null;
            }
        }

        public bool CanBeSaved()
        {
            // Both coordinates are required, matching the placemark writer, which only writes a
            // coordinate when both exist.
            if (Latitude != null && Longitude != null)
                return true;
            return false;
        }

        public bool Delete()
        {
            // Gives false without touching the disk when there is no path and false when the file
            // is already gone; true only after File.Delete has run.
            if (string.IsNullOrEmpty(Filepath))
            {
                return false;
            }

            if (File.Exists(Filepath))
            {
                File.Delete(Filepath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null object or one of another type is not equal; the GetType check means a
            // subclass instance never equals a plain Waypoint, even with the same values.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Waypoint) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor chain wrap around on overflow instead of
            // throwing in a checked build.
            unchecked
            {
                int hashCode = base.GetHashCode();
                // Each field is folded in by multiplying the running value by 397 and xoring in
                // the field's hash, with null strings adding 0.
                hashCode = (hashCode*397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ SatellitesInFix.GetHashCode();
                hashCode = (hashCode*397) ^ (Note != null ? Note.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Description != null ? Description.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Initializes from waypoint.
        /// </summary>
        /// <param name="toCopy">To copy.</param>
        internal void InitializeFromWaypoint(Waypoint toCopy)
        {
            // The position is copied first, then custom data, then the text fields and the path.
            InitializeFromGeoPosition(toCopy);

            //Now get any custom data if the current waypoint doesn't contain it.
            var customDataToCopy = toCopy._customData.Where(item => !_customData.ContainsKey(item.Key));
            // Only keys this instance lacks are copied, so values already held here win over the
            // source's values for the same key.
            foreach (var customData in customDataToCopy)
            {
                this._customData.Add(customData.Key, customData.Value);
            }

            // These are assigned every time, so a null in the source clears the value here.
            Note = toCopy.Note;
            Description = toCopy.Description;
            Name = toCopy.Name;
            Filepath = toCopy.Filepath;
        }

        /// <summary>
        /// Opens the currernt waypoint
        /// </summary>
        public void Open()
        {
            // Reloads from the stored path; an empty or missing path ends in an IOException from
            // FromFile.
            Open(Filepath);
        }

        /// <summary>
        /// Opens the waypoint at the given filepath.
        /// </summary>
        /// <param name="filepath">Path to open</param>
        public void Open(string filepath)
        {
            Waypoint[] waypoints = Waypoint.FromFile(filepath);

            // Exactly one waypoint is required; none or several raise IOException and leave this
            // instance unchanged.
            if (waypoints == null || waypoints.Length == 0)
                throw new IOException("File does not contain waypoint");
            if (waypoints.Length > 1)
                throw new IOException("File contains multiple tracks.  Use FromKml() function instead.");

            // Loaded values are merged in through InitializeFromWaypoint, so custom data keys this
            // instance already holds keep their current values.
            InitializeFromWaypoint(waypoints[0]);
        }

        public static bool operator ==(Waypoint left, Waypoint right) 
        {
            // object.Equals handles two nulls (equal) and one null (not equal) before calling the
            // virtual Equals, so these operators never throw on null.
            return Equals(left, right);
        }

        public static bool operator !=(Waypoint left, Waypoint right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public Waypoint Clone()
        {
            // The copy constructor gives the clone its own custom data and a feature helper bound
            // to the clone, so saving or editing the clone leaves the original alone.
            return new Waypoint(this);
        }

        public void ToCsv(string filepath, bool overwrite)
        {
            // Writes this waypoint as the only row of a CSV file at the given path.
            ToCsv(filepath, overwrite, new List<Waypoint> { this});
        }

        public void ToCsv(IList<string> header, CsvExporter exporter)
        {
            // A new payload with the caller's header receives exactly one row, which goes to the
            // exporter, so several waypoints can be written through one exporter with the same
            // header.
            CsvPayload payload = ToCsv(new CsvPayload(header));
            foreach (var payloadRow in payload.Data)
            {
                exporter.WriteData(payloadRow);
            }            
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
        }

        public static void ToCsv(string filepath, bool overwrite, IList<Waypoint> tracks)
        {
            // An existing file is deleted first when overwrite is true; otherwise IOException is
            // thrown before anything is written.
            if (File.Exists(filepath))
            {
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new IOException(String.Format("File {0} already exists", filepath));
                }
            }

            // The whole payload is built in memory before the file is opened.
            CsvPayload payload = ToCsv(tracks);

            SavePayload(payload, filepath);
        }

        private static void SavePayload(CsvPayload payload, string filepath)
        {
            // Disposing the writer at the end of the using block flushes and closes the file, also
            // when the export throws.
            using (StreamWriter writer = new StreamWriter(filepath))
            {
                CsvExporter exporter = new CsvExporter(writer);
                exporter.ExportCsvPayload(payload);
            }    
        }

        public CsvPayload ToCsv()
        {
            // The header is built from this waypoint alone.
            return ToCsv(new CsvPayload(CreateHeader()));
        }

        private IList<string> CreateHeader()
        {
            return GeoFeatureHelper<Waypoint>.CreateHeader(new[]{this});
        }

        /// <summary>
        /// Converts the waypoint to an array of line items
        /// </summary>
        public CsvPayload ToCsv(CsvPayload csvPayload)
        {
            // The row starts from the coordinate columns mapped to the header and is tagged with
            // type "W", the letter FromCsv accepts in a Type column.
            var outputRow = Coordinate.ToCsvData(this, CsvHelper.CreateCsvHeaders(csvPayload.Header), "W");

            // Add time NOTES
            if (Note != null && CsvHelper.HasColumn(outputRow, CsvHeaders.Notes))
            {
                // Text fields are written only when they have a value and the header has a
                // matching column; SetFirst fills the first such column.
                CsvHelper.SetFirst(outputRow, CsvHeaders.Notes, Note);
            }

            // Add waypoint name to output.
            if (Name != null && CsvHelper.HasColumn(outputRow, CsvHeaders.Name))
            {
                CsvHelper.SetFirst(outputRow, CsvHeaders.Name, Name);
            }

            // Add waypoint description to output.
            if (Description != null && CsvHelper.HasColumn(outputRow, CsvHeaders.Description))
            {
                CsvHelper.SetFirst(outputRow, CsvHeaders.Description, Description);
            }

            // Add custom data to output
            foreach (KeyValuePair<string, string> featureDataPair in _customData)
            {
                // Custom values are placed by an exact match of their key in the header text: for
                // a header of Lat, Lng, Depth, a "Depth" entry lands at index 2, while a key with
                // no column is logged and dropped.
                int index = csvPayload.Header.IndexOf(featureDataPair.Key);
                if (index >= 0)
                {
                    // The cell is tagged Unknown, the same column kind FromCsv uses to route a
                    // column back into custom data.
                    outputRow[index] = new KeyValuePair<CsvHeaders, string>(CsvHeaders.Unknown, featureDataPair.Value);
                }
                else
                {
                    App.Logger.Warn(String.Format("Unable to add custom data {0}:{1} to output", featureDataPair.Key, featureDataPair.Value));
                }
            }

            // The row is appended and the same payload is returned, so callers can keep adding
            // waypoints to it.
            csvPayload.AddData(CsvHelper.ToRow(outputRow));

            return csvPayload;
        }

        public static CsvPayload ToCsv(IList<Waypoint> waypoints)
        {
            // The header is built once from the whole list, and every waypoint's row is laid out
            // against it.
            var payload = new CsvPayload(GeoFeatureHelper<Waypoint>.CreateHeader(waypoints));

            foreach (var waypoint in waypoints)
            {
                waypoint.ToCsv(payload);
            }

            return payload;
        }

        private static Waypoint[] FromCsvFile(string filepath)
        {
            if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
                throw new IOException(String.Format("Filepath {0} doesn't exist", filepath));

            CsvExtraction extraction;
            // The reader is disposed as soon as extraction finishes; turning rows into waypoints
            // happens afterwards from memory.
            using (StreamReader reader = new StreamReader(filepath))
            {
                CsvImporter importer = new CsvImporter(reader, false);
                extraction = importer.ExtractCsvPayload();
            }

            //Log the parse errors
            if (extraction.ParseErrors != null)
            {
                foreach (var parseError in extraction.ParseErrors)
                {
                    // Each error is logged with only its first line number, followed by the
                    // message and, on the next line, its data; errors do not stop the import.
                    App.Logger.Warn(
                        string.Format("CSV PARSE ERROR {1}: {0}{3}{2}", parseError.Message,
                                      parseError.LineNumbers.FirstOrDefault(), parseError.Data, Environment.NewLine));
                }
            }

            return FromCsv(extraction.CsvPayload);
        }

        /// <summary>
        /// Makes the waypoint from csv.
        /// </summary>
        /// <param name="csvPayload">The array of line items.</param>
        /// <returns></returns>
        public static Waypoint[] FromCsv(CsvPayload csvPayload)
        {
            // A null payload gives null; a payload with no data rows gives an empty array.
            if (csvPayload == null)
                return null;

            // The text header is mapped once to column kinds; the raw header text is still passed
            // on to name custom data columns.
            var headers = CsvHelper.CreateCsvHeaders(csvPayload.Header);
            var waypoints = new List<Waypoint>();
            // lineNum counts data rows from 1 and is used only in log messages.
            int lineNum = 1;
            Waypoint currentWaypoint = null;

            foreach (var row in csvPayload.Data)
            {
                // Rows without a usable coordinate create no waypoint.
                var coordinate = Coordinate.GetCoordinateFromCsvRow(row, headers, lineNum);

                if (coordinate != null)
                {
                    currentWaypoint = new Waypoint(coordinate);
                    // The row's other columns are applied to the new waypoint; a Type column
                    // holding anything but W leaves the whole row out.
                    if (!PopulateWaypointInfoFromRow(row, headers, ref currentWaypoint, csvPayload.Header))
                    {
                        App.Logger.Info(string.Format("Row {0} is not a valid waypoint type. Type must be 'W' or empty", lineNum));
                        currentWaypoint = null;
                    }
                }

                lineNum++;

                //Add WILL be first when it exists. 
                if (currentWaypoint != null && currentWaypoint.Latitude != null && currentWaypoint.Longitude != null)
                {
                    //Add waypoint
                    waypoints.Add(currentWaypoint);
                    // Reset after adding so the same waypoint cannot be added twice.
                    currentWaypoint = null;
                }
            }
            if (currentWaypoint != null && currentWaypoint.Latitude != null && currentWaypoint.Longitude != null)
            {
                waypoints.Add(currentWaypoint);
            }

            return waypoints.ToArray();
        }

        private static bool PopulateWaypointInfoFromRow(IEnumerable<string> row, IList<CsvHeaders> headers, ref Waypoint currentWaypoint, IList<string> originalHeader)
        {
            // colIndex walks headers and originalHeader in step with the row's cells, so both
            // lists need at least as many entries as the row has cells.
            int colIndex = 0;
            bool valid = true;

            foreach (var column in row)
            {
                switch (headers[colIndex])
                {
                    // Elapsed time is ignored, and column kinds not listed in this switch pass
                    // through without effect.
                    case CsvHeaders.ElapsedTime:
                        break;
                    case CsvHeaders.Type:
                        // Type is optional, but if it's column exists it must be "W'
                        if (!(string.IsNullOrEmpty(column) || (column[0] == 'W' || column[0] == 'w'))) {
                            valid = false;
                        }
                        break;
                    case CsvHeaders.Description:
                        currentWaypoint.Description = column;
                        break;
                    case CsvHeaders.Notes:
                        currentWaypoint.Note = column;
                        break;
                    case CsvHeaders.Name:
                        currentWaypoint.Name = column;
                        break;
                    case CsvHeaders.Unknown:
                        // Unknown columns become custom data named by the original header text;
                        // for a repeated header name the first column's value is kept and the
                        // later ones are logged.
                        if (!currentWaypoint.AddCustomData(originalHeader[colIndex], column))
                        {
                            App.Logger.Warn(String.Format("Failed to add custom data {0}:{1}", originalHeader[colIndex], column));
                        }
                        break;
                }

                colIndex++;
            }

            return valid;
        }

    }
}
