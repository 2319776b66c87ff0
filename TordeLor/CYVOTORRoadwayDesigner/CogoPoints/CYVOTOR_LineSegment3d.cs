using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace CYVOTORRoadwayDesigner.CogoPoints
{
	/// <summary>
	/// Describes one 3D line segment. MidPoint is stored separately and is never derived here from
	/// StartPoint and EndPoint, so callers must keep it consistent.
	/// </summary>
	public class CYVOTOR_LineSegment3d
	{
		public Point3d StartPoint { get; set; }
		public Point3d EndPoint { get; set; }
		//  I need more information about the line so I can reference it when an intersection crosses.
		public Point3d MidPoint { get; set; }
		/// <summary>
		/// Default ObjectId means no source polyline was assigned.
		/// </summary>
		public ObjectId sourcePolyline { get; set; }    // The ObjectId of the polyline that this line segment belongs to.
		public int regionId { get; set; }
	}
}
