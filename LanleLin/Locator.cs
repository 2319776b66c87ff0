using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using LanleLin;
using Acad=Autodesk.AutoCAD.ApplicationServices;
using Civ = Autodesk.Civil.DatabaseServices;
using Geom = Autodesk.AutoCAD.Geometry;

namespace LanleLin
{
//Resource Location - This needs to be defined in every assembly that calls C3Dresources
public class Locator
{
    public Locator() { }
    
    private string _path;

    /// <summary>
    /// Installs locator delegate
    /// </summary>
    /// <param name="path">Folder holding the C3Dresource file in the format:<br/><example code="cs">@"C:\temp"</example></param>
    public void InstallLocator(string path)
    {
        _path = path;
        // Hooks AssemblyResolve, so it runs only when an assembly lookup
        // fails; each call adds another handler.
        AppDomain.CurrentDomain.AssemblyResolve +=
          new ResolveEventHandler(AssemblyResolve);
    }

    /// <summary>
    /// AssemblyResolve function
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    /// <returns>Resolved Assembly</returns>
    private Assembly AssemblyResolve(
      object sender, ResolveEventArgs args)
    {
        // Assembly names carry version and culture after the first comma; only the simple name
        // before it is used.
        int i = args.Name.IndexOf(",");
        if (i > -1)
        {
            try
            {
                String name = args.Name.Substring(0, i);
                string fileName = string.Empty;
                // For example "Foo, Version=1.0" under a path of C:\temp resolves to
                // C:\temp\Foo.dll.
                fileName = _path + "\\" + name + ".dll";
                if (File.Exists(fileName))
                    return Assembly.LoadFrom(fileName);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }

        // Returning null lets the runtime keep looking or fail as it normally would.
        return null;
    }

    #region Helper Functions

    /// <summary>
    /// Calculates two points from the triangle vertices when the grades from the start point to all three vertices lie within the allowed grade range
    /// </summary>
    /// <param name="triangle">A TinSurfaceTriangle of a valid Tin, not a TinVolume</param>
    /// <param name="startPoint">Projected starting point for the desired grade</param>
    /// <param name="desiredGrade">The desired grade to an intersection point on the tin surface - based on grade from 'startpoint to 'intersectPoint' ( grade = (intersectPoint.Z - startPoint.Z) / startPoint.DistanceTo(intersection) )</param>
    /// <param name="gradeVariationPercentage">The grade variation percentage to nearest side of the investigation .01 - .99</param>
    /// <returns>Two points, or null if a vertex grade lies outside the allowed range</returns>
    public static Geom.Point3d[] CalculatePointsOnTriangleEdges(Civ.TinSurfaceTriangle triangle, Geom.Point3d startPoint, double desiredGrade, double gradeVariationPercentage)
    {
        // Calculate the maximum and minimum grades based on the variation percentage
        double maxGrade = desiredGrade + Math.Abs(desiredGrade * gradeVariationPercentage);
        // Abs keeps the band ordered for a negative grade: desired -0.05 at 0.10 gives min -0.055
        // and max -0.045.
        double minGrade = desiredGrade - Math.Abs(desiredGrade * gradeVariationPercentage);

        Geom.Point3d pt1 = triangle.Vertex1.Location;
        Geom.Point3d pt2 = triangle.Vertex2.Location;
        Geom.Point3d pt3 = triangle.Vertex3.Location;

        // A vertex at the same location as the start point divides by zero and gives an infinite
        // or NaN grade, which fails the range test.
        double grade1 = (pt1.Z - startPoint.Z) / startPoint.DistanceTo(pt1);
        double grade2 = (pt2.Z - startPoint.Z) / startPoint.DistanceTo(pt2);
        double grade3 = (pt3.Z - startPoint.Z) / startPoint.DistanceTo(pt3);

        // All three vertex grades must lie inside the band, otherwise null is returned.
        if (grade1 >= minGrade && grade1 <= maxGrade && grade2 >= minGrade && grade2 <= maxGrade && grade3 >= minGrade && grade3 <= maxGrade)
        {
            Geom.Point3d[] result = new Geom.Point3d[2];

            // The vertex whose grade is closest to the desired grade is left out; the other two
            // give the result points.
            if (Math.Abs(grade1 - desiredGrade) <= Math.Abs(grade2 - desiredGrade) && Math.Abs(grade1 - desiredGrade) <= Math.Abs(grade3 - desiredGrade))
            {
                // Scales each vector from the start point by desired over nearest grade, e.g. 0.05
                // / 0.04 gives a factor of 1.25.
                result[0] = startPoint + (pt2 - startPoint) * (desiredGrade / grade1);
                result[1] = startPoint + (pt3 - startPoint) * (desiredGrade / grade1);
            }
            else if (Math.Abs(grade2 - desiredGrade) <= Math.Abs(grade1 - desiredGrade) && Math.Abs(grade2 - desiredGrade) <= Math.Abs(grade3 - desiredGrade))
            {
                result[0] = startPoint + (pt1 - startPoint) * (desiredGrade / grade2);
                result[1] = startPoint + (pt3 - startPoint) * (desiredGrade / grade2);
            }
            else
            {
                result[0] = startPoint + (pt1 - startPoint) * (desiredGrade / grade3);
                result[1] = startPoint + (pt2 - startPoint) * (desiredGrade / grade3);
            }

            return result;
        }

        // If the vertex grades are not within the specified grades, return null
        return null;
    }

    #endregion

}
}
