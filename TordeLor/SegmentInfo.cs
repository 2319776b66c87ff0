/*
 * Plain data holder for one slope segment: start, end and midpoint, two normal vectors, two face
 * grades, two centroid heights and a category, with no logic of its own.
 */
using Autodesk.AutoCAD.Geometry;

namespace TordeLor
{
    /// <summary>
    /// Geometry and grading data of a single slope segment
    /// </summary>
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
