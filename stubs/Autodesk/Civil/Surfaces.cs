// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): surfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    public abstract partial class Surface : Entity
    {
    }

    public partial class TinSurface : Surface
    {
    }

    public partial class TinVolumeSurface : TinSurface
    {
    }

    public partial class GridSurface : Surface
    {
    }

    public partial class TinSurfaceVertex
    {
    }

    public partial class TinSurfaceTriangle
    {
    }

    public partial class TinSurfaceEdge
    {
    }

    public partial class TinSurfaceVertexCollection
    {
    }

    public partial class TinSurfaceTriangleCollection
    {
    }

    public partial class GeneralSurfaceProperties
    {
    }

    public partial class TerrainSurfaceProperties
    {
    }

    public partial class TinSurfaceProperties
    {
    }

    public partial class VolumeSurfaceProperties
    {
    }

    public partial class SurfaceAnalysis
    {
    }

    public partial class SurfaceAnalysisSlopeData
    {
    }

    public partial class SurfaceAnalysisElevationData
    {
    }

    public partial class SurfaceAnalysisContourData
    {
    }

    public partial class SurfaceAnalysisDirectionData
    {
    }

    public partial class SurfaceAnalysisSlopeArrowData
    {
    }

    public partial class SurfaceAnalysisUserDefinedContourData
    {
    }

    public partial class SurfaceDefinitionBoundaries
    {
    }

    public partial class SurfaceDefinitionBreaklines
    {
    }

    public partial class SurfaceOperations
    {
    }

    public partial class SurfaceContourLabelGroup : Entity
    {
    }

}
