using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using CYVOTORRoadwayDesigner.CogoPoints;
using TordeLor;

namespace LanleLin
{
    /// <summary>
    /// The base of the Civil 3D tool classes. The AutoCAD helpers come from ToolsAcad; this class adds
    /// the ones that need Civil 3D objects.
    /// </summary>
    public class Tools : ToolsAcad
    {
        /// <summary>
        /// Joins triangle edges into 3D polylines in the current space, chaining edges whose ends lie within the
        /// fuzz distance; the triangle-edge twin of JoinSegmentsToPolyline3DList.
        /// </summary>
        public static List<Polyline3d> JoinSegmentsToPolyline3D(List<CYVOTOR_TriangleEdge> edgeList, double fuzzDistance,
            ProgressMeter pm, Transaction tr, Database db)
        {
            List<CYVOTOR_LineSegment3d> segments = edgeList.Select(e => new CYVOTOR_LineSegment3d
            {
                StartPoint = e.StartPoint,
                EndPoint = e.EndPoint,
                MidPoint = e.MidPoint
            }).ToList();
            return JoinSegmentsToPolyline3DList(segments, fuzzDistance, pm, tr, db);
        }

        /// <summary>
        /// Asks for a point on the surface and returns it at the surface's elevation there; returns the default
        /// point when the user cancels or picks a point off the surface.
        /// </summary>
        public static Point3d PromptUserPointOnSurface(TinSurface surface)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointResult ppr = ed.GetPoint("\nPick a point on the surface: ");
            if (ppr.Status != PromptStatus.OK)
            {
                return default;
            }
            try
            {
                return new Point3d(ppr.Value.X, ppr.Value.Y, surface.FindElevationAtXY(ppr.Value.X, ppr.Value.Y));
            }
            catch (System.Exception)
            {
                ed.WriteMessage("\nThe point is not on the surface");
                return default;
            }
        }

        /// <summary>
        /// The triangle of the surface under a point (in plan).
        /// </summary>
        public static TinSurfaceTriangle GetSurfaceTriangleAtPoint(TinSurface surface, Point3d point)
        {
            return surface.FindTriangleAtXY(point.X, point.Y);
        }

        /// <summary>
        /// The region of the surface around a point: the triangles reached from the triangle under the point
        /// through shared edges whose normals are similar to its normal. Returns the region's boundary edges,
        /// tagged with the region id.
        /// </summary>
        public static List<CYVOTOR_LineSegment3d> FindSurfaceRegionByNormal(TinSurface surface, Point3d point, int regionId,
            double normalThreshold, double fuzzDistance, ProgressMeter pm, Editor ed, Database db)
        {
            // the triangles beside each edge, keyed by the edge's midpoint
            TinSurfaceTriangleCollection triangles = surface.Triangles;
            Dictionary<Point3d, List<TinSurfaceTriangle>> trianglesByEdge = new Dictionary<Point3d, List<TinSurfaceTriangle>>();
            foreach (TinSurfaceTriangle triangle in triangles)
            {
                foreach (CYVOTOR_LineSegment3d edge in TriangleEdges(triangle, regionId))
                {
                    if (!trianglesByEdge.TryGetValue(edge.MidPoint, out List<TinSurfaceTriangle> beside))
                    {
                        trianglesByEdge[edge.MidPoint] = beside = new List<TinSurfaceTriangle>();
                    }
                    beside.Add(triangle);
                }
            }

            Point3d seedCentroid = TriangleCentroid(GetSurfaceTriangleAtPoint(surface, point));
            TinSurfaceTriangle seed = triangles.First(t => TriangleCentroid(t) == seedCentroid);
            Vector3d seedNormal = TriangleNormal(seed);

            // an edge met twice lies between two triangles of the region, so only the boundary edges stay
            HashSet<TinSurfaceTriangle> region = new HashSet<TinSurfaceTriangle> { seed };
            Queue<TinSurfaceTriangle> queue = new Queue<TinSurfaceTriangle>(region);
            Dictionary<Point3d, CYVOTOR_LineSegment3d> boundary = new Dictionary<Point3d, CYVOTOR_LineSegment3d>();
            pm.SetLimit(triangles.Count);
            pm.Start("Finding Surface Region");
            while (queue.Count > 0)
            {
                pm.MeterProgress();
                TinSurfaceTriangle triangle = queue.Dequeue();
                foreach (CYVOTOR_LineSegment3d edge in TriangleEdges(triangle, regionId))
                {
                    if (!boundary.Remove(edge.MidPoint))
                    {
                        boundary.Add(edge.MidPoint, edge);
                    }
                    foreach (TinSurfaceTriangle neighbour in trianglesByEdge[edge.MidPoint])
                    {
                        if (!region.Contains(neighbour) && AreSurfaceNormalsSimilar(seedNormal, TriangleNormal(neighbour), normalThreshold))
                        {
                            region.Add(neighbour);
                            queue.Enqueue(neighbour);
                        }
                    }
                }
            }
            pm.Stop();

            ed.WriteMessage("\nRegion {0}: {1} triangles", regionId, region.Count);
            return boundary.Values.ToList();
        }

        /// <summary>
        /// The directions from a point on a triangle that run at the grade (in percent, negative downhill), and at
        /// the grade less and more the variation (in percent of the grade): two for each grade the triangle allows,
        /// one on each side of the fall line, each one unit long in plan. Null when the triangle allows none.
        /// </summary>
        public static IEnumerable<Vector3d> CalculateTriangleGradeDirections(TinSurfaceTriangle triangle, double grade,
            double variation, Point3d point)
        {
            // the uphill direction in plan; its length is the triangle's steepest grade (rise over run)
            Vector3d normal = TriangleNormal(triangle);
            Vector3d uphill = new Vector3d(-normal.X / normal.Z, -normal.Y / normal.Z, 0);
            List<Vector3d> directions = new List<Vector3d>();
            foreach (double g in new[] { grade * (1 - variation / 100), grade, grade * (1 + variation / 100) })
            {
                if (uphill.Length == 0 || Math.Abs(g / 100) > uphill.Length)
                {
                    continue;
                }
                double angle = Math.Acos(g / 100 / uphill.Length);
                Vector3d u = uphill.GetNormal();
                foreach (double a in new[] { angle, -angle })
                {
                    directions.Add(new Vector3d(u.X * Math.Cos(a) - u.Y * Math.Sin(a), u.X * Math.Sin(a) + u.Y * Math.Cos(a), g / 100));
                }
            }
            return directions.Count > 0 ? directions : null;
        }

        /// <summary>
        /// Asks the user to pick a Civil legend table; null when nothing is picked.
        /// </summary>
        public static LegendTable PickLegendTable(string prompt)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\n" + prompt + ": ");
            peo.SetRejectMessage("\nThe selected object is not a legend table.");
            peo.AddAllowedClass(typeof(LegendTable), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
            {
                return null;
            }
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                LegendTable table = (LegendTable)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                tr.Commit();
                return table;
            }
        }

        private static Vector3d TriangleNormal(TinSurfaceTriangle t)
        {
            return GetPointsNormal(t.Vertex1.Location, t.Vertex2.Location, t.Vertex3.Location);
        }

        private static Point3d TriangleCentroid(TinSurfaceTriangle t)
        {
            Point3d a = t.Vertex1.Location, b = t.Vertex2.Location, c = t.Vertex3.Location;
            return new Point3d((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
        }

        private static IEnumerable<CYVOTOR_LineSegment3d> TriangleEdges(TinSurfaceTriangle t, int regionId)
        {
            Point3d[] corners = { t.Vertex1.Location, t.Vertex2.Location, t.Vertex3.Location };
            for (int i = 0; i < 3; i++)
            {
                Point3d a = corners[i], b = corners[(i + 1) % 3];
                yield return new CYVOTOR_LineSegment3d
                {
                    StartPoint = a,
                    EndPoint = b,
                    MidPoint = new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2),
                    regionId = regionId
                };
            }
        }

        /// <summary>
        /// Whether the Civil 3D drawing is in imperial units: its drawing units setting is feet.
        /// </summary>
        public static bool DrawingImperialCheck()
        {
            return Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == Autodesk.Civil.Settings.DrawingUnitType.Feet;
        }
    }
}
