using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows;
using LanleLin;
using System;

namespace DaldaVel.SurfaceStats
{
    public class SurfaceStatsPaletteSet : PaletteSetWithCloseEvent
    {
        #region Vars

        private SurfaceStatsUserControl userControl;

        //get viewmodel
        SurfaceStatsViewModel viewModel;


        #endregion

        #region Constructors, Helpers

        /// <summary>
        /// AutoCAD uses the fixed GUID to restore this palette set's docking position and size
        /// between sessions.
        /// </summary>
        public SurfaceStatsPaletteSet() : base("Surface Stats", "CYVOTOR_SURFSTATS", new Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A10}"))
        {
            // Configure palette set
            this.Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowPropertiesMenu |
                        PaletteSetStyles.ShowCloseButton;
            this.MinimumSize = new System.Drawing.Size(1000, 200);


            // Only assign the stuff if it's null
            if (viewModel == null)
            {
                viewModel = new SurfaceStatsViewModel();
            }

            // Create the user control
            if (userControl == null)
            {
                // The control gets the same view model instance that is disposed on close, so the
                // table binds to the resources released there.
                userControl = new SurfaceStatsUserControl(viewModel);
            }

            // Add the user control to the palette set
            AddVisual("Surface Stats", userControl);
        }

        /// <summary>
        /// Called when the palette set is closed.
        /// This will call the ViewModel cleanup when closed while a document is active.
        /// </summary>
        protected override void OnPaletteSetClosed()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The view model is disposed only while a document is active; closing the panel with
            // no document open leaves it undisposed.
            if (doc != null)
            {
                viewModel.Dispose();
            }
        }

        #endregion
    }
}
