/*
 * Geometry contract giving its type and conversion to well-known text and binary.
 */
using System;

namespace SELVEREN.GIS.Geometry
{
    public interface IGeometry
    {
        GeometryType GeometryType { get; }
        String ToWKt();
        byte[] ToWkb();
    }
}
