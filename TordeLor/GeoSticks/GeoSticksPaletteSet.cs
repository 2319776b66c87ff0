using System;
using System.ComponentModel;
using System.Windows.Media;
using Autodesk.AutoCAD.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ACSM = Autodesk.AutoCAD.Windows;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Side panel that holds one tab per setup step and moves to the right tab when the view
    /// model's UI state changes.
    /// </summary>
    internal class GeoSticksPaletteSet : PaletteSetWithCloseEvent
    {
        /// <summary>
        /// One view model is passed to every tab, so all tabs share one state and a change made in
        /// one tab shows in the others.
        /// </summary>
        private GeoSticksViewModel viewModel; // holder for persisitent View Model  for PaletteSet UI Setup changes
        private GeoSticksUCconnection uCconnection;  // User Controls to hilight and update on UI State Changes 
        private GeoSticksUC_PointTable uCpointTable;
        private GeoSticksUC_ProfileViews uCprofileViews;
        private GeoSticksUC_Data uCdata;
        private GeoSticksUC_Settings uCsettings;
        private GeoSticksUC_StickStyler uCstickStyler;

        public GeoSticksPaletteSet()
            : base("Geosticks", "CYVOTOR_GEOSTICKS", new Guid("{62351520-486F-486D-9899-EA686451AF44}")) 
        // Pass the palette set name, command name and GUID
        {
            // Base the Min and Max sizes here
            Style = ACSM.PaletteSetStyles.ShowPropertiesMenu | ACSM.PaletteSetStyles.ShowAutoHideButton | ACSM.PaletteSetStyles.ShowCloseButton; // base style source for the palette set
            // Keeps the panel from shrinking below a size where the tab content can still be used.
            MinimumSize = new System.Drawing.Size(250, 150); // Set the minimum size of the palette set

            // enable the viewmodel to manage the palette set functions
            if (viewModel == null) // if the view model has not been created
            {
                // These null checks are always true here, because the constructor is the first
                // code that runs after the field initializers.
                viewModel = new GeoSticksViewModel();
            }

            // Load the user controls and enable the persistent viewModel to manage the content and UI updates
            if (uCconnection == null) // if the Connection User Control has not been created
            {
                uCconnection = new GeoSticksUCconnection(viewModel);
            }
            if (uCpointTable == null) // if the User Control has not been created
            {
                uCpointTable = new GeoSticksUC_PointTable(viewModel);
            }
            if (uCprofileViews == null) // if the Profile Views User Control has not been created
            {
                uCprofileViews = new GeoSticksUC_ProfileViews(viewModel);
            }
            if (uCdata == null) // if the Data User Control has not been created
            {
                uCdata = new GeoSticksUC_Data(viewModel);
            }
            if (uCsettings == null) // if the Settings User Control has not been created
            {
                uCsettings = new GeoSticksUC_Settings(viewModel);
            }
            if (uCstickStyler == null) // if the StickStyler User Control has not been created
            {
                uCstickStyler = new GeoSticksUC_StickStyler(viewModel);
            }

            // Add User Controls to the palette set
            AddVisual("Connection", uCconnection);
            AddVisual("Points", uCpointTable);
            AddVisual("Data", uCdata);
            AddVisual("Profile Views", uCprofileViews);
            AddVisual("Stick Styler", uCstickStyler);
            AddVisual("Settings", uCsettings);

            // add property liiners as needed
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Set the default UI state based on the view model's current state and/or the active palette set
            UpdateActivePaletteForState(viewModel.CurrentUIState);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check if the UI STATE changed
            if (e.PropertyName == nameof(GeoSticksViewModel.CurrentUIState))
            {
                UpdateActivePaletteForState(viewModel.CurrentUIState);
            }
        }

        // update active palette based on current UI state
        private void UpdateActivePaletteForState(GeoSticksUIState state)
        {
            // Profile Views, Stick Styler and Settings (3 to 5) are never chosen by state; the
            // user must open them by hand.
            switch (state)
            {
                // Initializing shares the Connection tab because a connection is the first thing
                // to set up.
                case GeoSticksUIState.Initializing:
                case GeoSticksUIState.DefiningConnection:
                    Activate(0); // Activate the Connection tab
                    break;
                case GeoSticksUIState.DefiningPointTable:
                    Activate(1); // Activate the Point Table tab
                    break;
                case GeoSticksUIState.DataTables:
                    Activate(2); // Activate the Data tab
                    break;
                // Any state without its own case, including ones added to the enum later, falls
                // back to the Connection tab.
                default:
                    Activate(0); // Default to Connection
                    break;
            }
        }

    }
}
