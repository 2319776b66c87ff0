/*
 * Copies the list view's selected TextStyleInfo items into the shared view model each time the
 * selection changes.
 */
using System.Linq;
using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    public partial class TextStylesTabControl : UserControl
    {
        public TextStylesTabControl()
        {
            InitializeComponent();
        }

        private void SourceTextStylesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView listView && DataContext is DrawingStandardizerViewModel vm)
            {
                // Cast throws if any selected item is not a TextStyleInfo.
                vm.SelectedSourceTextStyles = listView.SelectedItems.Cast<TextStyleInfo>().ToList();
            }
        }
    }
}
