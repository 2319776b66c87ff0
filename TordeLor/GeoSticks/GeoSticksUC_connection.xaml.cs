/*
 * Shows either a connection setup pane or a connection info pane, depending on the view model's
 * connection state. It re-evaluates this whenever ConnectionState changes. A separate handler
 * keeps the Excel and database input grids and the matching view model flags in step with the
 * chosen connection type.
 */
using System.Windows;
using System.Windows.Controls;
using TordeLor.GeoSticks;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksUCconnection : UserControl
    {
        public GeoSticksUCconnection(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            // Listen for connection state changes to update view visibility
            if (viewModel != null)
            {
                // This handler sits on the ConnectionInfo object present now, so ConnectionInfo
                // must be non-null when the control is built.
                viewModel.ConnectionInfo.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(GeoStickConnection.ConnectionState))
                    {
                        UpdateViewVisibility();
                    }
                };

                // Set initial visibility
                UpdateViewVisibility();
            }
        }
        private void UpdateViewVisibility()
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm != null)
            {
                // Only the Connected state shows the info pane; every other state shows setup
                // again.
                if (vm.ConnectionInfo.ConnectionState == ConnectionStateEnum.Connected)
                {
                    ConnectionSetupView.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectionInfoView.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ConnectionSetupView.Visibility = System.Windows.Visibility.Visible;
                    ConnectionInfoView.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        
        /// <summary>
        /// Reads the type from the view model rather than from the event args. Types other than
        /// EXCEL and GINTDB leave both flags and both grids unchanged.
        /// </summary>
        private void ConnectionTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm != null)
            {
                if (vm.ConnectionInfo.ConnectionType == ConnectionTypeEnum.EXCEL)
                {
                    vm.UIconnectExcel = true;
                    ExcelConnectionGrid.Visibility = System.Windows.Visibility.Visible;
                    vm.UIconnectDB = false;
                    DBConnectionGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (vm.ConnectionInfo.ConnectionType == ConnectionTypeEnum.GINTDB)
                {
                    vm.UIconnectExcel = false;
                    ExcelConnectionGrid.Visibility = System.Windows.Visibility.Collapsed;
                    vm.UIconnectDB = true;
                    DBConnectionGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
