/*
 * Models one tailings deposition run: spigot COGO points, grid spacing, grade, a base surface and
 * a deposition TIN surface with its style. RunDeposition checks that the inputs are usable,
 * obtains the deposition surface through GetDepositionSurface, and resets DepositionPoints to an
 * empty collection. GetDepositionSurface reuses a surface already held; otherwise it creates a TIN
 * surface in the active drawing under a document lock and transaction, then looks it up again
 * through C3Dobjects. Every property raises PropertyChanged on each set.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using LanleLin;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Forms;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil;
using System;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;

namespace DaldaVel.TailingsTool
{
	public class Deposition : ObservableObject
	{
		// Private backing fields
		private ObjectId objectId;
		private string name;
		private string description;
		private ObjectId analysisExtentPolylineId;
		private CogoPointCollection spigots;
		/// <summary>
		/// Spacing and grade both default to 1.0, so a fresh object passes RunDeposition's zero
		/// checks.
		/// </summary>
		private double depositionGridSpacing = 1.0;
		private double depositionGrade = 1.0;
		private SurfaceStatic baseSurface;
		private SurfaceStatic depositionSurface;
		private SurfaceStyle depositionSurfaceStyle;
		private Point3dCollection depositionPoints;
		private ObjectId depositionExtent;

		public Deposition() { }

		// Parameterized constructor
		public Deposition(ObjectId objectId, string name, string description, bool isSelected)
		{
			// Only ObjectId, Name and Description are set; every other input keeps its default.
			this.ObjectId = objectId;
			this.Name = name;
			this.Description = description;
		}

		// Properties
		public ObjectId ObjectId
		{
			get => objectId;
			set { objectId = value; OnPropertyChanged(nameof(ObjectId)); }
		}

		public string Name
		{
			get => name;
			set { name = value; OnPropertyChanged(nameof(Name)); }
		}

		public string Description
		{
			get => description;
			set { description = value; OnPropertyChanged(nameof(Description)); }
		}

		public ObjectId AnalysisExtentPolylineId
		{
			get => analysisExtentPolylineId;
			set { analysisExtentPolylineId = value; OnPropertyChanged(nameof(AnalysisExtentPolylineId)); }
		}

		public CogoPointCollection Spigots
		{
			get => spigots;
			set { spigots = value; OnPropertyChanged(nameof(Spigots)); }
		}

		public double DepositionGridSpacing
		{
			get => depositionGridSpacing;
			set { depositionGridSpacing = value; OnPropertyChanged(nameof(DepositionGridSpacing)); }
		}

		public double DepositionGrade
		{
			get => depositionGrade;
			set { depositionGrade = value; OnPropertyChanged(nameof(DepositionGrade)); }
		}

		public SurfaceStatic BaseSurface
		{
			get => baseSurface;
			set { baseSurface = value; OnPropertyChanged(nameof(BaseSurface)); }
		}

		public SurfaceStatic DepositionSurface
		{
			get => depositionSurface;
			set { depositionSurface = value; OnPropertyChanged(nameof(DepositionSurface)); }
		}

		public SurfaceStyle DepositionSurfaceStyle
		{
			get => depositionSurfaceStyle;
			set { depositionSurfaceStyle = value; OnPropertyChanged(nameof(DepositionSurfaceStyle)); }
		}

		public Point3dCollection DepositionPoints
		{
			get => depositionPoints;
			set { depositionPoints = value; OnPropertyChanged(nameof(DepositionPoints)); }
		}

		public ObjectId DepositionExtent
		{
			get => depositionExtent;
			set { depositionExtent = value; OnPropertyChanged(nameof(DepositionExtent)); }
		}

		public bool RunDeposition()
		{
			// Returns false with no side effects when the base surface is missing, spigots are
			// null or empty, or spacing or grade is exactly zero; negative values pass this check.
			if (BaseSurface == null || Spigots == null || Spigots.Count == 0 || DepositionGridSpacing == 0 || DepositionGrade == 0) return false;

			// Name becomes the surface name if a new surface has to be created.
			this.DepositionSurface = GetDepositionSurface(Name, Description);
			// Each successful run starts from an empty point collection, discarding points from an
			// earlier run.
			this.DepositionPoints = new Point3dCollection();
			return true;
		}

		public SurfaceStatic GetDepositionSurface(string surfaceName, string surfaceDescription)
		{
			// A surface already held is returned as is, so repeated runs do not create a second
			// surface.
			if (DepositionSurface != null) return DepositionSurface;
			SurfaceStatic depoSurface = null;
			ObjectId depoSurfaceObjectId = ObjectId.Null;
			CivilDocument civilDoc = CivilApplication.ActiveDocument;
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			// Writing to the drawing from a palette, outside a command, needs the document lock.
			// It is released after the transaction block ends.
			DocumentLock docLock = doc.LockDocument();
			using (Transaction trans = db.TransactionManager.StartTransaction())
			{
				try
				{
					// With no style chosen, the first surface style in the drawing is read and
					// kept on the object for later runs.
					if (DepositionSurfaceStyle == null) DepositionSurfaceStyle = trans.GetObject(civilDoc.Styles.SurfaceStyles[0], OpenMode.ForRead) as SurfaceStyle;
					depoSurfaceObjectId = TinSurface.Create(surfaceName, DepositionSurfaceStyle.ObjectId);
				}
				catch (System.Exception ex)
				{
					// A failure in the style lookup or in creation is shown in a message box;
					// depoSurfaceObjectId then stays Null, and the method returns null.
					MessageBox.Show(ex.Message);
				}
				// Commit runs whether or not creation succeeded.
				trans.Commit();

				if (depoSurfaceObjectId != ObjectId.Null)
				{
					// The new surface is found by matching its ObjectId in the list C3Dobjects
					// returns; if it is not there, the result stays null.
					depoSurface = C3Dobjects.GetSurfaces(true).Where(x => x.ObjectId == depoSurfaceObjectId).FirstOrDefault();
				}
			}
			docLock.Dispose();
			return depoSurface;
		}
	}
}
