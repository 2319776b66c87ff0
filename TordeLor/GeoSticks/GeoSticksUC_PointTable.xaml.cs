/*
 * Switches between a configuration view and a data view for the point table, and helps configure
 * that table from a worksheet. Three change subscriptions all call UpdateViewVisibility. The data
 * view appears only when the UI state is DataTables and the point table definition is valid.
 * Choosing a worksheet reloads its column headers, auto-picks columns only when none are set yet,
 * and then loads the preview. The full data grid shows the point table's assigned columns with
 * bold, light blue headers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using TordeLor.GeoSticks;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksUC_PointTable : UserControl
    {
        public GeoSticksUC_PointTable(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            // Subscriptions are attached only when a view model is given. Without one, both panes
            // keep the visibility set in markup.
            if (viewModel != null)
            {
                // Listen for UI state changes and point table validation changes
                viewModel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(GeoSticksViewModel.CurrentUIState))
                        UpdateViewVisibility();
                };

                // The handler is attached to the definition object present at construction, so
                // PointTableDefinition must be non-null here.
                viewModel.PointTableDefinition.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(GeoStickPointTableDefinition.IsValid))
                        UpdateViewVisibility();
                };

                viewModel.PropertyChanged += (s, e) =>  // Listen to full data changes
                {
                    if (e.PropertyName == nameof(GeoSticksViewModel.FullPointData))
                        UpdateViewVisibility();
                };
                // This sets the first visibility from the current state, since the handlers above
                // only run on later changes.
                UpdateViewVisibility();
            }

        }
        /// <summary>
        /// Both conditions are needed for the data view. For example, state DataTables with IsValid
        /// false still shows the configuration view.
        /// </summary>
        private void UpdateViewVisibility()
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm != null)
            {
                if (vm.CurrentUIState == GeoSticksUIState.DataTables && vm.PointTableDefinition.IsValid)
                {
                    ConfigurationView.Visibility = System.Windows.Visibility.Collapsed;
                    DataView.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ConfigurationView.Visibility = System.Windows.Visibility.Visible;
                    DataView.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        private void WorksheetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as GeoSticksViewModel;
            // Nothing is reloaded when the selection is cleared, so the previous column list and
            // preview stay as they are.
            if (vm != null && vm.SelectedWorksheet != null)
            {
                // Load ALL columns from Excel
                var allColumns = ExcelValidator.ReadColumnHeaders(vm.ConnectionInfo.ConnectionString,
                    vm.SelectedWorksheet.WorksheetName, 1);

                // Update available columns
                vm.PointTableDefinition.AvailableColumns.Clear();
                foreach (var col in allColumns)
                {
                    vm.PointTableDefinition.AvailableColumns.Add(col);
                }

                vm.PointTableDefinition.WorksheetName = vm.SelectedWorksheet.WorksheetName;

                // Auto-select columns ONLY if user hasn't made selections yet
                if (string.IsNullOrEmpty(vm.PointTableDefinition.LocationIdColumn) &&
                    string.IsNullOrEmpty(vm.PointTableDefinition.EastingColumn) &&
                    string.IsNullOrEmpty(vm.PointTableDefinition.NorthingColumn) &&
                    string.IsNullOrEmpty(vm.PointTableDefinition.CollarElevationColumn) &&
                    string.IsNullOrEmpty(vm.PointTableDefinition.DepthColumn))
                {
                    vm.AutoSelectColumns(allColumns);
                }

                // Load preview data AFTER configuration changes
                vm.LoadPreviewData();
            }
        }
        private void FullDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm != null)
            {
                // The header is compared against the five assigned point table columns; unassigned
                // (null or empty) ones never match.
                string columnName = e.Column.Header.ToString();

                // Highlight PointTable columns
                if (columnName == vm.PointTableDefinition.LocationIdColumn ||
                    columnName == vm.PointTableDefinition.EastingColumn ||
                    columnName == vm.PointTableDefinition.NorthingColumn ||
                    columnName == vm.PointTableDefinition.CollarElevationColumn ||
                    columnName == vm.PointTableDefinition.DepthColumn)
                {
                    // Create header style with highlighted background
                    var headerStyle = new Style();
                    headerStyle.TargetType = typeof(DataGridColumnHeader);
                    headerStyle.Setters.Add(new Setter(Control.BackgroundProperty,
                        new SolidColorBrush(Colors.LightBlue))); // Different color for point table
                    headerStyle.Setters.Add(new Setter(Control.FontWeightProperty,
                        FontWeights.Bold));

                    e.Column.HeaderStyle = headerStyle;
                }
            }
        }
    }
}
