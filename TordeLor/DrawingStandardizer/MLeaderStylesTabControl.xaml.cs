/*
 * Copies the list view's selected MLeaderStyleInfo items into the shared view model each time the
 * selection changes.
 */
using System.Linq;
using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    public partial class MLeaderStylesTabControl : UserControl
    {
        public MLeaderStylesTabControl()
        {
            InitializeComponent();
        }

        private void SourceMLeaderStylesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView listView && DataContext is DrawingStandardizerViewModel vm)
            {
                // A new list is built each time, replacing the previous selection.
                vm.SelectedSourceMLeaderStyles = listView.SelectedItems.Cast<MLeaderStyleInfo>().ToList();
            }
        }
    }
}
