using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// The points where boundary polylines meet, joined by their segments. The regions are the
    /// areas these segments close off; stretches that close nothing off, such as profile ends past
    /// the frame, are left out. Crossings must already be vertices of both polylines.
    /// </summary>
    public class IntersectionPointCollection
    {
        private const double Tolerance = 1e-6;
        private readonly List<Point2d> points = new List<Point2d>();
        private readonly List<HashSet<int>> links = new List<HashSet<int>>();

        /// <summary>
        /// Adds the straight segments of each polyline of the active drawing; vertices closer than
        /// the tolerance become one point.
        /// </summary>
        public void AddPolylinesToModel(ObjectIdCollection polylineIds)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in polylineIds)
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline polyline)) continue;
                    int segments = polyline.Closed ? polyline.NumberOfVertices : polyline.NumberOfVertices - 1;
                    for (int i = 0; i < segments; i++)
                    {
                        int a = IndexOf(polyline.GetPoint2dAt(i));
                        int b = IndexOf(polyline.GetPoint2dAt((i + 1) % polyline.NumberOfVertices));
                        if (a == b) continue;
                        links[a].Add(b);
                        links[b].Add(a);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Adds one region to model space for each area closed off by the segments and returns
        /// their ids.
        /// </summary>
        public List<ObjectId> CreateRegionsFromModel()
        {
            // A point with one link ends a loose stretch; such points are dropped until none is left.
            bool dropped = true;
            while (dropped)
            {
                dropped = false;
                for (int i = 0; i < points.Count; i++)
                {
                    if (links[i].Count != 1) continue;
                    links[links[i].First()].Remove(i);
                    links[i].Clear();
                    dropped = true;
                }
            }

            var regionIds = new List<ObjectId>();
            var walked = new HashSet<(int, int)>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database), OpenMode.ForWrite);
                for (int start = 0; start < points.Count; start++)
                {
                    foreach (int second in links[start])
                    {
                        // Walks round the area on the left of each segment, turning as far left as
                        // possible at every point, until the first segment comes round again.
                        var loop = new List<Point2d>();
                        int from = start, to = second;
                        while (walked.Add((from, to)))
                        {
                            loop.Add(points[from]);
                            int next = NextLeft(from, to);
                            from = to;
                            to = next;
                        }
                        // Bounded areas are walked anticlockwise; the walk round the outside runs
                        // clockwise and has a negative area. A segment walked before gives no loop.
                        double area = 0;
                        for (int i = 0; i < loop.Count; i++)
                        {
                            Point2d p = loop[i], q = loop[(i + 1) % loop.Count];
                            area += p.X * q.Y - q.X * p.Y;
                        }
                        if (area / 2 <= Tolerance) continue;

                        var boundary = new Polyline();
                        foreach (Point2d p in loop)
                        {
                            boundary.AddVertexAt(boundary.NumberOfVertices, p, 0, 0, 0);
                        }
                        boundary.Closed = true;
                        foreach (DBObject region in Region.CreateFromCurves(new DBObjectCollection { boundary }))
                        {
                            regionIds.Add(modelSpace.AppendEntity((Entity)region));
                            tr.AddNewlyCreatedDBObject(region, true);
                        }
                    }
                }
                tr.Commit();
            }
            return regionIds;
        }

        private int IndexOf(Point2d point)
        {
            int index = points.FindIndex(p => p.GetDistanceTo(point) < Tolerance);
            if (index >= 0) return index;
            points.Add(point);
            links.Add(new HashSet<int>());
            return points.Count - 1;
        }

        /// <summary>
        /// The point linked to "to" that is reached by the smallest clockwise turn from the
        /// direction back to "from"; "from" itself only when nothing else is linked.
        /// </summary>
        private int NextLeft(int from, int to)
        {
            double back = Angle(points[to], points[from]);
            int best = from;
            double bestTurn = 2 * Math.PI;
            foreach (int candidate in links[to])
            {
                double turn = back - Angle(points[to], points[candidate]);
                while (turn <= 0) turn += 2 * Math.PI;
                if (turn < bestTurn)
                {
                    bestTurn = turn;
                    best = candidate;
                }
            }
            return best;
        }

        private static double Angle(Point2d from, Point2d to) => Math.Atan2(to.Y - from.Y, to.X - from.X);
    }
}
