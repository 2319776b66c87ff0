/*
 * Holds settable per-segment values with no behaviour of its own: start, end and midpoint, a
 * category, and two numbered sets of normal vector, face grade and centroid Z.
 */
using Autodesk.AutoCAD.Geometry;

namespace DaldaVel
{
    public class SegmentInfo
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public Point3d MidPoint { get; set; }
        public Vector3d Normal1 { get; set; }
        public Vector3d Normal2 { get; set; }
        public double faceGrade1 { get; set; }
        public double faceGrade2 { get; set; }
        public double centroidZ1 { get; set; }
        public double centroidZ2 { get; set; }
        public SegmentCategory Category { get; set; }
    }
}
