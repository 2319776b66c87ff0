/*
 * Hosts the theme manager panel in a dockable AutoCAD palette. The constructor creates a
 * ThemeManagerViewModel, passes it to the WPF user control that binds to it, and adds that control
 * as the palette's one page. On close, the view model is disposed only while a drawing is active,
 * so closing with no drawing open leaves it undisposed.
 */
using Autodesk.AutoCAD.Windows;
using System;

namespace TordeLor.ThemeManager
{
    /// <summary>
    /// AutoCAD PaletteSet for the Theme Manager
    /// </summary>
    internal class ThemeManagerPaletteSet : PaletteSetWithCloseEvent
    {
        private ThemeManagerUserControl userControl;
        private ThemeManagerViewModel viewModel;

        public ThemeManagerPaletteSet()
            : base("Theme Manager", "CYVOTOR_THEMEMANAGER", new Guid("{3AB84F7C-57D7-413A-948D-2B669FB9001D}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton;

            MinimumSize = new System.Drawing.Size(400, 300);

            viewModel = new ThemeManagerViewModel();
            userControl = new ThemeManagerUserControl(viewModel);

            AddVisual("Theme Manager", userControl);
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
