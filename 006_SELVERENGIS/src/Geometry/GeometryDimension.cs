namespace SELVEREN.GIS.Geometry
{
    /// <summary>
    /// Logical dimensions of a geometry type.
    /// </summary>
    public enum GeometryDimension : int
    {
        Xy, 
        Xyz, 
        Xym, 
        Xyzm
    }
}
