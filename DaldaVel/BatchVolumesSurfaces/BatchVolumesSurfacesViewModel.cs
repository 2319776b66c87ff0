/*
 * Drives batch creation of Civil 3D TIN volume surfaces from a list of editable rows.
 * RefreshPalette reloads the drawing's surfaces and surface styles into bound collections, sets
 * CanCreateSurfaces from whether any surface exists, and seeds one row when the list is empty.
 * AddLine and RemoveLine edit the rows around SelectedSurfaceIndex. BatchCreateVolumes walks the
 * rows and creates one volume surface per complete row, each under its own document lock and
 * transaction. ResetVolumeSurfaces then clears the list back to one default row and reports the
 * count through StatusMessage.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using LanleLin;
using CommunityToolkit.Mvvm.Input;

namespace DaldaVel.BatchVolumesSurfaces
{
	// A ViewModel that Supports INotifyPropertyChanged for a group of fields
	public class BatchVolumesSurfacesViewModel : PaletteViewModel, IDisposable
	{
		/// <summary>
		/// Rows the user edits; each complete row becomes one volume surface when
		/// BatchCreateVolumes runs.
		/// </summary>
		private ObservableCollection<NewVolumeSurface> newVolumeSurfaces = new ObservableCollection<NewVolumeSurface>();
		private ObservableCollection<SurfaceStatic> surfaces = new ObservableCollection<SurfaceStatic>();
		private ObservableCollection<SurfaceStyle> surfaceStyles = new ObservableCollection<SurfaceStyle>();
		/// <summary>
		/// Read by AddLine as its gate; only RefreshPalette sets it, to true when at least one
		/// surface was found.
		/// </summary>
		private bool canCreateSurfaces = false;
		/// <summary>
		/// Row index from the view: AddLine inserts after it and RemoveLine deletes at it.
		/// </summary>
		private int selectedSurfaceIndex = 0;
		private string statusMessage = "Choose surface settings and then hit create!";
		/// <summary>
		/// Prefix and suffix wrap each row's Name to form the surface name; for example "VS-" +
		/// "Pit1" + "-EW" gives "VS-Pit1-EW".
		/// </summary>
		private string surfaceNamePrefix = "VS-";
		private string surfaceNameSuffix = "-EW";

		public ObservableCollection<NewVolumeSurface> NewVolumeSurfaces { get => newVolumeSurfaces; set => SetProperty(ref newVolumeSurfaces, value); }
		public ObservableCollection<SurfaceStatic> Surfaces { get => surfaces; set => SetProperty(ref surfaces, value); }
		public ObservableCollection<SurfaceStyle> SurfaceStyles { get => surfaceStyles; set => SetProperty(ref surfaceStyles, value); }
		public bool CanCreateSurfaces { get => canCreateSurfaces; set => SetProperty(ref canCreateSurfaces, value); }
		public int SelectedSurfaceIndex { get => selectedSurfaceIndex; set => SetProperty(ref selectedSurfaceIndex, value); }
		public string StatusMessage { get => statusMessage; set => SetProperty(ref statusMessage, value); }
		public string SurfaceNamePrefix { get => surfaceNamePrefix; set => SetProperty(ref surfaceNamePrefix, value); }
		public string SurfaceNameSuffix { get => surfaceNameSuffix; set => SetProperty(ref surfaceNameSuffix, value); }
		
		public override void RefreshPalette()
		{
			if (this.surfaces == null)
			{
				// A null collection is replaced by a new one built from the query; otherwise the
				// existing instance is cleared and refilled, so views bound to it keep the same
				// object.
				this.surfaces = new ObservableCollection<SurfaceStatic>(C3Dobjects.GetSurfaces(true));
			}
			else
			{
				this.surfaces.Clear();
				foreach (SurfaceStatic surface_ in C3Dobjects.GetSurfaces(true))
				{
					this.surfaces.Add(surface_);
				}
			}
			// Only enable volume surface creation if there are any surfaces
			if (this.surfaces.Count > 0)
			{
				this.CanCreateSurfaces = true;
			}
			else
			{
				this.CanCreateSurfaces = false;
			}

			if (this.SurfaceStyles == null)
			{
				this.SurfaceStyles = new ObservableCollection<SurfaceStyle>(C3Dobjects.GetSurfaceStyles());
			}
			else
			{
				this.SurfaceStyles.Clear();
				foreach (SurfaceStyle surfaceStyle_ in C3Dobjects.GetSurfaceStyles())
				{
					this.SurfaceStyles.Add(surfaceStyle_);
				}
			}

			// A row is only seeded when surfaces exist, because AddLine reads Surfaces[0]. An
			// existing non-empty row list is kept across refreshes.
			if (this.canCreateSurfaces)
			{
				if (this.NewVolumeSurfaces == null) { this.NewVolumeSurfaces = new ObservableCollection<NewVolumeSurface>(); }
				if (NewVolumeSurfaces.Count < 1)
				{
					AddLine();
				}
			}
		}
		
		/// <summary>
		/// Each read of this property builds a new RelayCommand wrapping the method.
		/// </summary>
		public RelayCommand BatchCreateVolumesCommand => new RelayCommand(BatchCreateVolumes);
		internal void BatchCreateVolumes()
		{
			Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			// Create our objects
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument civilDoc = CivilApplication.ActiveDocument;
			Database db = doc.Database;
			int surfacesCreated = 0;
			this.StatusMessage = "Creating Volume Surfaces";
			foreach (NewVolumeSurface newVolumeSurface in this.newVolumeSurfaces)
			{
				// Rows missing a name, style, base surface or comparison surface are skipped
				// silently and are not counted.
				if (newVolumeSurface.Name == null) continue;
				if (newVolumeSurface.SurfaceStyle == null) continue;
				if (newVolumeSurface.BaseSurface == null) continue;
				if (newVolumeSurface.ComparisonSurface == null) continue;
				string volumeSurfaceName = this.surfaceNamePrefix + newVolumeSurface.Name + this.surfaceNameSuffix;
				// Layer Parsing
				newVolumeSurface.LayerName = C3Dsettings.GetC3DobjectLayerFormat(Autodesk.Civil.Settings.SettingsObjectLayerType.VolumeSurface, volumeSurfaceName);
				ObjectId layerObjectId = AcadTools.CreateLayer(newVolumeSurface.LayerName, 7);

				// A lock is taken for each row around the write and released in the finally block,
				// even when the transaction throws.
				DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
				try
				{
				using (Transaction docTrans = db.TransactionManager.StartTransaction())
				{
					try
					{
						// Create adds the surface to the drawing. Opening it for write in the same
						// transaction lets the description and layer be set before Commit.
						ObjectId volumeSurfaceObjectId = TinVolumeSurface.Create(volumeSurfaceName, newVolumeSurface.BaseSurface.ObjectId, newVolumeSurface.ComparisonSurface.ObjectId, newVolumeSurface.SurfaceStyle.ObjectId);
						Autodesk.Civil.DatabaseServices.TinVolumeSurface volumeSurface = docTrans.GetObject(volumeSurfaceObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.TinVolumeSurface;
						volumeSurface.Description = newVolumeSurface.Description;
						volumeSurface.LayerId = layerObjectId;
						docTrans.Commit();
						// The counter rises only after Commit returns, so the reported total
						// excludes rows that threw.
						surfacesCreated++;
					}
					catch (Autodesk.AutoCAD.Runtime.Exception ex)
					{
						// An AutoCAD runtime error on one row is written to the command line, and
						// the loop moves on to the next row; that row's transaction ends without
						// Commit.
						ed.WriteMessage("\n Exception message :" + ex.Message);
					}
				}
				}
				finally
				{
					docLock.Dispose();
				}
			}
			// Runs after all rows, so the row list is reset even when some rows were skipped or
			// failed.
			ResetVolumeSurfaces($"{surfacesCreated.ToString()} volume surfaces created");
		}

		/// <summary>
		/// With surfaces present this leaves exactly one default row. Without surfaces it leaves an
		/// empty list, and newMessage replaces the missing-surface message that AddLine set.
		/// </summary>
		public void ResetVolumeSurfaces(string newMessage = "Choose Surfaces and settings then hit create!")
		{
			if (this.NewVolumeSurfaces == null) { this.NewVolumeSurfaces = new ObservableCollection<NewVolumeSurface>(); }
			this.NewVolumeSurfaces.Clear();
			this.AddLine();
			this.StatusMessage = newMessage;
		}

		public RelayCommand RemoveLineCommand => new RelayCommand(RemoveLine);
		public void RemoveLine()
		{
			// At least one row is always kept: with one or zero rows the call does nothing.
			if (NewVolumeSurfaces.Count <= 1)
			{
				// Don't delete if there is only one line the user would have to manually add back if they wanted one
				// Or if they are just not selecting anything
			}
			else
			{
				// An out-of-range index, such as a negative one, leaves the list unchanged.
				if (SelectedSurfaceIndex < 0 || SelectedSurfaceIndex >= NewVolumeSurfaces.Count)
				{
					// No valid line is selected, so there is nothing to remove
				}
				else
				{
					NewVolumeSurfaces.RemoveAt(this.SelectedSurfaceIndex);
				}
			}
		}

		public RelayCommand AddLineCommand => new RelayCommand(AddLine);
		public void AddLine()
		{
			// Returns before Surfaces[0] is read, which would fail on an empty list.
			if (!this.CanCreateSurfaces)
			{
				this.StatusMessage = "Missing Surfaces need to create Volume Surfaces";
				return;
			}
			if (NewVolumeSurfaces == null) { NewVolumeSurfaces = new ObservableCollection<NewVolumeSurface>(); }
			// A new row defaults to the first surface as both base and comparison and to the first
			// surface style, with placeholder name, description and layer name.
			NewVolumeSurface newVolumeSurface = new NewVolumeSurface(this.Surfaces[0], this.Surfaces[0], "SurfaceName", "Desc", this.SurfaceStyles[0], "LayerName");
			// Inserts after the selected row when the index is inside the list and not 0; an index
			// of 0, or one at or past the end, appends. For example, with 3 rows index 1 puts the
			// new row at position 2, while index 0 puts it at position 3.
			if ((SelectedSurfaceIndex < NewVolumeSurfaces.Count) && (SelectedSurfaceIndex != 0))
			{
				this.NewVolumeSurfaces.Insert(SelectedSurfaceIndex + 1, newVolumeSurface);
			}
			else
			{
				this.NewVolumeSurfaces.Add(newVolumeSurface);
			}
		}

		/// <summary>
		/// An explicit implementation cannot call itself by simple name, so this call reaches a
		/// Dispose declared outside this class.
		/// </summary>
		void IDisposable.Dispose() => Dispose();
	}
}
