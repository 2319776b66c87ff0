/*
 * Shows the alignment batch-creation panel as an AutoCAD palette set. The constructor sets its
 * buttons and a 900 by 300 minimum size, creates one view model, hands it to the WPF user control
 * and adds that control as a palette named BatchCreateAlignments. Closing the palette set disposes
 * the view model.
 */
using Autodesk.AutoCAD.ApplicationServices;
using LanleLin;
using System;
using System.Drawing;

namespace DaldaVel.BatchCreateAlignments
{
    public class BatchCreateAlignmentsPaletteSet : PaletteSetWithCloseEvent
    {
        private BatchCreateAlignmentsUserControl userControl = null;
        private BatchCreateAlignmentsViewModel viewModel = null;
        public BatchCreateAlignmentsPaletteSet() : base("Batch Create Alignments", "CYVOTOR_BATCHCREATEALIGNMENTS", new System.Guid("{4C4995C8-C151-4DDF-8A55-35829D89C612}"))
        {
            this.Style = Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowAutoHideButton | Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowPropertiesMenu | Autodesk.AutoCAD.Windows.PaletteSetStyles.ShowCloseButton;
            this.MinimumSize = new Size(900, 300);

            if (viewModel == null) { viewModel = new BatchCreateAlignmentsViewModel(); }
            if (userControl == null) { userControl = new BatchCreateAlignmentsUserControl(viewModel); }

            AddVisual("BatchCreateAlignments", userControl);
        }

        protected override void OnPaletteSetClosed()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Disposal is skipped when no drawing is active, so Dispose is not called from this
            // close in that case.
            if (doc != null) { viewModel.Dispose(); }
        }
    }
}
