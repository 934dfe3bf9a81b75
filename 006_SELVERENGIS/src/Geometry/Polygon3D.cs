/*
 * Holds a 3D polygon as a list of rings of Point3D and passes those rings to Wkt for text output
 * and to WkbFactory for binary output.
 */
namespace SELVEREN.GIS.Geometry
{
    public class Polygon3D : IGeometry
    {
        public Polygon3D(System.Collections.Generic.IList<System.Collections.Generic.IList<Point3D>> rings)
        {
            // The caller's list is stored by reference, so later changes to that list show through
            // Rings.
            Rings = rings;
        }

        /// <summary>
        /// Wraps the single ring in a new one-element list.
        /// </summary>
        public Polygon3D(System.Collections.Generic.IList<Point3D> ring)
        {
            Rings = new System.Collections.Generic.List<System.Collections.Generic.IList<Point3D>> { ring };
        }

        #region IPolygon3D Members

        public GeometryType GeometryType
        {
            get { return GeometryType.Polygon3D; }
        }

        /// <summary>
        /// The 3D Rings of the polygon.
        /// </summary>
        public System.Collections.Generic.IList<System.Collections.Generic.IList<Point3D>> Rings { get; set; }

        /// <summary>
        /// Puts the Z polygon tag in front of the ring text; ToWkb encodes the same rings with
        /// WkbFactory.GetWkbFromPolygon3D.
        /// </summary>
        public virtual string ToWKt()
        {
            return "POLYGON Z " + Wkt.Rings(Rings);
        }

        public virtual byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromPolygon3D(this);
        }

        #endregion
    }
}
