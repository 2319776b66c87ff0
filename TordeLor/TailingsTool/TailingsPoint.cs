/*
 * Holds one tailings grid point: its 3D position, an integer Id, and a double exposed as Name that
 * is stored in the lengthFromSpigot field.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ExcelDataReader;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.TailingsTool;

public class TailingsPoint
{
 public TailingsPoint() { }

    public TailingsPoint(Point3d point3d_, double name)
    {
        this.TailsPoint = point3d_;
        this.Name = name;

    }
    private Int32 id = 0;
    private Point3d tailsPoint = new Point3d();
    private double lengthFromSpigot = 0;
    private Matrix3d connectionTests;


    public Int32 Id
    {
        get { return id; }
        set { id = value; }
    }

    public Point3d TailsPoint
    {
        get { return tailsPoint; }
        set { tailsPoint = value; }
    }

    /// <summary>
    /// Name reads and writes lengthFromSpigot, so the constructor's name argument is kept in that
    /// field.
    /// </summary>
    public double Name
    {
        get { return lengthFromSpigot; }
        set { lengthFromSpigot = value; }

    }

}
