// Stand-in for the SharpKml library (not served): the style elements the code calls, written from
// its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public enum StyleState
    {
        Normal,
        Highlight
    }

    public abstract class StyleSelector : KmlObject
    {
    }

    public abstract class SubStyle : KmlObject
    {
    }

    public abstract class ColorStyle : SubStyle
    {
        public Color32? Color { get; set; }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Color != null) w.WriteElementString("color", KmlNames.Kml, Color.Value.ToKml());
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            Color = Color32.Parse(KmlNames.Text(e, "color"));
        }
    }

    public sealed class Style : StyleSelector
    {
        public IconStyle Icon { get; set; }

        public LineStyle Line { get; set; }

        public BalloonStyle Balloon { get; set; }

        internal override string Tag { get { return "Style"; } }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(Icon, Line, Balloon); } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            foreach (var sub in Children) sub.Write(w);
        }

        /// <summary>
        /// SharpKml's Style also keeps LabelStyle, PolyStyle and ListStyle. This stub reads and
        /// writes only IconStyle, LineStyle and BalloonStyle, so the others are dropped.
        /// </summary>
        internal override void Read(XElement e)
        {
            base.Read(e);
            Icon = KmlNames.ReadAll<IconStyle>(e).FirstOrDefault();
            Line = KmlNames.ReadAll<LineStyle>(e).FirstOrDefault();
            Balloon = KmlNames.ReadAll<BalloonStyle>(e).FirstOrDefault();
        }
    }

    public sealed class BalloonStyle : SubStyle
    {
        public Color32? TextColor { get; set; }

        public string Text { get; set; }

        internal override string Tag { get { return "BalloonStyle"; } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (TextColor != null) w.WriteElementString("textColor", KmlNames.Kml, TextColor.Value.ToKml());
            if (Text != null) w.WriteElementString("text", KmlNames.Kml, Text);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            TextColor = Color32.Parse(KmlNames.Text(e, "textColor"));
            Text = KmlNames.Text(e, "text");
        }
    }

    public sealed class IconStyle : ColorStyle
    {
        public double? Scale { get; set; }

        public IconLink Icon { get; set; }

        public Hotspot Hotspot { get; set; }

        internal override string Tag { get { return "IconStyle"; } }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(Icon, Hotspot); } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Scale != null) w.WriteElementString("scale", KmlNames.Kml, KmlNames.Format(Scale.Value));
            foreach (var child in Children) child.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            Scale = KmlNames.ParseDouble(KmlNames.Text(e, "scale"));
            Icon = KmlNames.ReadAll<IconLink>(e).FirstOrDefault();
            Hotspot = KmlNames.ReadAll<Hotspot>(e).FirstOrDefault();
        }

        /// <summary>The Icon element of an IconStyle: a link to the image.</summary>
        public sealed class IconLink : KmlObject
        {
            public IconLink(Uri href)
            {
                Href = href;
            }

            internal IconLink()
            {
            }

            public Uri Href { get; set; }

            internal override string Tag { get { return "Icon"; } }

            internal override void WriteContent(XmlWriter w)
            {
                base.WriteContent(w);
                if (Href != null) w.WriteElementString("href", KmlNames.Kml, Href.OriginalString);
            }

            internal override void Read(XElement e)
            {
                base.Read(e);
                var href = KmlNames.Text(e, "href");
                if (href != null) Href = new Uri(href.Trim(), UriKind.RelativeOrAbsolute);
            }
        }
    }

    public sealed class Hotspot : Element
    {
        public double X { get; set; }

        public double Y { get; set; }

        internal override string Tag { get { return "hotSpot"; } }

        internal override void WriteContent(XmlWriter w)
        {
            w.WriteAttributeString("x", KmlNames.Format(X));
            w.WriteAttributeString("y", KmlNames.Format(Y));
        }

        /// <summary>
        /// SharpKml's Hotspot also has xunits and yunits. This stub neither reads nor writes them,
        /// so a hotSpot read back loses its units.
        /// </summary>
        internal override void Read(XElement e)
        {
            X = KmlNames.ParseDouble((string)e.Attribute("x")) ?? 0;
            Y = KmlNames.ParseDouble((string)e.Attribute("y")) ?? 0;
        }
    }

    public sealed class LineStyle : ColorStyle
    {
        public double? Width { get; set; }

        internal override string Tag { get { return "LineStyle"; } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Width != null) w.WriteElementString("width", KmlNames.Kml, KmlNames.Format(Width.Value));
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            Width = KmlNames.ParseDouble(KmlNames.Text(e, "width"));
        }
    }
}
