/*
 * Creates the "Batch Create Alignments" palette. One GeoSticksViewModel is built and handed to a
 * GeoSticksUserControl, which is added as the palette's only visual. This class overrides no close
 * handling, so it does not dispose the view model.
 */
using LanleLin;
using System.Windows.Forms;
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace DaldaVel.GeoSticks
{
	/* CYVOTOR - Batch Create Alignments
	 */
	class GeoSticksPaletteSet : PaletteSetWithCloseEvent
	{
		GeoSticksViewModel viewModel;
		GeoSticksUserControl userControl;

		/// <summary>
		/// The fixed Guid identifies this palette set to AutoCAD and keeps it distinct from the
		/// others.
		/// </summary>
		public GeoSticksPaletteSet() : base("Batch Create Alignments", "CYVOTOR_BATCHCREATEALIGNMENTS", new Guid("{4C4995C8-C151-4DDF-8A55-35829D89C612}"))
		{
			this.Style = Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowAutoHideButton |
				Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowCloseButton |
				Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowPropertiesMenu;
			this.MinimumSize = new System.Drawing.Size(250, 150);
			if (this.viewModel == null)
			{
				this.viewModel = new GeoSticksViewModel();
			}
			if (this.userControl == null)
			{
				this.userControl = new GeoSticksUserControl(this.viewModel);
			}
			this.AddVisual("BatchCreateAlignments", this.userControl);
		}
	}
}
