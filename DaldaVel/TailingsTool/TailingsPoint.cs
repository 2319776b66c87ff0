/*
 * Plain point record for tailings work, holding an Id, a 3D point and a double kept in
 * lengthFromSpigot. Unlike the bindable classes, it raises no change notifications.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace DaldaVel.TailingsTool
{
	public class TailingsPoint
	{
		// Private backing fields
		private int id;
		private Point3d tailsPoint;
		private double lengthFromSpigot;
		private Matrix3d connectionTests;

		public TailingsPoint() { }

		public TailingsPoint(Point3d point3d_, double name)
		{
			this.TailsPoint = point3d_;
			this.Name = name;
		}

		public int Id
		{
			get => id;
			set { id = value; }
		}

		public Point3d TailsPoint
		{
			get => tailsPoint;
			set { tailsPoint = value; }
		}

		public double Name
		{
			// Name reads and writes the lengthFromSpigot field, so the constructor's name argument
			// is stored there.
			get => lengthFromSpigot;
			set { lengthFromSpigot = value; }
		}
	}
}
