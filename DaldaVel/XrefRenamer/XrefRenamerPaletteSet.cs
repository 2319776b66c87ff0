/*
 * Hosts the xref-renaming WPF control in an AutoCAD palette set that shows properties-menu,
 * auto-hide and close buttons. The constructor builds one view model, hands it to the user control
 * as its data source, and adds the control as the palette's only visual. When the palette closes,
 * the view model is disposed, but only while a document is active.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using LanleLin;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DaldaVel.XrefRenamer
{
    public class XrefRenamerPaletteSet : PaletteSetWithCloseEvent
    {
        private XrefRenamerViewModel viewModel = null;
        private XrefRenamerUserControl userControl = null;

        public XrefRenamerPaletteSet()
            : base("Xref Renamer Palette", "CYVOTOR_DWGXREFREPATHER", new Guid("{1E20F389-33C1-421F-81CB-B3D413E5B05D}"))
        {
            this.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton |
                 PaletteSetStyles.ShowCloseButton;

            // Set the minimum size of the palette set
            this.MinimumSize = new Size(250, 150);

            // Ensure view and viewmodel are only created once per instance
            if (viewModel is null)
            {
                viewModel = new XrefRenamerViewModel();
            }

            if (userControl is null)
            {
                userControl = new XrefRenamerUserControl(viewModel);
            }

            AddVisual("Xref Renamer Palette", userControl);
        }

        protected override void OnPaletteSetClosed()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // With no active document at close, the view model is left undisposed.
            if (doc != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
