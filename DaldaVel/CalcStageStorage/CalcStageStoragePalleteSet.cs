using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using LanleLin;
using System;

namespace DaldaVel.CalcStageStorage
{
    /// <summary>
    /// Derives from PaletteSetWithCloseEvent so that OnPaletteSetClosed runs when the user closes
    /// the palette, which is where the view model is released.
    /// </summary>
    public class CalcStageStoragePalleteSet : PaletteSetWithCloseEvent
    {
        // Step - 5 declare a instance of the class user control file
        #region Instance Variables
        private CalcStageStorageUserControl userControl;
        private CalcStageStorageViewModel viewModel;
        #endregion
        // Step - 6 initialize the form with the xmal file
        public CalcStageStoragePalleteSet() : base(
            "Calculate Stage Storage",       // Name Displayed on the TAB
            "CYVOTOR_CALCULATESTAGESTORAGE",     // Command that will be used to display the pallete set
            new Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A31}")) // Unique ID for Palette set                                                 
        {
            this.Style = PaletteSetStyles.ShowAutoHideButton |
                        PaletteSetStyles.ShowCloseButton |
                        PaletteSetStyles.ShowPropertiesMenu;

            // The palette cannot be shrunk below 1200 by 100, so the input rows and the result
            // grid keep their width.
            MinimumSize = new System.Drawing.Size(1200, 100);

            // Only one instance of each of these items.
            if (viewModel == null)
            {
                viewModel = new CalcStageStorageViewModel();
            }
            if (userControl == null)
            {
                // The control gets this same view model, so its bindings and the disposal on close
                // act on one instance.
                userControl = new CalcStageStorageUserControl(this.viewModel);
            }

            // Visual 
            this.AddVisual("Calculate Stage Storage", userControl);
        }

        #region Overrides 
        #endregion
        // From Parent Class
        protected override void OnPaletteSetClosed()
        {
            // Clean up any resources
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The view model is disposed only while a document is active; with no document open it
            // is left undisposed.
            if (doc != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
