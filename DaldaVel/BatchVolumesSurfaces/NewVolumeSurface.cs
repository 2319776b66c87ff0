/*
 * Holds one row of the batch volume-surface list: the base and comparison surfaces, name,
 * description, style and layer name that BatchCreateVolumes reads. Each setter stores the value
 * and raises PropertyChanged. This carries both grid edits and changes made by code, such as the
 * layer name set during creation, through to the view.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using LanleLin;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Forms;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil;

namespace DaldaVel.BatchVolumesSurfaces
{
	public class NewVolumeSurface : ObservableObject
	{
		// Private backing fields
		private SurfaceStatic baseSurface;
		private SurfaceStatic comparisonSurface;
		private string name;
		private string description;
		private SurfaceStyle surfaceStyle;
		private string layerName;

		/// <summary>
		/// Leaves every field null, which BatchCreateVolumes treats as an incomplete row and skips.
		/// </summary>
		public NewVolumeSurface() { }

		// Parameterized constructor
		public NewVolumeSurface(SurfaceStatic baseSurface_, SurfaceStatic comparisonSurface_,
			string name, string description, SurfaceStyle surfaceStyle, string layerName)
		{
			// Assigning through the properties raises a change notification for each value.
			this.BaseSurface = baseSurface_;
			this.ComparisonSurface = comparisonSurface_;
			this.Name = name;
			this.Description = description;
			this.SurfaceStyle = surfaceStyle;
			this.LayerName = layerName;
		}

		// Properties
		public SurfaceStatic BaseSurface
		{
			get => baseSurface;
			// PropertyChanged fires on every assignment, even when the value is unchanged.
			set { baseSurface = value; OnPropertyChanged(nameof(BaseSurface)); }
		}

		public SurfaceStatic ComparisonSurface
		{
			get => comparisonSurface;
			set { comparisonSurface = value; OnPropertyChanged(nameof(ComparisonSurface)); }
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

		public SurfaceStyle SurfaceStyle
		{
			get => surfaceStyle;
			set { surfaceStyle = value; OnPropertyChanged(nameof(SurfaceStyle)); }
		}

		public string LayerName
		{
			get => layerName;
			set { layerName = value; OnPropertyChanged(nameof(LayerName)); }
		}
	}
}
