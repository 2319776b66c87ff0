/*
 * A WPF user control bound to the GeoSticks view model passed to its constructor, handling two
 * button clicks. One opens the clicked button's own context menu. The other collects field names
 * from the view model's point table definition, opens a modal label expression editor for the
 * selected text header component, and writes the edited expression back to its Label only when the
 * dialog is accepted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Interaction logic for GeoSticksUC_StickStyler.xaml
    /// </summary>
    public partial class GeoSticksUC_StickStyler : UserControl
    {
        /// <summary>
        /// EditExpressionButton_Click reads the view model back from DataContext, so if DataContext
        /// is replaced with another type that handler does nothing.
        /// </summary>
        public GeoSticksUC_StickStyler(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void CreateComponentButton_Click(object sender, RoutedEventArgs e)
        {
            // Show the context menu for the "+ Component" button
            if (sender is Button btn && btn.ContextMenu != null)
            {
                // Anchoring the menu to the button places it beside the button, and setting IsOpen
                // shows it on a normal left click instead of waiting for a right click.
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = true;
            }
        }

        private void EditExpressionButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is GeoSticksViewModel viewModel)
            {
                // Any other kind of selected component, or none, makes the click do nothing.
                if (viewModel.SelectedHeaderComponent is TextComponent textComp)
                {
                    // Build available fields from point table
                    var availableFields = new ObservableCollection<string>();
                    
                    // A null or invalid definition adds no fields, so the list stays empty and the
                    // message below is shown.
                    if (viewModel.PointTableDefinition != null && viewModel.PointTableDefinition.IsValid)
                    {
                        // Add explicit mappings first
                        if (!string.IsNullOrEmpty(viewModel.PointTableDefinition.LocationIdColumn))
                            availableFields.Add(viewModel.PointTableDefinition.LocationIdColumn);
                        if (!string.IsNullOrEmpty(viewModel.PointTableDefinition.EastingColumn))
                            availableFields.Add(viewModel.PointTableDefinition.EastingColumn);
                        if (!string.IsNullOrEmpty(viewModel.PointTableDefinition.NorthingColumn))
                            availableFields.Add(viewModel.PointTableDefinition.NorthingColumn);
                        if (!string.IsNullOrEmpty(viewModel.PointTableDefinition.CollarElevationColumn))
                            availableFields.Add(viewModel.PointTableDefinition.CollarElevationColumn);
                        if (!string.IsNullOrEmpty(viewModel.PointTableDefinition.DepthColumn))
                            availableFields.Add(viewModel.PointTableDefinition.DepthColumn);
                        
                        // Add all available columns
                        if (viewModel.PointTableDefinition.AvailableColumns != null)
                        {
                            // Mapped columns come first, then the remaining columns not already
                            // listed; e.g. LocationIdColumn "ID", EastingColumn "E" and
                            // AvailableColumns ["E","Notes"] give ["ID","E","Notes"].
                            foreach (var col in viewModel.PointTableDefinition.AvailableColumns)
                            {
                                if (!availableFields.Contains(col))
                                    availableFields.Add(col);
                            }
                        }
                    }
                    
                    // Without any fields, ask the user to define a point table first
                    if (availableFields.Count == 0)
                    {
                        MessageBox.Show(
                            "No point table is defined. Please define a point table first to use data fields in labels.",
                            "Point Table Required",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return;
                    }
                    
                    var expressionEditor = new LabelExpressionEditor(textComp.Label, availableFields);
                    expressionEditor.Owner = Window.GetWindow(this);
                    
                    // ShowDialog returns a nullable bool, and only true counts as accepted, so
                    // cancelling or closing the dialog leaves Label unchanged.
                    if (expressionEditor.ShowDialog() == true)
                    {
                        textComp.Label = expressionEditor.GetExpression();
                    }
                }
            }
        }
    }
}
