/*
 * Six labels for classifying a segment, with Unknown first so it is the enum's default value.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace TordeLor
{
    public enum SegmentCategory
    {
        Unknown,
        Edge,
        Toe,
        Valley,
        Top,
        Ridge
    }
}
