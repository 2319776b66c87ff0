/*
 * Static geometry helpers for Civil 3D: the lowest and highest TIN surface elevation inside a
 * polyline, the mapping of a station and elevation onto profile view drawing coordinates, and the
 * intersection of two 2D lines. The extraction code calls the coordinate mapping to place every
 * vertex it builds. The elevation helper reads the surface in its own transaction on the active
 * document's database, and reports an ArgumentException on the command line instead of throwing
 * it.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace LanleLin
{
    public class C3Dcalc
    {


        public static Tuple<double, double> GetSurfaceMinMaxElevationsInPolyline(TinSurface tinSurface, Polyline polyline)
        {
            Document activeDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Database db = activeDocument.Database;
            Editor thisEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            ObjectIdCollection polyIdCol = new ObjectIdCollection();
            polyIdCol.Add(polyline.ObjectId);

            // These are sentinels. If no vertex lies inside, the returned minimum stays 9999999
            // and the maximum falls back to the polyline elevation.
            double elevMin = 9999999;
            double elevMax = -9999999;

            double polylineElevation = polyline.Elevation;

            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                TinSurface surface = tr.GetObject(tinSurface.ObjectId, OpenMode.ForRead) as TinSurface;

                try
                {
                    //get sufrace vertices inside polyline
                    TinSurfaceVertex[] vertices = surface.GetVerticesInsidePolylines(polyIdCol);

                    //get the highest and lowest elevation inside the polyline
                    foreach (TinSurfaceVertex vertice in vertices)
                    {
                        if (vertice.Location.Z < elevMin)
                        {
                            elevMin = vertice.Location.Z;
                        }
                        if (vertice.Location.Z > elevMax)
                        {
                            elevMax = vertice.Location.Z;
                        }
                    }
                }
                catch (System.ArgumentException e)
                {
                    thisEditor.WriteMessage("All or part of the surface is outside the polyline, please select a polyline that is completlely on the surface " + e.Message);
                }

                //if there is a polyline inside the area that is higher than the surface, the polyline is the new max elevation
                if (polylineElevation > elevMax)
                {
                    // Only the maximum is raised this way. For example, vertices at 10 to 12 with
                    // a polyline elevation of 15 give (10, 15).
                    elevMax = polylineElevation;
                }
            }

            return new Tuple<double, double>(elevMin, elevMax);
        }

        public static Point2d StationElevationToProfileViewCoordinate(ProfileViewStatic profileView, double Chainage, double Elevation)
        {
            //locals
            double X = profileView.BasePoint.X + Chainage;
            // X adds the chainage unscaled, while Y is exaggerated. For example, with base Y 100,
            // ElevationMin 50 and VerticalExag 10, an elevation of 55 maps to Y = 100 + 5 * 10 =
            // 150.
            double Y = profileView.BasePoint.Y + ((Elevation - profileView.ElevationMin) * profileView.VerticalExag);

            //return value
            return new Point2d(X, Y);
        }

        public static Point2d FindIntersectionOf2DLines(LineSegment2d line1, LineSegment2d line2)
        {
            //locals
            Point2d v11 = line1.StartPoint;
            Point2d v12 = line1.EndPoint;
            Point2d v21 = line2.StartPoint;
            Point2d v22 = line2.EndPoint;

            //Calculate the equation of line 1
            double a1 = v12.Y - v11.Y;
            double b1 = v11.X - v12.X;
            // Each line is held as a*x + b*y = c through its two points.
            double c1 = a1 * v11.X + b1 * v11.Y;
            //Calculate the equation of line 2
            double a2 = v22.Y - v21.Y;
            double b2 = v21.X - v22.X;
            double c2 = a2 * v21.X + b2 * v21.Y;

            //Calculate the lines determinant
            double determinant = a1 * b2 - a2 * b1;

            // An exact zero test catches parallel or collinear lines, which return the point
            // (-999, -999); callers must check for it.
            if (determinant == 0)
            {
                //The lines are parallel
                return new Point2d(-999, -999);
            }
            else
            {
                //Find the point of intersection
                double x = (b2 * c1 - b1 * c2) / determinant;
                // This is Cramer's rule on infinite lines, so the point may lie outside both
                // segments. For example, (0,0)-(2,2) and (0,2)-(2,0) give a determinant of -8 and
                // the point (1, 1).
                double y = (a1 * c2 - a2 * c1) / determinant;
                return new Point2d(x, y);
            }
        }   
    }
}
