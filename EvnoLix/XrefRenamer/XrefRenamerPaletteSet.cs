/*
 * AutoCAD palette set that hosts the xref renamer. The constructor sets the window style and
 * minimum size, creates the view model and a user control bound to it, and adds that control as
 * the palette's only visual. When the palette closes, the view model is disposed, but only while a
 * document is active.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Drawing;
using System;


namespace EvnoLix.XrefRenamer
{
    public class XrefRenamerPaletteSet : PaletteSetWithCloseEvent
    {
        XrefRenamerViewModel viewModel;
        XrefRenamerUserControl userControl;



        public XrefRenamerPaletteSet() : base("Xref Renamer Palette", "CYVOTOR_DWGXREFREPATHER", new Guid("{1E20F389-33C1-421F-81CB-B3D413E5B05D}"))
        {
            Style = Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowCloseButton
                | Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowAutoHideButton
                | Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowPropertiesMenu;
            MinimumSize = new Size(250, 150);


            // The fields are always null at this point in the constructor, so both objects are
            // always created here.
            if (viewModel is null) viewModel = new XrefRenamerViewModel();
            if (userControl is null) userControl = new XrefRenamerUserControl(viewModel);

            AddVisual("Xref Renamer Palette", userControl);

            


        }

        protected override void OnPaletteSetClosed()
        {
            // If no document is active when the palette closes, the view model is left undisposed.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
            {
                viewModel.Dispose();
            }

        }
    }


}
