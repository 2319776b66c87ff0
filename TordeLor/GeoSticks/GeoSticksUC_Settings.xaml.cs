/*
 * Binds the settings view to the view model and keeps the console scrolled to its end while
 * auto-scroll is on.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using TordeLor.GeoSticks;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksUC_Settings : UserControl
    {
        public GeoSticksUC_Settings(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
        private void ConsoleScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var vm = this.DataContext as GeoSticksViewModel;
            // Requiring a change in extent height means scrolling by the user alone, with no new
            // content, does not jump back to the end.
            if (vm != null && vm.AutoScrollConsole && e.ExtentHeightChange != 0)
            {
                ConsoleScrollViewer.ScrollToEnd();
            }
        }
    }
}
