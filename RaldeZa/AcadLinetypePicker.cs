using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace RaldeZa
{
    public partial class AcadLinetypePicker : ComboBox
    {
        // Dependency Property for SelectedLinetype
        public static readonly DependencyProperty SelectedLinetypeProperty =
            DependencyProperty.Register(
                nameof(SelectedLinetype),
                typeof(string),
                typeof(AcadLinetypePicker),
                new FrameworkPropertyMetadata(
                    "ByLayer",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedLinetypeChanged));

        /// <summary>
        /// Set around every programmatic change to Text or SelectedLinetype so the property
        /// callback and the two selection handlers do not feed each other in a loop.
        /// </summary>
        private bool _isUpdating;

        public AcadLinetypePicker()  
        {
            // Editable so a linetype name not present in the current drawing can still be shown
            // and bound as free text.
            IsEditable = true;
            IsTextSearchEnabled = true;
            
            // Subscribe to Loaded event to ensure we're properly initialized
            Loaded += AcadLinetypePicker_Loaded;
            Unloaded += AcadLinetypePicker_Unloaded;
            
            // Subscribe to SelectionChanged event
            SelectionChanged += AcadLinetypePicker_SelectionChanged;
            
            // Subscribe to document changes to update the list when the drawing changes
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager != null)
            {
                // Subscribed per instance on a process-wide static event; Unloaded detaches it so
                // the event source does not keep this control reachable.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            }
        }
        
        /// <summary>
        /// Fills the list on each load, which catches up document activations missed while
        /// unloaded.
        /// </summary>
        private void AcadLinetypePicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-attach after an Unloaded; removing first keeps a single subscription
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager != null)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            }

            // Reload linetypes when control is loaded to ensure fresh data
            LoadLinetypes();
        }
        
        /// <summary>
        /// Raised by the document manager rather than by WPF, so the reload is queued on this
        /// control's dispatcher instead of touching Items directly.
        /// </summary>
        private void DocumentManager_DocumentActivated(object? sender, DocumentCollectionEventArgs e)
        {
            // Refresh linetypes when a new document becomes active
            // Use Dispatcher to ensure UI updates happen on the correct thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadLinetypes();
            }));
        }

        private void AcadLinetypePicker_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detach from the static event so a closed window can be collected
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager != null)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            }
        }

        public string? SelectedLinetype
        {
            get => (string?)GetValue(SelectedLinetypeProperty);
            set => SetValue(SelectedLinetypeProperty, value);
        }

        /// <summary>
        /// Ignores changes this control made itself, otherwise setting SelectedLinetype from a
        /// selection would rewrite Text mid-update.
        /// </summary>
        private static void OnSelectedLinetypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AcadLinetypePicker picker && !picker._isUpdating)
            {
                picker.UpdateSelection();
            }
        }

        // Property to control auto-refresh behavior
        public static readonly DependencyProperty AutoRefreshProperty =
            DependencyProperty.Register(
                nameof(AutoRefresh),
                typeof(bool),
                typeof(AcadLinetypePicker),
                new PropertyMetadata(true));

        public bool AutoRefresh
        {
            get => (bool)GetValue(AutoRefreshProperty);
            set => SetValue(AutoRefreshProperty, value);
        }

        // Method to manually refresh linetypes
        public void Refresh()
        {
            LoadLinetypes();
        }

        /// <summary>
        /// Rebuilds Items from the active drawing; any exception, including no open document, falls
        /// back to the three built-in names.
        /// </summary>
        private void LoadLinetypes()
        {
            try
            {
                // Get linetypes from the current drawing
                var linetypes = GetLinetypesFromDrawing();
                
                // Raised before Items.Clear so the selection events fired by clearing and
                // refilling do not push an empty or interim value back to the binding.
                _isUpdating = true;
                
                // Clear existing items
                string? currentSelection = SelectedLinetype;
                // The current value is captured before clearing, because clearing changes the
                // selection and could otherwise alter what gets restored.
                Items.Clear();

                // Add all linetypes found in the drawing
                foreach (var lt in linetypes)
                {
                    Items.Add(lt);
                }

                // Set selection if present
                if (!string.IsNullOrEmpty(currentSelection) && linetypes.Contains(currentSelection))
                {
                    Text = currentSelection;
                }
                else if (linetypes.Contains("ByLayer"))
                {
                    Text = "ByLayer";
                }
                else if (linetypes.Contains("Continuous"))
                {
                    Text = "Continuous";
                }
                else if (linetypes.Count > 0)
                {
                    Text = linetypes[0];
                }
                
                // Not reset in a finally block, so an exception after line 109 is reset by the
                // catch branch setting and clearing the flag itself.
                _isUpdating = false;
            }
            catch (System.Exception)
            {
                // If there's an error (no active document), add default items
                _isUpdating = true;
                Items.Clear();
                Items.Add("ByLayer");
                Items.Add("ByBlock");
                Items.Add("Continuous");
                Text = "ByLayer";
                _isUpdating = false;
            }
        }

        /// <summary>
        /// An empty or null bound value leaves the current text alone rather than clearing the box.
        /// </summary>
        private void UpdateSelection()
        {
            if (string.IsNullOrEmpty(SelectedLinetype))
                return;

            _isUpdating = true;
            
            // Try to find and select the linetype (case-insensitive search)
            bool found = false;
            foreach (var item in Items)
            {
                // Case-insensitive so a bound "bylayer" shows the list's own spelling, e.g.
                // "ByLayer".
                if (item.ToString()!.Equals(SelectedLinetype, System.StringComparison.OrdinalIgnoreCase))
                {
                    Text = item.ToString();
                    found = true;
                    break;
                }
            }
            
            // If not found in list, set text directly (might be a custom linetype)
            if (!found)
            {
                // A name missing from the list is still displayed, which relies on IsEditable
                // being true.
                Text = SelectedLinetype;
            }
            
            _isUpdating = false;
        }

        /// <summary>
        /// Pushes the picked item back to the bound property; the flag stops
        /// OnSelectedLinetypeChanged from calling UpdateSelection again.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            
            if (!_isUpdating && SelectedItem != null)
            {
                _isUpdating = true;
                SelectedLinetype = SelectedItem.ToString();
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Second path for the same event, using Text instead of SelectedItem so typed values that
        /// match no item are still written back.
        /// </summary>
        private void AcadLinetypePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also handle SelectionChanged event for editable ComboBox
            if (!_isUpdating && IsEditable && !string.IsNullOrEmpty(Text))
            {
                _isUpdating = true;
                SelectedLinetype = Text;
                _isUpdating = false;
            }
        }
        
        /// <summary>
        /// Runs only when the object is collected; Unloaded normally detaches the static event
        /// subscription first, so this is a fallback.
        /// </summary>
        ~AcadLinetypePicker()
        {
            // Unsubscribe from document events
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager != null)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            }
        }
    }
}
