// Stand-in for the SharpKml library (not served): the SharpKml.Base types the code calls (Vector,
// Angle, Color32, Serializer, Parser, ValueConverter), written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Dom;
using GxTrack = SharpKml.Dom.GX.Track;
using MultipleTrack = SharpKml.Dom.GX.MultipleTrack;

namespace SharpKml.Base
{
    /// <summary>A position: latitude and longitude in degrees, altitude in metres.</summary>
    public sealed class Vector
    {
        public Vector(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        // KML writes longitude first: "lon,lat,alt" in coordinates, "lon lat alt" in gx:coord.
        internal string ToKml(char separator)
        {
            return KmlNames.Format(Longitude) + separator + KmlNames.Format(Latitude) + separator + KmlNames.Format(Altitude);
        }

        internal static Vector ParseTuple(string[] parts)
        {
            if (parts.Length < 2) throw new FormatException("A coordinate needs a longitude and a latitude.");
            // A missing third value gives an altitude of 0 here, and ToKml always writes one back,
            // whereas SharpKml's Vector has a nullable Altitude that stays null when the tuple has
            // no altitude.
            return new Vector(KmlNames.ParseNumber(parts[1]), KmlNames.ParseNumber(parts[0]),
                              parts.Length > 2 ? KmlNames.ParseNumber(parts[2]) : 0);
        }

        internal static IEnumerable<Vector> ParseTuples(string text)
        {
            return text.Split(KmlNames.Blanks, StringSplitOptions.RemoveEmptyEntries)
                       .Select(tuple => ParseTuple(tuple.Split(',')));
        }
    }

    /// <summary>The orientation of a gx:Track position, in degrees.</summary>
    public sealed class Angle
    {
        public Angle(double pitch, double heading, double roll)
        {
            Pitch = pitch;
            Heading = heading;
            Roll = roll;
        }

        public double Pitch { get; set; }

        public double Heading { get; set; }

        public double Roll { get; set; }

        // gx:angles holds "heading tilt roll".
        internal string ToKml()
        {
            return KmlNames.Format(Heading) + " " + KmlNames.Format(Pitch) + " " + KmlNames.Format(Roll);
        }

        internal static Angle Parse(string text)
        {
            var parts = text.Split(KmlNames.Blanks, StringSplitOptions.RemoveEmptyEntries).Select(KmlNames.ParseNumber).ToArray();
            return new Angle(parts.Length > 1 ? parts[1] : 0, parts.Length > 0 ? parts[0] : 0, parts.Length > 2 ? parts[2] : 0);
        }
    }

    /// <summary>A KML colour, written as the hex digits aabbggrr.</summary>
    public struct Color32
    {
        public Color32(byte alpha, byte blue, byte green, byte red) : this()
        {
            Alpha = alpha;
            Blue = blue;
            Green = green;
            Red = red;
        }

        public byte Alpha { get; private set; }

        public byte Blue { get; private set; }

        public byte Green { get; private set; }

        public byte Red { get; private set; }

        internal string ToKml()
        {
            return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", Alpha, Blue, Green, Red);
        }

        internal static Color32? Parse(string text)
        {
            uint abgr;
            if (text == null || !uint.TryParse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out abgr))
                return null;
            return new Color32((byte)(abgr >> 24), (byte)(abgr >> 16), (byte)(abgr >> 8), (byte)abgr);
        }
    }

    /// <summary>Writes an element and everything under it as KML 2.2 text.</summary>
    public sealed class Serializer
    {
        public string Xml { get; private set; }

        public void Serialize(Element root)
        {
            if (root == null) throw new ArgumentNullException("root");
            using (var text = new Utf8StringWriter())
            {
                var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
                using (var writer = XmlWriter.Create(text, settings))
                {
                    writer.WriteStartDocument();
                    root.Write(writer);
                }
                Xml = text.ToString();
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter() : base(CultureInfo.InvariantCulture)
            {
            }

            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }

    /// <summary>Reads KML text into elements; Root is null when the root element is not one of them.</summary>
    public sealed class Parser
    {
        public Element Root { get; private set; }

        public void Parse(Stream input)
        {
            Load(XDocument.Load(input), false);
        }

        /// <param name="namespaces">true: only elements in the KML 2.2 and gx namespaces count;
        /// false: elements outside the gx namespace count as KML whatever their namespace.</param>
        public void ParseString(string xml, bool namespaces)
        {
            Load(XDocument.Parse(xml), namespaces);
        }

        private void Load(XDocument document, bool namespaces)
        {
            if (!namespaces)
            {
                foreach (var e in document.Descendants().Where(e => e.Name.Namespace != KmlNames.Gx))
                {
                    e.Name = XName.Get(e.Name.LocalName, KmlNames.Kml);
                }
            }
            // A root element that the factory does not name leaves Root null in this stub, whereas
            // SharpKml's parser keeps such an element as an UnknownElement.
            var root = KmlNames.Create(document.Root);
            if (root != null) root.Read(document.Root);
            Root = root;
        }
    }

    /// <summary>Converts the text of a KML value to a .NET type.</summary>
    public static class ValueConverter
    {
        /// <summary>Empty text converts to null, and to "" for a string; false when the text does not convert.</summary>
        public static bool TryGetValue(Type type, string text, out object value)
        {
            value = null;
            if (type == null) return false;
            if (type == typeof(string))
            {
                value = text;
                return true;
            }
            if (string.IsNullOrWhiteSpace(text)) return true;
            text = text.Trim();
            try
            {
                if (type == typeof(DateTime))
                    value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                else if (type == typeof(TimeSpan))
                    value = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                else if (type == typeof(bool))
                    value = text == "1" || (text != "0" && bool.Parse(text));
                else
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException)
            {
                value = null;
                return false;
            }
        }
    }

    /// <summary>Names, number formats and the element factory shared by the reader and writer.</summary>
    internal static class KmlNames
    {
        public const string Kml = "http://www.opengis.net/kml/2.2";
        public const string Gx = "http://www.google.com/kml/ext/2.2";
        public static readonly char[] Blanks = { ' ', '\t', '\r', '\n' };

        private static readonly Dictionary<XName, Func<Element>> Factory = new Dictionary<XName, Func<Element>>
        {
            { XName.Get("kml", Kml), () => new Dom.Kml() },
            { XName.Get("Document", Kml), () => new Document() },
            { XName.Get("Folder", Kml), () => new Folder() },
            { XName.Get("Placemark", Kml), () => new Placemark() },
            { XName.Get("description", Kml), () => new Description() },
            { XName.Get("Point", Kml), () => new Point() },
            { XName.Get("LineString", Kml), () => new LineString() },
            { XName.Get("coordinates", Kml), () => new CoordinateCollection() },
            { XName.Get("Track", Gx), () => new GxTrack() },
            { XName.Get("MultiTrack", Gx), () => new MultipleTrack() },
            { XName.Get("Schema", Kml), () => new Schema() },
            { XName.Get("SimpleField", Kml), () => new SimpleField() },
            { XName.Get("ExtendedData", Kml), () => new ExtendedData() },
            { XName.Get("Data", Kml), () => new Data() },
            { XName.Get("SchemaData", Kml), () => new SchemaData() },
            { XName.Get("SimpleData", Kml), () => new SimpleData() },
            { XName.Get("Style", Kml), () => new Style() },
            { XName.Get("BalloonStyle", Kml), () => new BalloonStyle() },
            { XName.Get("IconStyle", Kml), () => new IconStyle() },
            { XName.Get("Icon", Kml), () => new IconStyle.IconLink() },
            { XName.Get("hotSpot", Kml), () => new Hotspot() },
            { XName.Get("LineStyle", Kml), () => new LineStyle() },
        };

        public static Element Create(XElement e)
        {
            Func<Element> create;
            return Factory.TryGetValue(e.Name, out create) ? create() : null;
        }

        /// <summary>Reads the child elements of e that are of type T, in document order.</summary>
        public static IEnumerable<T> ReadAll<T>(XElement e) where T : Element
        {
            foreach (var child in e.Elements())
            {
                var element = Create(child) as T;
                // Child elements that the factory does not name are dropped here, so they are lost
                // when the document is written again, whereas SharpKml keeps them as unknown
                // elements.
                if (element == null) continue;
                element.Read(child);
                yield return element;
            }
        }

        public static string Text(XElement e, string name)
        {
            var child = e.Element(XName.Get(name, Kml));
            return child == null ? null : child.Value;
        }

        public static IEnumerable<Element> Some(params Element[] elements)
        {
            return elements.Where(element => element != null);
        }

        public static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static double ParseNumber(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static double? ParseDouble(string text)
        {
            double value;
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }
    }
}
