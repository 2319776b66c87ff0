/*
 * Hosts the exporter's WPF control in an AutoCAD palette set. The constructor sets the title, a
 * fixed GUID, close and auto-hide buttons and an 800 by 400 minimum size, then creates one view
 * model and hands it to the user control. When the palette set is closed, the view model is
 * disposed, but only if a document is active at that moment.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// AutoCAD PaletteSet for Final Exporter
    /// </summary>
    internal class FinalExporterPaletteSet : PaletteSetWithCloseEvent
    {
        private FinalExporterUserControl userControl;
        private FinalExporterViewModel viewModel;

        public FinalExporterPaletteSet()
            : base("Final Exporter", "CYVOTOR_FINALEXPORTER", new Guid("{2CCBA0DA-F5D0-45E4-BB57-CB8C4BAF90C5}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton;

            MinimumSize = new System.Drawing.Size(800, 400);

            if (viewModel == null)
            {
                viewModel = new FinalExporterViewModel();
            }
            if (userControl == null)
            {
                userControl = new FinalExporterUserControl(viewModel);
            }

            AddVisual("FinalExporter", userControl);
        }

        protected override void OnPaletteSetClosed()
        {
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
