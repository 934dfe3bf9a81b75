// Stand-in for the SharpKml library (not served): the KML 2.2 DOM types the code calls,
// written from its callers. Each element writes itself to XML and reads itself back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public abstract class Element
    {
        internal abstract string Tag { get; }

        internal virtual string Namespace { get { return KmlNames.Kml; } }

        internal virtual IEnumerable<Element> Children { get { return Enumerable.Empty<Element>(); } }

        internal void Write(XmlWriter w)
        {
            w.WriteStartElement(Tag, Namespace);
            WriteContent(w);
            w.WriteEndElement();
        }

        internal abstract void WriteContent(XmlWriter w);

        internal abstract void Read(XElement e);
    }

    public abstract class KmlObject : Element
    {
        public string Id { get; set; }

        internal override void WriteContent(XmlWriter w)
        {
            if (Id != null) w.WriteAttributeString("id", Id);
        }

        /// <summary>
        /// The targetId attribute, which SharpKml's KmlObject keeps, is neither read nor written by
        /// this stub.
        /// </summary>
        internal override void Read(XElement e)
        {
            Id = (string)e.Attribute("id");
        }
    }

    public sealed class Kml : Element
    {
        public Feature Feature { get; set; }

        internal override string Tag { get { return "kml"; } }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(Feature); } }

        internal override void WriteContent(XmlWriter w)
        {
            w.WriteAttributeString("xmlns", "gx", null, KmlNames.Gx);
            if (Feature != null) Feature.Write(w);
        }

        internal override void Read(XElement e)
        {
            Feature = KmlNames.ReadAll<Feature>(e).FirstOrDefault();
        }
    }

    public sealed class Description : Element
    {
        public string Text { get; set; }

        internal override string Tag { get { return "description"; } }

        internal override void WriteContent(XmlWriter w)
        {
            w.WriteString(Text ?? string.Empty);
        }

        internal override void Read(XElement e)
        {
            Text = e.Value;
        }
    }

    public abstract class Feature : KmlObject
    {
        public string Name { get; set; }

        public Description Description { get; set; }

        public Uri StyleUrl { get; set; }

        public ExtendedData ExtendedData { get; set; }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(Description, ExtendedData); } }

        // The feature's own elements in KML 2.2 order: name, description, styleUrl, styles, ExtendedData.
        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Name != null) w.WriteElementString("name", KmlNames.Kml, Name);
            if (Description != null) Description.Write(w);
            if (StyleUrl != null) w.WriteElementString("styleUrl", KmlNames.Kml, StyleUrl.OriginalString);
            WriteStyles(w);
            if (ExtendedData != null) ExtendedData.Write(w);
        }

        internal virtual void WriteStyles(XmlWriter w)
        {
        }

        /// <summary>
        /// Only the id, name, description, styleUrl and ExtendedData are read here. Other Feature
        /// children that SharpKml parses, such as visibility, open or Snippet, are dropped, so
        /// loading and then saving a file loses them.
        /// </summary>
        internal override void Read(XElement e)
        {
            base.Read(e);
            Name = KmlNames.Text(e, "name");
            Description = KmlNames.ReadAll<Description>(e).FirstOrDefault();
            var url = KmlNames.Text(e, "styleUrl");
            if (url != null) StyleUrl = new Uri(url.Trim(), UriKind.RelativeOrAbsolute);
            ExtendedData = KmlNames.ReadAll<ExtendedData>(e).FirstOrDefault();
        }
    }

    public abstract class Container : Feature
    {
        private readonly List<Feature> _features = new List<Feature>();

        public IEnumerable<Feature> Features { get { return _features; } }

        /// <summary>
        /// Unlike SharpKml, which rejects a feature that already belongs to another element, this
        /// stub keeps no parent link. One feature can therefore be added to several containers, or
        /// twice to the same one, without an error.
        /// </summary>
        public void AddFeature(Feature feature)
        {
            _features.Add(feature);
        }

        internal override IEnumerable<Element> Children { get { return base.Children.Concat(_features); } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            WriteSchemas(w);
            foreach (var feature in _features) feature.Write(w);
        }

        internal virtual void WriteSchemas(XmlWriter w)
        {
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            _features.AddRange(KmlNames.ReadAll<Feature>(e));
        }
    }

    public sealed class Document : Container
    {
        private readonly List<Schema> _schemas = new List<Schema>();
        private readonly List<StyleSelector> _styles = new List<StyleSelector>();

        public IEnumerable<Schema> Schemas { get { return _schemas; } }

        public IEnumerable<StyleSelector> Styles { get { return _styles; } }

        internal override string Tag { get { return "Document"; } }

        public void AddSchema(Schema schema)
        {
            _schemas.Add(schema);
        }

        public void AddStyle(StyleSelector style)
        {
            _styles.Add(style);
        }

        internal override IEnumerable<Element> Children
        {
            get { return base.Children.Concat(_schemas).Concat(_styles); }
        }

        internal override void WriteStyles(XmlWriter w)
        {
            foreach (var style in _styles) style.Write(w);
        }

        internal override void WriteSchemas(XmlWriter w)
        {
            foreach (var schema in _schemas) schema.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            _schemas.AddRange(KmlNames.ReadAll<Schema>(e));
            _styles.AddRange(KmlNames.ReadAll<StyleSelector>(e));
        }
    }

    public sealed class Folder : Container
    {
        internal override string Tag { get { return "Folder"; } }
    }

    public sealed class Placemark : Feature
    {
        public Geometry Geometry { get; set; }

        internal override string Tag { get { return "Placemark"; } }

        internal override IEnumerable<Element> Children { get { return base.Children.Concat(KmlNames.Some(Geometry)); } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Geometry != null) Geometry.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            Geometry = KmlNames.ReadAll<Geometry>(e).FirstOrDefault();
        }
    }

    public sealed class Schema : KmlObject
    {
        private readonly List<SimpleField> _fields = new List<SimpleField>();

        public string Name { get; set; }

        public IEnumerable<SimpleField> Fields { get { return _fields; } }

        internal override string Tag { get { return "Schema"; } }

        public void AddField(SimpleField field)
        {
            _fields.Add(field);
        }

        internal override IEnumerable<Element> Children { get { return _fields; } }

        internal override void WriteContent(XmlWriter w)
        {
            if (Name != null) w.WriteAttributeString("name", Name);
            base.WriteContent(w);
            foreach (var field in _fields) field.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            Name = (string)e.Attribute("name");
            _fields.AddRange(KmlNames.ReadAll<SimpleField>(e));
        }
    }

    public sealed class SimpleField : Element
    {
        public string FieldType { get; set; }

        public string Name { get; set; }

        internal override string Tag { get { return "SimpleField"; } }

        internal override void WriteContent(XmlWriter w)
        {
            if (FieldType != null) w.WriteAttributeString("type", FieldType);
            if (Name != null) w.WriteAttributeString("name", Name);
        }

        internal override void Read(XElement e)
        {
            FieldType = (string)e.Attribute("type");
            Name = (string)e.Attribute("name");
        }
    }

    public sealed class ExtendedData : Element
    {
        private readonly List<Data> _data = new List<Data>();
        private readonly List<SchemaData> _schemaData = new List<SchemaData>();

        public IEnumerable<Data> Data { get { return _data; } }

        public IEnumerable<SchemaData> SchemaData { get { return _schemaData; } }

        internal override string Tag { get { return "ExtendedData"; } }

        public void AddData(Data data)
        {
            _data.Add(data);
        }

        public void AddSchemaData(SchemaData data)
        {
            _schemaData.Add(data);
        }

        internal override IEnumerable<Element> Children { get { return _data.Cast<Element>().Concat(_schemaData); } }

        internal override void WriteContent(XmlWriter w)
        {
            foreach (var data in _data) data.Write(w);
            foreach (var data in _schemaData) data.Write(w);
        }

        internal override void Read(XElement e)
        {
            _data.AddRange(KmlNames.ReadAll<Data>(e));
            _schemaData.AddRange(KmlNames.ReadAll<SchemaData>(e));
        }
    }

    public sealed class Data : KmlObject
    {
        public string Name { get; set; }

        public string Value { get; set; }

        internal override string Tag { get { return "Data"; } }

        internal override void WriteContent(XmlWriter w)
        {
            if (Name != null) w.WriteAttributeString("name", Name);
            base.WriteContent(w);
            w.WriteElementString("value", KmlNames.Kml, Value ?? string.Empty);
        }

        /// <summary>
        /// SharpKml's Data also has a displayName child. This stub neither reads nor writes it, so
        /// it is lost when a file is read and saved again.
        /// </summary>
        internal override void Read(XElement e)
        {
            base.Read(e);
            Name = (string)e.Attribute("name");
            Value = KmlNames.Text(e, "value");
        }
    }

    public sealed class SchemaData : KmlObject
    {
        private readonly List<SimpleData> _simpleData = new List<SimpleData>();

        public Uri SchemaUrl { get; set; }

        public IEnumerable<SimpleData> SimpleData { get { return _simpleData; } }

        internal override string Tag { get { return "SchemaData"; } }

        public void AddData(SimpleData data)
        {
            _simpleData.Add(data);
        }

        internal override IEnumerable<Element> Children { get { return _simpleData; } }

        internal override void WriteContent(XmlWriter w)
        {
            if (SchemaUrl != null) w.WriteAttributeString("schemaUrl", SchemaUrl.OriginalString);
            base.WriteContent(w);
            foreach (var data in _simpleData) data.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            var url = (string)e.Attribute("schemaUrl");
            if (url != null) SchemaUrl = new Uri(url.Trim(), UriKind.RelativeOrAbsolute);
            _simpleData.AddRange(KmlNames.ReadAll<SimpleData>(e));
        }
    }

    public sealed class SimpleData : Element
    {
        public string Name { get; set; }

        public string Text { get; set; }

        internal override string Tag { get { return "SimpleData"; } }

        internal override void WriteContent(XmlWriter w)
        {
            if (Name != null) w.WriteAttributeString("name", Name);
            if (Text != null) w.WriteString(Text);
        }

        internal override void Read(XElement e)
        {
            Name = (string)e.Attribute("name");
            Text = e.Value;
        }
    }
}
