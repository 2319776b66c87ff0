/*
 * Holds a triangle edge's start, end and midpoint as 3D points.
 */
using Autodesk.AutoCAD.Geometry;

namespace TordeLor
{
    public class CYVOTOR_TriangleEdge
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public Point3d MidPoint { get; set; }
    }
}
