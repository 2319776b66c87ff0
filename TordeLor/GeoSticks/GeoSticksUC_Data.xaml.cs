/*
 * Hosts a data grid bound to the view model passed to the constructor, and highlights the
 * generated headers of the selected geo data table's assigned columns. The column event reads the
 * view model back from DataContext. It compares each header with the table's point id, depth and
 * classification column names, and with the From/To names for interval tables. Matching headers
 * get a bold, light green style.
 */
using TordeLor.GeoSticks;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksUC_Data : UserControl
    {
        public GeoSticksUC_Data(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            // The column handler gets the view model from DataContext, so it does nothing until
            // this assignment has run.
            this.DataContext = viewModel;
        }
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm != null && vm.SelectedGeoDataTable != null)
            {
                // The match is exact and case-sensitive, so a header differing only in case is not
                // highlighted. An assigned column left null or empty never matches a real header.
                string headerText = e.Column.Header.ToString();
                bool isAssignedColumn = false;

                // Check if this is one of the assigned columns
                if (headerText == vm.SelectedGeoDataTable.PointIdColumn ||
                    headerText == vm.SelectedGeoDataTable.DepthColumn ||
                    headerText == vm.SelectedGeoDataTable.ClassificationColumn)
                {
                    isAssignedColumn = true;
                }

                // For interval tables, also check From/To columns
                if (vm.SelectedGeoDataTable.TableType == GeoDataTableType.IntervalData)
                {
                    // From/To names are only checked for interval tables, so a header equal to
                    // FromColumn on another table type stays plain.
                    if (headerText == vm.SelectedGeoDataTable.FromColumn ||
                        headerText == vm.SelectedGeoDataTable.ToColumn)
                    {
                        isAssignedColumn = true;
                    }
                }

                // Apply highlighting
                if (isAssignedColumn)
                {
                    // Each matching column gets its own new Style; columns that do not match keep
                    // the grid's default header style.
                    var headerStyle = new Style();
                    headerStyle.TargetType = typeof(DataGridColumnHeader);
                    headerStyle.Setters.Add(new Setter(Control.BackgroundProperty,
                        new SolidColorBrush(Colors.LightGreen)));
                    headerStyle.Setters.Add(new Setter(Control.FontWeightProperty,
                        FontWeights.Bold));

                    e.Column.HeaderStyle = headerStyle;
                }
            }
        }
    }
}
