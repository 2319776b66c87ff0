using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using static Autodesk.Civil.ApplicationServices.CivilApplication;

public class C3Dcalc
{

    /// <summary>
    /// Returns (min, max) ground level of the surface vertices inside the polyline. If no vertex
    /// falls inside, or the vertex query throws, min stays at 9999999 and max at -9999999. In that
    /// case max is then lifted to the polyline's own elevation.
    /// </summary>
    public static Tuple<double, double> GetSurfaceMinMaxElevationsInPolyline(TinSurface tinSurface, Polyline polyline)
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database adb = doc.Database;
        Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        // GetVerticesInsidePolylines takes a collection, so the single outline is wrapped in one.
        ObjectIdCollection polyLinesCollection = new ObjectIdCollection();
        polyLinesCollection.Add(polyline.ObjectId);


        /*** get min max levels of the surface in the boundary ***/
        double minElevation = 9999999;
        double maxElevation = -9999999;
        double minPolylineElevation = polyline.Elevation;

        // The surface is reopened inside this transaction so its vertices are read through an
        // object the transaction owns.
        using (Transaction tr = adb.TransactionManager.StartTransaction())
        {
            TinSurface cTinSurface = tr.GetObject(tinSurface.ObjectId, OpenMode.ForRead) as TinSurface;

            // get vertices inside catchment polyline
            try
            {
                TinSurfaceVertexCollection vertexList = cTinSurface.GetVerticesInsidePolylines(polyLinesCollection);
                foreach (TinSurfaceVertex cVertex in vertexList)
                {
                    if (cVertex.Location.Z < minElevation)
                        minElevation = cVertex.Location.Z;
                    if (cVertex.Location.Z > maxElevation)
                        maxElevation = cVertex.Location.Z;
                }
            }
            catch (ArgumentException e)
            {
                // A failed query is only reported. Execution carries on with the sentinel values,
                // so callers must check for them.
                ed.WriteMessage("All or part of the surface is outside the polyline, please select a polyline that is completlely on the surface " + e.Message);

            }
            // check if filter polyline has higher levels than surface, if so, then use filter polyline levels to draw
            if (minPolylineElevation > maxElevation)
                maxElevation = minPolylineElevation;
        }

        return new Tuple<double, double>(minElevation, maxElevation);
    }

    /// <summary>
    /// Horizontal scale is 1:1 with station. Only the vertical axis is exaggerated, measured up
    /// from the view's minimum elevation. Example: base point (100, 200), ElevationMin 50,
    /// VerticalExag 10, station 30, elevation 52 gives (130, 220).
    /// </summary>
    public static Point2d StationElevationToProfileViewCoordinate(ProfileViewStatic profileView, double Chainage, double Elevation)
    {
        // converts from the station and elevation of the profile view to the coordinates the drawn polyline is at


        double coordX, coordY;

        coordX = profileView.BasePoint.X + Chainage;
        coordY = profileView.BasePoint.Y + ((Elevation - profileView.ElevationMin) * profileView.VerticalExag);

        return new Point2d(coordX, coordY);
    }

    /// <summary>
    /// Intersects the infinite lines through both segments, not the segments themselves, so the
    /// point may lie outside either segment. Example: (0,0)-(1,1) and (0,1)-(1,0) give A1=1, B1=-1,
    /// C1=0 and A2=-1, B2=-1, C2=-1. That makes det=-2 and the result (0.5, 0.5).
    /// </summary>
    public static Point2d FindIntersectionOf2DLines(LineSegment2d line1, LineSegment2d line2)
    {
        Point2d l1p1 = line1.StartPoint;
        Point2d l1p2 = line1.EndPoint;
        Point2d l2p1 = line2.StartPoint;
        Point2d l2p2 = line2.EndPoint;

        // Calculate the differences
        double A1 = l1p2.Y - l1p1.Y;
        double B1 = l1p1.X - l1p2.X;
        double C1 = A1 * l1p1.X + B1 * l1p1.Y;

        double A2 = l2p2.Y - l2p1.Y;
        double B2 = l2p1.X - l2p2.X;
        double C2 = A2 * l2p1.X + B2 * l2p1.Y;

        double det = A1 * B2 - A2 * B1;
        // An exact zero test only, so nearly parallel lines still divide and can give very large
        // coordinates. Callers must treat (-999, -999) as "no intersection", even though that is
        // also a valid coordinate.
        if (det == 0)
        {
            // Lines are parallel, no intersection point can be found
            return new Point2d(-999, -999);
        }
        else
        {
            double x = (B2 * C1 - B1 * C2) / det;
            double y = (A1 * C2 - A2 * C1) / det;
            return new Point2d(x, y);
        }
    }

    /// <summary>
    /// The 3D length of a 3D polyline: the sum of the distances between its vertices in order, and
    /// from the last back to the first when it is closed.
    /// </summary>
    public static double Get3DPolylineLength(Polyline3d polyline)
    {
        Point3dCollection vertices = new Point3dCollection();
        foreach (ObjectId vertexId in polyline)
        {
            PolylineVertex3d vertex = (PolylineVertex3d)vertexId.GetObject(OpenMode.ForRead);
            vertices.Add(vertex.Position);
        }

        double length = 0;
        for (int i = 1; i < vertices.Count; i++)
        {
            length += vertices[i - 1].DistanceTo(vertices[i]);
        }
        if (polyline.Closed && vertices.Count > 1)
        {
            length += vertices[vertices.Count - 1].DistanceTo(vertices[0]);
        }
        return length;
    }
}
