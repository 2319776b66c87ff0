/*
 * Creates the AI Renamer palette, which hosts one control bound to a view model built in the
 * constructor. Closing the palette disposes that view model if a drawing is still active.
 */
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.AIRenamer
{
    /// <summary>
    /// AutoCAD PaletteSet for AI Renamer
    /// </summary>
    internal class AIRenamerPaletteSet : PaletteSetWithCloseEvent
    {
        private AIRenamerUserControl userControl;
        private AIRenamerViewModel viewModel;

        public AIRenamerPaletteSet()
            : base("AI Renamer", "CYVOTOR_AIRENAMER", new Guid("{478D56FA-9212-4FE9-8A07-B855DB0545E6}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton;

            MinimumSize = new System.Drawing.Size(400, 400);

            // The view model is built before the control because the control takes it as its data
            // context.
            viewModel = new AIRenamerViewModel();
            userControl = new AIRenamerUserControl(viewModel);

            AddVisual("AI Renamer", userControl);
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
