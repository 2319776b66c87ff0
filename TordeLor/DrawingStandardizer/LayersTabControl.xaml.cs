/*
 * Mirrors the list view's selected layers into the shared view model each time the selection
 * changes.
 */
using System.Linq;
using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    public partial class LayersTabControl : UserControl
    {
        public LayersTabControl()
        {
            InitializeComponent();
        }

        private void SourceLayersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Other senders or DataContext types are ignored, leaving the view model unchanged.
            if (sender is ListView listView && DataContext is DrawingStandardizerViewModel vm)
            {
                vm.SelectedSourceLayers = listView.SelectedItems.Cast<LayerInfo>().ToList();
            }
        }
    }
}
