/*
 * Creates the "Tailings Tool" palette. The constructor builds one TailingsToolViewModel, passes it
 * to a TailingsToolUserControl that binds to it, and adds that control as the palette's visual. On
 * close the same view model is disposed, but only while an active document exists.
 */
using LanleLin;
using System.Windows.Forms;
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace DaldaVel.TailingsTool
{
    /* CYVOTOR - Tailings Tool
	 */
    class TailingsToolPaletteSet : PaletteSetWithCloseEvent
    {
	    TailingsToolUserControl userControl;
	    TailingsToolViewModel viewModel;

	    /// <summary>
	    /// The fixed Guid identifies this palette set to AutoCAD and keeps it distinct from the
	    /// other palette sets.
	    /// </summary>
	    public TailingsToolPaletteSet() : base("Tailings Tool", "CYVOTOR_TAILINGSTOOL", new Guid("{759977A4-482C-4F40-B8D0-820EBA002DB5}"))
	    {
		    this.Style = Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowAutoHideButton |
		    	Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowCloseButton |
		    	Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowPropertiesMenu;
		    this.MinimumSize = new System.Drawing.Size(250, 150);
		    if (this.viewModel == null)
		    {
			    this.viewModel = new TailingsToolViewModel();
		    }
		    if (this.userControl == null)
		    {
			    this.userControl = new TailingsToolUserControl(this.viewModel);
		    }
		    this.AddVisual("TailingsTool", this.userControl);
	    }

	    protected override void OnPaletteSetClosed()
	    {
		    Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
		    if (doc != null)
		    {
			    // With no active document open at close, the view model is not disposed.
			    viewModel.Dispose();
		    }
	    }
    }
}
