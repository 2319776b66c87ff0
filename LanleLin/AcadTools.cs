using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace LanleLin
{
    /// <summary>
    /// Plain AutoCAD helpers for layers and polylines, working on the active drawing in their own transactions.
    /// </summary>
    public static class AcadTools
    {
        private static Database ActiveDatabase => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// Makes sure a layer of that name exists, creating it with the colour index when it is missing,
        /// and returns its id; ObjectId.Null when the name is not a valid layer name.
        /// </summary>
        public static ObjectId CreateLayer(string layerName, short colorIndex)
        {
            Database db = ActiveDatabase;
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    ObjectId layerId;
                    if (layerTable.Has(layerName))
                    {
                        layerId = layerTable[layerName];
                    }
                    else
                    {
                        SymbolUtilityServices.ValidateSymbolName(layerName, false);
                        layerTable.UpgradeOpen();
                        LayerTableRecord layer = new LayerTableRecord();
                        layer.Name = layerName;
                        layer.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                        layerId = layerTable.Add(layer);
                        tr.AddNewlyCreatedDBObject(layer, true);
                    }
                    tr.Commit();
                    return layerId;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// The id of the named layer, or ObjectId.Null when the drawing has no such layer.
        /// </summary>
        public static ObjectId GetLayerIdFromName(string layerName)
        {
            Database db = ActiveDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                ObjectId layerId = layerTable.Has(layerName) ? layerTable[layerName] : ObjectId.Null;
                tr.Commit();
                return layerId;
            }
        }

        /// <summary>
        /// Ids of the model space objects whose layer name starts with the prefix.
        /// </summary>
        public static ObjectIdCollection GetObjectsWithLayerPrefix(string layerPrefix)
        {
            Database db = ActiveDatabase;
            ObjectIdCollection found = new ObjectIdCollection();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                foreach (ObjectId id in modelSpace)
                {
                    Entity entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (entity.Layer.StartsWith(layerPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        found.Add(id);
                    }
                }
                tr.Commit();
            }
            return found;
        }

        /// <summary>
        /// Erases the model space objects whose layer name starts with the prefix; true when any was erased.
        /// </summary>
        public static bool DeleteObjectsWithLayerPrefix(string layerPrefix)
        {
            ObjectIdCollection ids = GetObjectsWithLayerPrefix(layerPrefix);
            Database db = ActiveDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
                }
                tr.Commit();
            }
            return ids.Count > 0;
        }

        /// <summary>
        /// The vertices of a polyline at its elevation.
        /// </summary>
        public static List<Point3d> GetPolyLinePoints(ObjectId polylineId)
        {
            List<Point3d> points = new List<Point3d>();
            using (Transaction tr = polylineId.Database.TransactionManager.StartTransaction())
            {
                Polyline polyline = (Polyline)tr.GetObject(polylineId, OpenMode.ForRead);
                for (int i = 0; i < polyline.NumberOfVertices; i++)
                {
                    points.Add(polyline.GetPoint3dAt(i));
                }
                tr.Commit();
            }
            return points;
        }

        /// <summary>
        /// The vertices of a 3D polyline.
        /// </summary>
        public static List<Point3d> GetPolyLine3dPoints(ObjectId polylineId)
        {
            List<Point3d> points = new List<Point3d>();
            using (Transaction tr = polylineId.Database.TransactionManager.StartTransaction())
            {
                Polyline3d polyline = (Polyline3d)tr.GetObject(polylineId, OpenMode.ForRead);
                foreach (ObjectId vertexId in polyline)
                {
                    PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(vertexId, OpenMode.ForRead);
                    points.Add(vertex.Position);
                }
                tr.Commit();
            }
            return points;
        }

        /// <summary>
        /// Whether the point lies inside the closed outline of the polyline, in plan (ray casting).
        /// </summary>
        public static bool IsPointInside(Point3d point, Polyline polyline)
        {
            bool inside = false;
            int count = polyline.NumberOfVertices;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                Point2d a = polyline.GetPoint2dAt(i);
                Point2d b = polyline.GetPoint2dAt(j);
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Removes from each polyline the segments that lie along a segment of a polyline earlier in the
        /// collection, so that no stretch is drawn twice. A polyline that loses segments is replaced by
        /// polylines of its remaining runs; one that loses all is erased. Returns the ids that remain.
        /// </summary>
        public static ObjectIdCollection RemovePolylineOverlappingSegments(ObjectIdCollection polylineIds)
        {
            ObjectIdCollection result = new ObjectIdCollection();
            Database db = ActiveDatabase;
            List<Tuple<Point3d, Point3d>> kept = new List<Tuple<Point3d, Point3d>>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in polylineIds)
                {
                    Polyline polyline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
                    if (polyline == null)
                    {
                        result.Add(id);
                        continue;
                    }
                    int segmentCount = polyline.Closed ? polyline.NumberOfVertices : polyline.NumberOfVertices - 1;
                    List<List<Point3d>> runs = new List<List<Point3d>>();
                    List<Point3d> run = null;
                    for (int i = 0; i < segmentCount; i++)
                    {
                        Point3d start = polyline.GetPoint3dAt(i);
                        Point3d end = polyline.GetPoint3dAt((i + 1) % polyline.NumberOfVertices);
                        if (kept.Any(k => LiesAlong(start, end, k.Item1, k.Item2)))
                        {
                            run = null;
                            continue;
                        }
                        if (run == null)
                        {
                            run = new List<Point3d> { start };
                            runs.Add(run);
                        }
                        run.Add(end);
                    }
                    for (int i = 0; i < segmentCount; i++)
                    {
                        kept.Add(Tuple.Create(polyline.GetPoint3dAt(i), polyline.GetPoint3dAt((i + 1) % polyline.NumberOfVertices)));
                    }
                    if (runs.Count == 1 && runs[0].Count == segmentCount + 1)
                    {
                        result.Add(id);
                        continue;
                    }
                    BlockTableRecord owner = (BlockTableRecord)tr.GetObject(polyline.OwnerId, OpenMode.ForWrite);
                    foreach (List<Point3d> points in runs)
                    {
                        Polyline part = new Polyline();
                        part.SetPropertiesFrom(polyline);
                        for (int i = 0; i < points.Count; i++)
                        {
                            part.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
                        }
                        part.Elevation = polyline.Elevation;
                        result.Add(owner.AppendEntity(part));
                        tr.AddNewlyCreatedDBObject(part, true);
                    }
                    polyline.UpgradeOpen();
                    polyline.Erase();
                }
                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// Whether segment a-b lies on segment c-d (collinear, both ends within it), in plan.
        /// </summary>
        private static bool LiesAlong(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            const double tolerance = 1e-6;
            LineSegment2d along = new LineSegment2d(new Point2d(c.X, c.Y), new Point2d(d.X, d.Y));
            return along.Length > tolerance &&
                along.GetDistanceTo(new Point2d(a.X, a.Y)) < tolerance &&
                along.GetDistanceTo(new Point2d(b.X, b.Y)) < tolerance;
        }

        /// <summary>
        /// Scales the Y coordinates of the polylines (and of the regions built from them) about the base point by
        /// the factor; X and Z stay.
        /// </summary>
        public static void ScalePolylinesInYAxis(ObjectIdCollection polylineIds, Point3d basePoint, double scaleFactor)
        {
            Database db = ActiveDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in polylineIds)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                    if (obj is Polyline polyline)
                    {
                        for (int i = 0; i < polyline.NumberOfVertices; i++)
                        {
                            Point2d p = polyline.GetPoint2dAt(i);
                            polyline.SetPointAt(i, new Point2d(p.X, basePoint.Y + (p.Y - basePoint.Y) * scaleFactor));
                        }
                    }
                    else if (obj is Polyline3d polyline3d)
                    {
                        foreach (ObjectId vertexId in polyline3d)
                        {
                            PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(vertexId, OpenMode.ForWrite);
                            Point3d p = vertex.Position;
                            vertex.Position = new Point3d(p.X, basePoint.Y + (p.Y - basePoint.Y) * scaleFactor, p.Z);
                        }
                    }
                    else if (obj is Region region)
                    {
                        // A region cannot be stretched in one direction: it is rebuilt from its scaled edges and
                        // the new region takes the old one's id.
                        DBObjectCollection edges = new DBObjectCollection();
                        region.Explode(edges);
                        foreach (DBObject edge in edges)
                        {
                            if (edge is Line line)
                            {
                                line.StartPoint = new Point3d(line.StartPoint.X, basePoint.Y + (line.StartPoint.Y - basePoint.Y) * scaleFactor, line.StartPoint.Z);
                                line.EndPoint = new Point3d(line.EndPoint.X, basePoint.Y + (line.EndPoint.Y - basePoint.Y) * scaleFactor, line.EndPoint.Z);
                            }
                        }
                        DBObjectCollection rebuilt = Region.CreateFromCurves(edges);
                        if (rebuilt.Count == 0)
                        {
                            continue;
                        }
                        Region scaled = (Region)rebuilt[0];
                        scaled.SetPropertiesFrom(region);
                        BlockTableRecord owner = (BlockTableRecord)tr.GetObject(region.OwnerId, OpenMode.ForWrite);
                        owner.AppendEntity(scaled);
                        tr.AddNewlyCreatedDBObject(scaled, true);
                        region.SwapIdWith(scaled.ObjectId, true, true);
                        region.Erase();
                    }
                }
                tr.Commit();
            }
        }
    }
}
