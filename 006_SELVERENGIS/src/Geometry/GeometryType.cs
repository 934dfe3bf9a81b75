namespace SELVEREN.GIS.Geometry
{
    /// <summary>
    /// Defines available geometry types.
    /// </summary>
    public enum GeometryType : int
    {
        Point2D,
        Point3D,
        Line2D,
        Line3D,
        Polygon2D,
        Polygon3D
    }
}
