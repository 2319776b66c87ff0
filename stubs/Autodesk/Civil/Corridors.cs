// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): corridors.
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
    public partial class Corridor : Feature
    {
    }

    public partial class CorridorCollection
    {
        internal readonly Database Db;
        internal CorridorCollection(Database db) { Db = db; }
    }

    public partial class Baseline
    {
    }

    public partial class BaselineCollection
    {
    }

    public partial class BaselineRegion
    {
    }

    public partial class BaselineRegionCollection
    {
    }

    public partial class CorridorSurface
    {
    }

    public partial class CorridorSurfaceCollection
    {
    }

    public partial class CorridorSurfaceBoundary
    {
    }

    public partial class CorridorSurfaceBoundaryCollection
    {
    }

    public partial class Assembly : Entity
    {
    }

    public partial class AssemblyCollection
    {
        internal readonly Database Db;
        internal AssemblyCollection(Database db) { Db = db; }
    }

    public partial class Subassembly : Entity
    {
    }

    public partial class SubassemblyCollection
    {
        internal readonly Database Db;
        internal SubassemblyCollection(Database db) { Db = db; }
    }

    public partial class Link
    {
    }

    public partial class Point
    {
    }

    public partial class SubassemblyTargetInfo
    {
    }

    public partial class SubassemblyTargetInfoCollection
    {
    }

    public partial class Network : Entity
    {
    }

    public partial class Part : Entity
    {
    }

    public partial class Pipe : Part
    {
    }

    public partial class Structure : Part
    {
    }

    public partial class PartsList : DBObject
    {
    }

    public partial class PartFamily : DBObject
    {
    }

    public partial class CogoPoint : Entity
    {
    }

    public partial class CogoPointCollection
    {
        internal readonly Database Db;
        internal CogoPointCollection(Database db) { Db = db; }
    }

    public partial class PointGroup : DBObject
    {
    }

    public partial class PointGroupCollection
    {
        internal readonly Database Db;
        internal PointGroupCollection(Database db) { Db = db; }
    }

    public partial class StandardPointGroupQuery
    {
    }

    public partial class PointTable : Entity
    {
    }

    public partial class LegendTable : Entity
    {
    }

    public partial class LabelBase : Entity
    {
    }

    public partial class LabelGroup : Entity
    {
    }

}
