// Stand-in for the SharpKml library (not served): the SharpKml.Engine types the code calls (KmlFile,
// KmzFile, FileHandler, Uri.GetFragment), written from its callers. KMZ is a zip holding doc.kml.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    /// <summary>A KML document with an index of its objects by id.</summary>
    public sealed class KmlFile
    {
        private readonly Dictionary<string, KmlObject> _objects = new Dictionary<string, KmlObject>();

        private KmlFile(Element root, bool duplicates)
        {
            Root = root;
            Index(root, duplicates);
        }

        public Element Root { get; private set; }

        /// <param name="duplicates">Whether an id may stand more than once; FindObject gives the first.</param>
        public static KmlFile Create(Element root, bool duplicates)
        {
            if (root == null) throw new ArgumentNullException("root");
            return new KmlFile(root, duplicates);
        }

        /// <summary>Loads a .kml file, or the KML inside a .kmz. Repeated ids are accepted.</summary>
        public static KmlFile Load(string path)
        {
            var parser = new Parser();
            using (var kml = KmzFile.OpenKml(path))
            {
                parser.Parse(kml);
            }
            if (parser.Root == null) throw new InvalidDataException("The file holds no KML: " + path);
            return new KmlFile(parser.Root, true);
        }

        public KmlObject FindObject(string id)
        {
            KmlObject found;
            return id != null && _objects.TryGetValue(id, out found) ? found : null;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, ToXml(), new UTF8Encoding(false));
        }

        internal string ToXml()
        {
            var serializer = new Serializer();
            serializer.Serialize(Root);
            return serializer.Xml;
        }

        private void Index(Element element, bool duplicates)
        {
            var kmlObject = element as KmlObject;
            if (kmlObject != null && kmlObject.Id != null)
            {
                if (!_objects.ContainsKey(kmlObject.Id))
                    _objects.Add(kmlObject.Id, kmlObject);
                else if (!duplicates)
                    throw new InvalidOperationException("Duplicate id: " + kmlObject.Id);
            }
            foreach (var child in element.Children)
            {
                Index(child, duplicates);
            }
        }
    }

    /// <summary>A KMZ archive: the KML document stored as doc.kml in a zip.</summary>
    public sealed class KmzFile
    {
        private const string DocumentEntry = "doc.kml";

        private readonly KmlFile _kml;

        private KmzFile(KmlFile kml)
        {
            _kml = kml;
        }

        public static KmzFile Create(KmlFile kml)
        {
            if (kml == null) throw new ArgumentNullException("kml");
            return new KmzFile(kml);
        }

        public void Save(string path)
        {
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry(DocumentEntry).Open(), new UTF8Encoding(false)))
                {
                    writer.Write(_kml.ToXml());
                }
            }
        }

        /// <summary>Opens the KML text of a file: the file itself, or doc.kml (else the first .kml) in a zip.</summary>
        internal static Stream OpenKml(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K' || bytes[2] != 3 || bytes[3] != 4)
                return new MemoryStream(bytes);
            using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                var entry = zip.GetEntry(DocumentEntry)
                            ?? zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
                if (entry == null) throw new InvalidDataException("The KMZ holds no KML file: " + path);
                var kml = new MemoryStream();
                using (var stream = entry.Open())
                {
                    stream.CopyTo(kml);
                }
                kml.Position = 0;
                return kml;
            }
        }
    }

    public static class FileHandler
    {
        /// <summary>Reads a .kml or .kmz file.</summary>
        public static KmlFile ReadFile(string path)
        {
            return KmlFile.Load(path);
        }
    }

    public static class UriExtensions
    {
        /// <summary>The text after '#' in a relative or absolute URI, or "" when it has none.</summary>
        public static string GetFragment(this Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.Fragment : uri.OriginalString;
            var hash = text.IndexOf('#');
            return hash < 0 ? string.Empty : text.Substring(hash + 1);
        }
    }
}
