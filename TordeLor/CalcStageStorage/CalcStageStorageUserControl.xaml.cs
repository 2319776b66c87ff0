/*
 * Code-behind for the stage-storage control. The constructor binds the view model passed in by the
 * palette set as the data context, and the click handlers respond to the buttons; the copy handler
 * sends the whole results grid to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TordeLor.CalcStageStorage
{
    /// <summary>
    /// Interaction logic for CalcStageStorageUserControl.xaml
    /// </summary>
    public partial class CalcStageStorageUserControl : System.Windows.Controls.UserControl
    {
        public CalcStageStorageUserControl(CalcStageStorageViewModel viewModel)
        {
            InitializeComponent();

            // Setting the data context here makes the XAML bindings resolve against the view model
            // that the palette set also holds and later disposes.
            this.DataContext = viewModel;
        }

        private void buttonPickBasinSurface_Click(object sender, RoutedEventArgs e)
        {
            resetAllButtons();
        }

        private void buttonPickBasinPolyline_Click(object sender, RoutedEventArgs e)
        {
            resetAllButtons();
        }

        private void ValidateSelectedSurface()
        {
        }

        private void buttonGenerateStageStorage_Click(object sender, RoutedEventArgs e)
        {
            textStatusBar.Background = System.Windows.Media.Brushes.Red;
        }

        private void buttonCopyResultsToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (datagridStageStorage.Items.Count > 0)
            {
                // The copy command acts on the grid's current selection, so every row is selected
                // first and the selection is cleared again afterwards. An empty grid skips all
                // three steps.
                datagridStageStorage.SelectAll();
                ApplicationCommands.Copy.Execute(null, datagridStageStorage);
                datagridStageStorage.UnselectAll();
            }
        }

        private void resetAllButtons()
        {
        }

        private void textboxStageStorageInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }

}
