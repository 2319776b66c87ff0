/*
 * Hosts the batch section export panel in a dockable AutoCAD palette. The constructor builds one
 * view model, hands it to the WPF user control that binds to it, and adds that control as the
 * palette's one page. When the palette set reports that it closed, the view model is disposed, but
 * only while a drawing is active.
 */
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// AutoCAD PaletteSet for the Section Exporter
    /// </summary>
    internal class SectionExporterPaletteSet : PaletteSetWithCloseEvent
    {
        private SectionExporterUserControl userControl;
        private SectionExporterViewModel viewModel;

        /// <summary>
        /// The GUID identifies this palette set, so AutoCAD can keep its docking, size and position
        /// between sessions.
        /// </summary>
        public SectionExporterPaletteSet()
            : base("Batch Export Sections", "CYVOTOR_BATCHEXPORTSECTIONS", new Guid("{6E0B5C8A-3D4F-4A8B-9C21-7F5E2D1A9B34}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton;

            MinimumSize = new System.Drawing.Size(400, 300);

            // Closing from the palette sends this command again, which toggles the palette off.
            viewModel = new SectionExporterViewModel("CYVOTOR_BATCHEXPORTSECTIONS");
            userControl = new SectionExporterUserControl(viewModel);

            AddVisual("Batch Export Sections", userControl);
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
