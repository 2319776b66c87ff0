/*
 * Creates the Drawing Standardizer palette and its single view model, and adds six tab controls
 * that all bind to that view model.
 */
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// AutoCAD PaletteSet for the Drawing Standardizer: one tab per step, all sharing one view model.
    /// </summary>
    internal class DrawingStandardizerPaletteSet : PaletteSetWithCloseEvent
    {
        private DrawingStandardizerViewModel viewModel;

        public DrawingStandardizerPaletteSet()
            : base("Drawing Standardizer", "CYVOTOR_DWGSTANDARDIZER", new Guid("{C6A5D7C8-3351-41B9-ABE8-9840AC3A82E3}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton;

            MinimumSize = new System.Drawing.Size(600, 400);

            viewModel = new DrawingStandardizerViewModel();

            // Every tab's DataContext is this one instance, so lists loaded and mappings made on
            // one tab appear on the others.
            AddVisual("Drawings", new DrawingsTabControl { DataContext = viewModel });
            AddVisual("Layers", new LayersTabControl { DataContext = viewModel });
            AddVisual("Dim Styles", new DimStylesTabControl { DataContext = viewModel });
            AddVisual("Text Styles", new TextStylesTabControl { DataContext = viewModel });
            AddVisual("MLeader Styles", new MLeaderStylesTabControl { DataContext = viewModel });
            AddVisual("Options", new OptionsTabControl { DataContext = viewModel });
        }

        protected override void OnPaletteSetClosed()
        {
            // The view model is disposed on close only while a drawing is active.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
