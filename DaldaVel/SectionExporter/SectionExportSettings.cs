/*
 * Bindable settings for exporting one named section: selection, whether regions are exported, a
 * base point, an extent, vertical exaggeration, elevation datum and a status string. The two
 * constructors differ only in whether geometry is supplied, and both set ExportStatus to "Not
 * Exported". Every setter raises PropertyChanged even when the value does not change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace DaldaVel.SectionExporter
{
	public class SectionExportSettings : ObservableObject
	{
		private string exportName;
		private bool isSelected;
		/// <summary>
		/// Both constructors overwrite this true default with their exportRegions argument.
		/// </summary>
		private bool exportRegions = true;
		private Point3d basePoint;
		private Extents3d exportExtent;
		/// <summary>
		/// Stays 1 when the short constructor is used, since only the long constructor assigns it.
		/// </summary>
		private double verticalExag = 1;
		private double elevationDatum;
		private string exportStatus = "Not Exported";

		/// <summary>
		/// Leaves BasePoint and ExportExtent at their struct defaults, VerticalExag at 1 and
		/// ElevationDatum at 0.
		/// </summary>
		public SectionExportSettings(string exportName_, bool isSelected_, bool exportRegions_)
		{
			this.ExportName = exportName_;
			this.IsSelected = isSelected_;
			this.ExportRegions = exportRegions_;
			this.ExportStatus = "Not Exported";
		}

		public SectionExportSettings(string exportName_, bool isSelected_, bool exportRegions_, Point3d basePoint_, Extents3d exportExtent,
			double verticalExag_, double elevationDatum_)
		{
			this.ExportName = exportName_;
			this.IsSelected = isSelected_;
			this.ExportRegions = exportRegions_;
			this.BasePoint = basePoint_;
			this.ExportExtent = exportExtent;
			this.VerticalExag = verticalExag_;
			this.ElevationDatum = elevationDatum_;
			this.ExportStatus = "Not Exported";
		}

		// Properties
		public string ExportName
		{
			get => exportName;
			set { exportName = value; OnPropertyChanged(nameof(ExportName)); }
		}

		public bool IsSelected
		{
			get => isSelected;
			set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
		}

		public bool ExportRegions
		{
			get => exportRegions;
			set { exportRegions = value; OnPropertyChanged(nameof(ExportRegions)); }
		}

		public Point3d BasePoint
		{
			get => basePoint;
			set { basePoint = value; OnPropertyChanged(nameof(BasePoint)); }
		}

		public Extents3d ExportExtent
		{
			get => exportExtent;
			set { exportExtent = value; OnPropertyChanged(nameof(ExportExtent)); }
		}

		public double VerticalExag
		{
			get => verticalExag;
			set { verticalExag = value; OnPropertyChanged(nameof(VerticalExag)); }
		}

		public double ElevationDatum
		{
			get => elevationDatum;
			set { elevationDatum = value; OnPropertyChanged(nameof(ElevationDatum)); }
		}

		public string ExportStatus
		{
			get => exportStatus;
			set { exportStatus = value; OnPropertyChanged(nameof(ExportStatus)); }
		}
	}
}
