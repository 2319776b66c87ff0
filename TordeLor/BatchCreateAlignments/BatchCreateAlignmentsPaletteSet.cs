using System;
using System.Text.Json;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows;
using TordeLor;
using Autodesk.AutoCAD.Runtime;

namespace TordeLor.BatchCreateAlignments
{
    /// <summary>
    /// Dockable palette that hosts the batch alignment grid, with its own view model.
    /// </summary>
    public class BatchCreateAlignmentsPaletteSet : PaletteSetWithCloseEvent
    {

        private BatchCreateAlignmentsUserControl userControl;
        private BatchCreateAlignmentsViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchCreateAlignmentsPaletteSet"/> class.
        /// Initializes components and window style.
        /// </summary>
        public BatchCreateAlignmentsPaletteSet() :
            base(
            "Batch Create Alignments",
            "CYVOTOR_BATCHCREATEALIGNMENTS",
            new Guid("4C4995C8-C151-4DDF-8A55-35829D89C612"))
        {
            // The wide minimum size leaves room for the many grid columns.
            Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;
            MinimumSize = new System.Drawing.Size(900, 300);

            // Create ViewModel if null
            if (viewModel == null)
                viewModel = new BatchCreateAlignmentsViewModel();

            // Create Window if null
            if (userControl == null)
                userControl = new BatchCreateAlignmentsUserControl(viewModel);


            // Add New User Control
            AddVisual("BatchCreateAlignments", userControl);

        }

        /// <summary>
        ///      Override of derived Close method.
        /// </summary>
        protected override void OnPaletteSetClosed()
        {

            // Checking if there is an open document.
            if (Application.DocumentManager.MdiActiveDocument != null)
            {
                // The view model is disposed only when a document is still open when the palette
                // closes.
                viewModel.Dispose();
            }
        }
    }
}
