using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static TordeLor.C3DFinalExporter.C3DExporterUtilities;

namespace TordeLor
{
    /// <summary>
    /// Unknown is first, so a default-initialized value is Unknown.
    /// </summary>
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
