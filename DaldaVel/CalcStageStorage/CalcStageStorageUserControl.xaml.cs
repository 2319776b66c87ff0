/*
 * Code-behind for a WPF panel that binds to a view model supplied by its creator and handles its
 * buttons. Both pick buttons call resetAllButtons first. The generate button turns the status bar
 * red. The copy button puts every data grid row on the clipboard.
 */
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Media;
using LanleLin;

using CivilApplication = Autodesk.Civil.ApplicationServices.CivilApplication;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace DaldaVel.CalcStageStorage
{
    /// <summary>
    /// Interaction logic for CalcStageStorageUserControl.xaml
    /// </summary>
    public partial class CalcStageStorageUserControl : UserControl
    {
        // Constructors
        public CalcStageStorageUserControl(CalcStageStorageViewModel viewModel)
        {
            InitializeComponent();
            // XAML bindings resolve against this view model, the same instance the palette set
            // creates and later disposes on close.
            this.DataContext = viewModel;
        }

        // Button Event Handlers
        #region Button Event Handlers
        private void buttonPickBasinSurface_Click(object sender, RoutedEventArgs e)
        {
            resetAllButtons();
        }

        private void buttonPickBasinPolyline_Click(object sender, RoutedEventArgs e)
        {
            resetAllButtons();
        }

        #endregion

        // Other Methods         
        #region Other Methods
        private void ValidateSelectedSurface()
        {

        }

        private void buttonGenerateStageStorage_Click(object sender, RoutedEventArgs e)
        {
            textStatusBar.Background = Brushes.Red;

        }


        private void buttonCopyResultsToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid is skipped, so the clipboard is left untouched.
            if (datagridStageStorage.Items.Count > 0)
            {
                // The DataGrid copy command copies only selected rows, so all rows are selected
                // first. Any earlier selection is cleared afterwards, not restored.
                datagridStageStorage.SelectAll();
                ApplicationCommands.Copy.Execute(null, datagridStageStorage);
                datagridStageStorage.UnselectAll();
            }
        }
        #endregion
        
        // Navigation to Panels - On Next Event
        #region Navigation to  Panels - On Next Events 
        private void resetAllButtons()
        {
        }

        private void textboxStageStorageInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
        #endregion
    }
}
