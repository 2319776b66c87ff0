/*
 * Builds the Xref Renamer palette. The constructor sets the window style and minimum size, creates
 * the view model and a WPF control bound to it, and adds that control as the palette's single
 * visual. When the palette closes, the view model is disposed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.XrefRenamer
{
    public class XrefRenamerPaletteSet : PaletteSetWithCloseEvent
    {

        private XrefRenamerViewModel viewModel;
        private XrefRenamerUserControl userControl;

        public XrefRenamerPaletteSet() : base("Xref Renamer Palette", "CYVOTOR_DWGXREFREPATHER", new Guid("{1E20F389-33C1-421F-81CB-B3D413E5B05D}"))
        {

            //Style			
            Style = (PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton);
            //Minimum size			
            MinimumSize = new System.Drawing.Size(250, 150);
            //Instantiate view model			
            if (viewModel == null)
                viewModel = new XrefRenamerViewModel();
            //Instantiate user control and set data context			
            if (userControl == null)
                userControl = new XrefRenamerUserControl(viewModel);

            //Add user control to pallete

            AddVisual("Xref Renamer Palette", userControl);
        }

        protected override void OnPaletteSetClosed()
        {
            // Disposal is skipped when no document is active, so in that case the view model is
            // left undisposed.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
            {
                viewModel.Dispose();
            }
        }

    }
}
