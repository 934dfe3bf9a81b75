// Stand-in for the SharpKml library (not served): the geometries the code calls (Point, LineString,
// gx:Track, gx:MultiTrack), written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public abstract class Geometry : KmlObject
    {
    }

    public sealed class Point : Geometry
    {
        public Vector Coordinate { get; set; }

        internal override string Tag { get { return "Point"; } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Coordinate != null) w.WriteElementString("coordinates", KmlNames.Kml, Coordinate.ToKml(','));
        }

        /// <summary>
        /// Only the coordinates are read. SharpKml's Point also keeps extrude and altitudeMode,
        /// which this stub drops.
        /// </summary>
        internal override void Read(XElement e)
        {
            base.Read(e);
            var text = KmlNames.Text(e, "coordinates");
            if (text != null) Coordinate = Vector.ParseTuples(text).FirstOrDefault();
        }
    }

    public sealed class CoordinateCollection : Element, IEnumerable<Vector>
    {
        private readonly List<Vector> _points = new List<Vector>();

        internal override string Tag { get { return "coordinates"; } }

        public void Add(Vector point)
        {
            _points.Add(point);
        }

        public IEnumerator<Vector> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void WriteContent(XmlWriter w)
        {
            w.WriteString(string.Join(" ", _points.Select(p => p.ToKml(','))));
        }

        internal override void Read(XElement e)
        {
            _points.AddRange(Vector.ParseTuples(e.Value));
        }
    }

    public sealed class LineString : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override string Tag { get { return "LineString"; } }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(Coordinates); } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            if (Coordinates != null) Coordinates.Write(w);
        }

        /// <summary>
        /// Only the coordinates are read. Tessellate, extrude and altitudeMode, which SharpKml's
        /// LineString keeps, are dropped here.
        /// </summary>
        internal override void Read(XElement e)
        {
            base.Read(e);
            Coordinates = KmlNames.ReadAll<CoordinateCollection>(e).FirstOrDefault();
        }
    }
}

namespace SharpKml.Dom.GX
{
    /// <summary>gx:Track: parallel lists of times (kept as the text of the when elements), coordinates and angles.</summary>
    public sealed class Track : Geometry
    {
        private readonly List<string> _when = new List<string>();
        private readonly List<Vector> _coordinates = new List<Vector>();
        private readonly List<Angle> _angles = new List<Angle>();

        public IEnumerable<string> When { get { return _when; } }

        public IEnumerable<Vector> Coordinates { get { return _coordinates; } }

        public IEnumerable<Angle> Angles { get { return _angles; } }

        public ExtendedData ExtendedData { get; set; }

        internal override string Tag { get { return "Track"; } }

        internal override string Namespace { get { return KmlNames.Gx; } }

        internal override IEnumerable<Element> Children { get { return KmlNames.Some(ExtendedData); } }

        /// <summary>
        /// SharpKml's Track takes and gives DateTime values here. This stub stores the when text
        /// unparsed, so callers get the text as written, not a parsed time.
        /// </summary>
        public void AddWhen(string when)
        {
            _when.Add(when);
        }

        public void AddCoordinate(Vector coordinate)
        {
            _coordinates.Add(coordinate);
        }

        public void AddAngle(Angle angle)
        {
            _angles.Add(angle);
        }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            foreach (var when in _when) w.WriteElementString("when", KmlNames.Kml, when);
            foreach (var coord in _coordinates) w.WriteElementString("coord", KmlNames.Gx, coord.ToKml(' '));
            foreach (var angle in _angles) w.WriteElementString("angles", KmlNames.Gx, angle.ToKml());
            if (ExtendedData != null) ExtendedData.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            foreach (var child in e.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "when":
                        _when.Add(child.Value.Trim());
                        break;
                    case "coord":
                        _coordinates.Add(Vector.ParseTuple(child.Value.Split(KmlNames.Blanks, StringSplitOptions.RemoveEmptyEntries)));
                        break;
                    case "angles":
                        _angles.Add(Angle.Parse(child.Value));
                        break;
                }
            }
            ExtendedData = KmlNames.ReadAll<ExtendedData>(e).FirstOrDefault();
        }
    }

    /// <summary>gx:MultiTrack: a list of gx:Track.</summary>
    public sealed class MultipleTrack : Geometry
    {
        private readonly List<Track> _tracks = new List<Track>();

        public IEnumerable<Track> Tracks { get { return _tracks; } }

        internal override string Tag { get { return "MultiTrack"; } }

        internal override string Namespace { get { return KmlNames.Gx; } }

        internal override IEnumerable<Element> Children { get { return _tracks; } }

        internal override void WriteContent(XmlWriter w)
        {
            base.WriteContent(w);
            foreach (var track in _tracks) track.Write(w);
        }

        internal override void Read(XElement e)
        {
            base.Read(e);
            _tracks.AddRange(KmlNames.ReadAll<Track>(e));
        }
    }
}
