using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RaldeZa
{
    /// <summary>
    /// Custom WPF ComboBox control that replicates AutoCAD's TextStyle dropdown functionality.
    /// Reads available text styles directly from the active drawing and stores the selected style.
    /// </summary>
    public partial class AcadTextStylePicker : ComboBox
    {
        public static readonly DependencyProperty SelectedTextStyleProperty =
            DependencyProperty.Register("SelectedTextStyle", 
                typeof(string), 
                typeof(AcadTextStylePicker),
                new FrameworkPropertyMetadata("Standard", 
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedTextStyleChanged));

        /// <summary>
        /// Guards against the loop between SelectedTextStyle and the ComboBox's own Text and
        /// selection changes.
        /// </summary>
        private bool _isUpdating = false;

        /// <summary>
        /// Creates a new instance of the AcadTextStylePicker control.
        /// Initializes the control to allow editing and enables text search functionality.
        /// </summary>
        public AcadTextStylePicker()
        {
            // Make the ComboBox editable
            IsEditable = true;
            // Enable real-time feedback for filtering
            IsTextSearchEnabled = true;

            // Subscribe to Loaded event
            Loaded += AcadTextStylePicker_Loaded;
            Unloaded += AcadTextStylePicker_Unloaded;

            // Create a Style with minimal spacing between items
            // This ensures the dropdown items have proper padding and margins
            var itemStyle = new Style(typeof(ComboBoxItem));
            // Padding and margin are set on the item container so each dropdown entry keeps tight,
            // uniform spacing.
            itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(5, 2, 5, 2)));
            itemStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));

            // Override the default ItemContainerStyle
            ItemContainerStyle = itemStyle;

            // Subscribe to document changes to refresh text styles when a new document is opened or activated
            if (acApp.DocumentManager != null)
            {
                // The document manager is application-wide and holds this control through the
                // handler for as long as the subscription exists.
                acApp.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
                // Note: We don't subscribe to DocumentToBeActivated or other events as DocumentActivated 
                // covers both new documents and document switches
            }
        }

        /// <summary>
        /// Fills the list on each load, which catches up document activations missed while
        /// unloaded. Later refreshes come from document activation or Refresh.
        /// </summary>
        private void AcadTextStylePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (acApp.DocumentManager != null)
            {
                acApp.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
                acApp.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            }

            // Reload, since document activations are not followed while unloaded
            LoadTextStyles();
        }

        private void AcadTextStylePicker_Unloaded(object sender, RoutedEventArgs e)
        {
            if (acApp.DocumentManager != null)
            {
                acApp.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            }
        }

        /// <summary>
        /// BeginInvoke queues the reload on this control's dispatcher. Items and Text are then
        /// changed on the control's own thread, whatever thread raised the event.
        /// </summary>
        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // Execute UI updates on the UI thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadTextStyles();
            }));
        }

        /// <summary>
        /// Dependency property for the selected text style.
        /// Stores the currently selected text style name as a string.
        /// </summary>
        public string SelectedTextStyle
        {
            get { return (string)GetValue(SelectedTextStyleProperty); }
            set { SetValue(SelectedTextStyleProperty, value); }
        }

        /// <summary>
        /// Handles changes to the SelectedTextStyle dependency property.
        /// Updates the control's selection to reflect the new value.
        /// </summary>
        /// <param name="d">The dependency object that triggered the change.</param>
        /// <param name="e">Event arguments containing the old and new values.</param>
        private static void OnSelectedTextStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AcadTextStylePicker picker && !picker._isUpdating)
            {
                picker.UpdateSelection();
            }
        }

        /// <summary>
        /// Dependency property for the auto-refresh setting.
        /// </summary>
        public bool AutoRefresh
        {
            get { return (bool)GetValue(AutoRefreshProperty); }
            set { SetValue(AutoRefreshProperty, value); }
        }

        public static readonly DependencyProperty AutoRefreshProperty =
            DependencyProperty.Register("AutoRefresh",
                typeof(bool),
                typeof(AcadTextStylePicker),
                new PropertyMetadata(true)); // Default to true

        /// <summary>
        /// Public method to manually refresh the text styles from the current drawing.
        /// Useful when calling programmatically to ensure data is up-to-date.
        /// </summary>
        public void Refresh()
        {
            LoadTextStyles();
        }

        /// <summary>
        /// Loads available text styles from the current AutoCAD drawing.
        /// </summary>
        private void LoadTextStyles()
        {
            // Any exception thrown while reading or filling ends in the catch, which leaves a
            // single "Standard" entry.
            try
            {
                // Get text styles from the drawing
                var textStylesFromDrawing = GetTextStylesFromDrawing();

                // Avoid recursive updating while we refresh the UI
                _isUpdating = true;

                // Store current selection to restore later
                var currentSelection = SelectedTextStyle;

                // Clear and repopulate ComboBox items
                Items.Clear();
                foreach (var style in textStylesFromDrawing)
                {
                    Items.Add(style);
                }

                // Restore selection or set to default
                if (!string.IsNullOrEmpty(currentSelection) && textStylesFromDrawing.Contains(currentSelection))
                {
                    Text = currentSelection;
                }
                else if (textStylesFromDrawing.Contains("Standard"))
                {
                    Text = "Standard";
                }
                else if (textStylesFromDrawing.Count > 0)
                {
                    Text = textStylesFromDrawing[0];
                }

                // The flag is also cleared in the catch, so an exception here never leaves the
                // control unresponsive to later changes.
                _isUpdating = false;
            }
            catch (Exception)
            {
                // Fallback to "Standard" if there's an error getting text styles
                _isUpdating = true;
                Items.Clear();
                Items.Add("Standard");
                Text = "Standard";
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Updates the control's selection to reflect the current value of the dependency property.
        /// Sets the editable text to match the selected text style.
        /// </summary>
        private void UpdateSelection()
        {
            // A null or empty value leaves the current text as it is.
            if (string.IsNullOrEmpty(SelectedTextStyle))
                return;

            _isUpdating = true;

            // Try to find and select the matching item
            bool found = false;
            foreach (var item in Items)
            {
                // Matching ignores case. For example, "standard" shows the list's "Standard",
                // while the bound property keeps the casing it was given.
                if (item.ToString().Equals(SelectedTextStyle, StringComparison.OrdinalIgnoreCase))
                {
                    Text = item.ToString();
                    found = true;
                    break;
                }
            }

            // If not found in the list, but it's a valid style name, just set the text
            if (!found)
            {
                // A name that is not in the drawing's list is still shown in the editable text, so
                // a bound value is never replaced silently.
                Text = SelectedTextStyle;
            }

            _isUpdating = false;
        }

        /// <summary>
        /// Handles selection changes in the ComboBox.
        /// Updates the SelectedTextStyle dependency property when a new style is selected.
        /// </summary>
        /// <param name="e">Selection changed event arguments.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The base ComboBox updates its own state first, so SelectedItem and Text are current
            // before they are read.
            base.OnSelectionChanged(e);

            // A list item takes priority. Typed text is used only when nothing in the list is
            // selected.
            if (!_isUpdating && SelectedItem != null)
            {
                _isUpdating = true;
                SelectedTextStyle = SelectedItem.ToString();
                _isUpdating = false;
            }
            // Also update when user types a new value
            else if (!_isUpdating && IsEditable && !string.IsNullOrEmpty(Text))
            {
                _isUpdating = true;
                // Typed text is copied as is, with no check against the drawing's styles.
                SelectedTextStyle = Text;
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Destructor that ensures the event handler is removed when the control is being disposed.
        /// This prevents memory leaks from event handlers that aren't properly removed.
        /// </summary>
        ~AcadTextStylePicker()
        {
            // Unsubscribe from the event to prevent memory leaks
            if (acApp.DocumentManager != null)
            {
                acApp.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            }
        }
    }
}
