/*
 * Hosts the batch volume-surface editor in an AutoCAD palette set. The constructor builds one
 * BatchVolumesSurfacesViewModel, wraps it in a BatchVolumesSurfacesUserControl that binds to it,
 * and adds that control as the palette's single visual. The close override disposes that same view
 * model instance.
 */
using LanleLin;
using System.Windows.Forms;
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace DaldaVel.BatchVolumesSurfaces
{
	/* CYVOTOR - Batch Create Volumes
	 */
	class BatchVolumesSurfacesPaletteSet : PaletteSetWithCloseEvent
	{
		BatchVolumesSurfacesUserControl userControl;
		BatchVolumesSurfacesViewModel viewModel;

		/// <summary>
		/// The fixed Guid identifies this palette set to AutoCAD and keeps it distinct from the
		/// other palette sets.
		/// </summary>
		public BatchVolumesSurfacesPaletteSet() : base("Batch Create Volume Surfaces", "CYVOTOR_BATCHCREATEVOLUMESURFACES", new Guid("{256F523A-B0F3-4723-A7A7-8405172B3161}"))
		{
			this.Style = Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowAutoHideButton |
				Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowCloseButton |
				Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowPropertiesMenu;
			this.MinimumSize = new System.Drawing.Size(1200, 450);
			if (this.viewModel == null)
			{
				this.viewModel = new BatchVolumesSurfacesViewModel();
			}
			if (this.userControl == null)
			{
				this.userControl = new BatchVolumesSurfacesUserControl(this.viewModel);
			}
			this.AddVisual("BatchCreateVolumes", this.userControl);
		}

		protected override void OnPaletteSetClosed()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			if (doc != null)
			{
				// The view model is disposed only while an active document exists; with no
				// document open it is left as is.
				viewModel.Dispose();
			}
		}
	}
}
