using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Das Code-Behind für den DimStylesTabControl.
    /// Hier wird das "Brücken"-Event vom ListView an das ViewModel übergeben.
    /// </summary>
    public partial class DimStylesTabControl : UserControl
    {
        public DimStylesTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each change hands the view model a new list of every selected item, not just the added
        /// or removed ones. The cast throws if any item is not a DimStyleInfo.
        /// </summary>
        private void SourceDimStylesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                // If DataContext is not this view model, the selection is not passed on.
                if (DataContext is DrawingStandardizerViewModel viewModel)
                {
                    // Die Hilfsfunktion wandelt in List<DimStyleInfo> um
                    viewModel.SelectedSourceDimStyles = listView.SelectedItems.Cast<DimStyleInfo>().ToList();
                }
            }
        }

    }
}
