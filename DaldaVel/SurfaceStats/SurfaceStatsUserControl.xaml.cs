/*
 * Shows the view model's data in a grid and lets a menu item copy the whole grid, headers
 * included, to the clipboard.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaldaVel.SurfaceStats
{
    public partial class SurfaceStatsUserControl : UserControl
    {
        public SurfaceStatsUserControl(SurfaceStatsViewModel viewModel)
        {
            InitializeComponent();
            // The XAML bindings resolve against this view model, which the caller creates and
            // disposes.
            DataContext = viewModel;
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Didn't really know how to do this, so here's a StackOverflow solution:
            // https://stackoverflow.com/questions/988147/wpf-4-read-only-datagrid-allow-users-to-select-and-copy-text-from-multiple-cell

            DataGridView.SelectAllCells();
            DataGridView.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            // The copy command only takes selected cells, so every cell is selected first, then
            // the selection is cleared.
            ApplicationCommands.Copy.Execute(null, DataGridView);
            DataGridView.UnselectAllCells();
        }
    }
}
