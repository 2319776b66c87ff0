/*
 * Sets the given corridor view model as the panel's data context. Unlike the alignment panel it
 * does not hook dispatcher shutdown, so in the shown code disposal comes from the palette set's
 * close handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace DaldaVel.BatchCreateCorridors
{
    /// <summary>
    /// Logika interakcji dla klasy BatchCreateCorridorsUserControl.xaml
    /// </summary>
    public partial class BatchCreateCorridorsUserControl : UserControl
    {
        public BatchCreateCorridorsUserControl(BatchCreateCorridorsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        private void corridorList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (corridorList.SelectedItems.Count > 1 )
            {
                DataGridColumn column = e.Column;
                FrameworkElement editingElement = column.GetCellContent(e.Row);
            }
        }
    }
}
