using System;
using System.IO;
using System.Reflection;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// Loads referenced assemblies from a chosen folder and also holds a static grade calculation on
/// surface triangles.
/// </summary>
public class Locator
{
    string _path;

    public Locator()
    {

    }

    /// <summary>
    /// Each call adds one more resolve handler, and all of them read the same path field, so the
    /// last path given is the one used.
    /// </summary>
    public void InstallLocator(string path)
    {
        _path = path;
        System.AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(AssemblyResolve);
    }

    private System.Reflection.Assembly AssemblyResolve(object sender, System.ResolveEventArgs args)
    {
        // The requested name looks like "Name, Version=..., Culture=..."; the text before the
        // first comma is the file name to look for.
        int comma = args.Name.IndexOf(",");
        if (comma > -1)
        {
            try
            {
                string name = args.Name.Substring(0, comma);
                string fullPath = string.Empty;

                // For path C:\Plugins and name Foo, this gives C:\Plugins\Foo.dll.
                fullPath = _path + "\\" + name + ".dll";

                if (File.Exists(fullPath))
                {
                    return System.Reflection.Assembly.LoadFrom(fullPath);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // Ignore
            }
        }
        // Returning null lets the runtime go on with its normal resolution or report that the
        // assembly was not found.
        return null;
    }


    /// <summary>
    /// Accepts the triangle only when the grade from the start point to each vertex lies within the
    /// allowed band around the desired grade, and returns null otherwise.
    /// </summary>
    public static Point3d[] CalculatePointsOnTriangleEdges(Autodesk.Civil.DatabaseServices.TinSurfaceTriangle triangle, Point3d startPoint, double desiredGrade, double gradeVariationPercentage)
    {
        // Calculate minimum and maximum acceptable grades
        double maxGrade = desiredGrade + Math.Abs(desiredGrade * gradeVariationPercentage);
        // The variation is a fraction, so a desired grade of 0.05 with a variation of 0.2 gives
        // the range 0.04 to 0.06. A negative desired grade gets the same band, with min below
        // max.
        double minGrade = desiredGrade - Math.Abs(desiredGrade * gradeVariationPercentage);

        // Extract vertices from the triangle
        Point3d vertex1 = triangle.Vertex1.Location;
        Point3d vertex2 = triangle.Vertex2.Location;
        Point3d vertex3 = triangle.Vertex3.Location;

        // Calculate grades towards each vertex
        double grade1 = (vertex1.Z - startPoint.Z) / startPoint.DistanceTo(vertex1);
        // Grade here is the rise divided by the 3D distance, not the horizontal distance. A vertex
        // at the start point makes the distance zero and the grade not a number.
        double grade2 = (vertex2.Z - startPoint.Z) / startPoint.DistanceTo(vertex2);
        double grade3 = (vertex3.Z - startPoint.Z) / startPoint.DistanceTo(vertex3);

        // Check if all of the grades are within the min and max range
        if (grade1 >= minGrade && grade1 <= maxGrade && grade2 >= minGrade && grade2 <= maxGrade && grade3 >= minGrade && grade3 <= maxGrade)
        {
            // Array to hold the points on two edges
            Point3d[] points = new Point3d[2];

            // Determine which vertex grade is the closest to the desired grade and calculate the points
            if (Math.Abs(grade1 - desiredGrade) <= Math.Abs(grade2 - desiredGrade) && Math.Abs(grade1 - desiredGrade) <= Math.Abs(grade3 - desiredGrade))
            {
                // Grade towards Vertex1 is the closest
                points[0] = startPoint + (vertex2 - startPoint) * (desiredGrade / grade1);
                // Both points are scaled by the same ratio of desired grade to the best vertex
                // grade; a ratio of 1 puts them on the other two vertices.
                points[1] = startPoint + (vertex3 - startPoint) * (desiredGrade / grade1);
            }
            else if (Math.Abs(grade2 - desiredGrade) <= Math.Abs(grade1 - desiredGrade) && Math.Abs(grade2 - desiredGrade) <= Math.Abs(grade3 - desiredGrade))
            {
                // Grade towards Vertex2 is the closest
                points[0] = startPoint + (vertex1 - startPoint) * (desiredGrade / grade2);
                points[1] = startPoint + (vertex3 - startPoint) * (desiredGrade / grade2);
            }
            else
            {
                // Grade towards Vertex3 is the closest
                points[0] = startPoint + (vertex1 - startPoint) * (desiredGrade / grade3);
                points[1] = startPoint + (vertex2 - startPoint) * (desiredGrade / grade3);
            }

            return points;
        }
        else
        {
            // If the grades are not within grade variation, return null
            return null;
        }
    }
}
