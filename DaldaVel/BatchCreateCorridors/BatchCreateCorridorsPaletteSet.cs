/*
 * Shows the corridor batch-creation panel as an AutoCAD palette set with a 1200 by 300 minimum
 * size, built around one view model that the WPF user control binds to and that is added as the
 * palette's only visual. Closing the palette set disposes the view model when a drawing is active.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using LanleLin;
using System;
using System.Drawing;

namespace DaldaVel.BatchCreateCorridors
{
    public class BatchCreateCorridorsPaletteSet : PaletteSetWithCloseEvent
    {
        private BatchCreateCorridorsUserControl userControl = null;
        private BatchCreateCorridorsViewModel viewModel = null;

        public BatchCreateCorridorsPaletteSet() : base("Batch Create Corridors", "CYVOTOR_BATCHCREATECORRIDORS", new System.Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A50}"))
        {
            this.Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowCloseButton;
            this.MinimumSize = new Size(1200, 300);

            // The fields start null, so these checks always create a new view model and control;
            // each palette set owns one pair.
            if (viewModel == null) { viewModel = new BatchCreateCorridorsViewModel(); }
            if (userControl == null) { userControl = new BatchCreateCorridorsUserControl(viewModel); }
            AddVisual("Batch Create Corridors", userControl);

        }

        protected override void OnPaletteSetClosed()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null) { viewModel.Dispose(); }
        }
    }
}
