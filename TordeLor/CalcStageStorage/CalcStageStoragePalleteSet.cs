/*
 * Hosts the stage-storage WPF user control in a dockable AutoCAD palette set. It creates one view
 * model that the control binds to, and disposes of that view model when the palette set is closed
 * while a drawing is active.
 */
using System;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace TordeLor.CalcStageStorage
{
    public class CalcStageStoragePalleteSet : PaletteSetWithCloseEvent
    {
        private CalcStageStorageUserControl userControl = null;
        private CalcStageStorageViewModel viewModel = null;

        /// <summary>
        /// The GUID identifies this palette set to AutoCAD so that its docked position and size can
        /// be restored between sessions. Changing the GUID loses that saved state.
        /// </summary>
        public CalcStageStoragePalleteSet() : base("Calculate Stage Storage", "CYVOTOR_CALCULATESTAGESTORAGE", Guid.Parse("1CFE18B1-67B9-421B-AB3A-256961ED4A31")) {
            this.Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;

            // The minimum width of 1200 keeps the palette from being narrowed below that size,
            // whatever width the control's layout asks for.
            this.MinimumSize = new System.Drawing.Size(1200, 100);

            if (null == viewModel)
                viewModel = new CalcStageStorageViewModel();

            if(null == userControl)
                userControl = new CalcStageStorageUserControl(viewModel);

            this.AddVisual("Calculate Stage Storage", userControl);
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
