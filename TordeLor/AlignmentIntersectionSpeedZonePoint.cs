/*
 * Holds a station, a speed and a comment string as one mutable record, filled through the
 * constructor or the public setters.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

public class AlignmentIntersectionSpeedZonePoint
{
	public double Station { get; set; }
	public double Speed { get; set; }
	public string Comments { get; set; }

	/// <summary>
	/// Stores the arguments unchanged, with no range or null checks, so a null comment or negative
	/// speed is kept as given.
	/// </summary>
	public AlignmentIntersectionSpeedZonePoint(double station, double speed, string comments)
	{
		this.Station = station;
		this.Speed = speed;
		this.Comments = comments;
	}
}
