/*
 * Handles the stick-style side of the GeoSticks palette: debugging commands that reload and dump
 * the drawing's XData, the bindable state for a style library and its selected style, and the
 * editing of that style's header components. Choosing a style through SelectedStickStyle calls
 * LoadStickStyleDefinition, which fills HeaderComponents from GeoSticksStyleLibrary and subscribes
 * Component_PropertyChanged on each item. From then on, edits to a component mark the style dirty
 * and swap in a new collection so the preview sees a change. Create and duplicate write to the
 * library first and then add to the collection; rename updates the in-memory component first and
 * then the library. The Has* flag setters push can-execute refreshes to the commands they gate, so
 * commands enable or disable as selection and dirty state change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// ViewModel for the GeoSticks palette interface.
    /// Provides observable properties and commands for the WPF UI.
    /// </summary>
    public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
    {
        #region Commands

        // Reset command to restart from Connection tab
        public RelayCommand ResetToConnectionCommand => new RelayCommand(ResetToConnection);

        /// <summary>
        /// Resets to Connection tab and clears connection state
        /// </summary>
        private void ResetToConnection()
        {
            // The connection state is cleared before the UI state is switched back; this method
            // itself touches only these two values and leaves point table and styler settings as
            // they are.
            WriteToConsole("Resetting to Connection tab...");
            ConnectionInfo.ConnectionState = ConnectionStateEnum.Disconnected;
            CurrentUIState = GeoSticksUIState.DefiningConnection;
            WriteSuccessToConsole("Reset to Connection tab complete");
        }

        // Reload XData command for debugging
        public RelayCommand ReloadXDataCommand => new RelayCommand(ReloadXData);

        /// <summary>
        /// Reloads XData from the current drawing for debugging/testing
        /// </summary>
        private void ReloadXData()
        {
            // One try covers all four reads, so an exception in any read skips every later read,
            // skips the state determination, and is reported once by the catch below.
            try
            {
                WriteToConsole("=== Reloading XData ===");

                WriteToConsole("Reading Connection Info...");
                // The reads run in a fixed order, and DetermineInitialUIState is called only after
                // all three have completed.
                GetConnectionInfo();

                WriteToConsole("Reading Point Table Definition...");
                ReadPointTableDefinitionFromXData();

                WriteToConsole("Reading StickStyler Settings...");
                ReadStickStylerSettingsFromXData();

                WriteToConsole("Determining UI State...");
                DetermineInitialUIState();

                WriteSuccessToConsole("=== XData reload complete ===");
                // The summary echoes the values as they stand after the reload, so it can be
                // compared with what was expected from the drawing.
                WriteToConsole($"  State: {CurrentUIState}");
                WriteToConsole($"  Connection: {ConnectionInfo.ConnectionState}");
                WriteToConsole($"  Point Table Valid: {PointTableDefinition.IsValid}");
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Failed to reload XData", ex);
            }
        }

        // Verify XData persistence command for debugging
        public RelayCommand VerifyXDataPersistenceCommand => new RelayCommand(VerifyXDataPersistence);

        /// <summary>
        /// Verifies XData persistence by reading back the XData from the current drawing
        /// </summary>
        private void VerifyXDataPersistence()
        {
            // Only reads and logs. Nothing here writes XData, and every dictionary object is
            // opened ForRead.
            try
            {
                WriteToConsole("=== Verifying XData Persistence ===");

                // Check if master dictionary exists
                var masterDict = C3Dxdata.GetXdataDictionary(xDataMasterName, false);
                // A null lookup result means the master dictionary is absent. The method returns
                // here, and none of the sub-dictionary checks run.
                if (masterDict == null)
                {
                    WriteErrorToConsole("Master XData dictionary not found!", null);
                    return;
                }
                WriteSuccessToConsole($"Found master dictionary: {xDataMasterName}");

                // Check ConnectionInfo sub-dictionary
                var connDict = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubConnectionInfoName, false);
                // Each of the three sub-dictionaries is checked independently. A missing one logs
                // a warning, and the check moves on to the next.
                if (connDict != null)
                {
                    WriteSuccessToConsole($"Found ConnectionInfo sub-dictionary");
                    WriteToConsole($"  Record count: {connDict.Count}");

                    // List all keys in ConnectionInfo
                    using (var tr = connDict.Database.TransactionManager.StartTransaction())
                    {
                        // Each sub-dictionary gets its own transaction, started from that
                        // dictionary's Database. The inner catch confines a failure to this
                        // section, so the outer verification carries on.
                        try
                        {
                            // The dictionary is reopened by ObjectId inside the transaction so its
                            // entries can be enumerated.
                            var dbDict = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(connDict.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            WriteToConsole($"  Keys found:");

                            foreach (var entry in dbDict)
                            {
                                WriteToConsole($"    - {entry.Key}");

                                // Try to read the XRecord data
                                var xrecId = dbDict.GetAt(entry.Key);
                                // The cast assumes every entry is an Xrecord. Any other object
                                // type throws InvalidCastException, which the inner catch logs,
                                // and that stops the listing of the remaining keys in this
                                // dictionary.
                                var xrec = (Autodesk.AutoCAD.DatabaseServices.Xrecord)tr.GetObject(xrecId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                                var dataEnum = xrec.Data.GetEnumerator();
                                // Only ASCII-string and 32-bit integer values are printed. Values
                                // with any other type code are skipped without a message.
                                while (dataEnum.MoveNext())
                                {
                                    var tv = dataEnum.Current;
                                    if (tv.TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataAsciiString)
                                        WriteToConsole($"      Value (String): {tv.Value}");
                                    else if (tv.TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataInteger32)
                                        WriteToConsole($"      Value (Int): {tv.Value}");
                                }
                            }
                            // The transaction did only reads; committing ends it normally before
                            // the using block disposes it.
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorToConsole("Error reading ConnectionInfo XData details", ex);
                        }
                    }
                }
                else
                {
                    WriteWarningToConsole("ConnectionInfo sub-dictionary not found");
                }

                // Check PointTableDefinition sub-dictionary
                var ptDict = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubPointTableName, false);
                // This section lists keys only and does not print the values stored under them.
                if (ptDict != null)
                {
                    WriteSuccessToConsole($"Found PointTableDefinition sub-dictionary");
                    WriteToConsole($"  Record count: {ptDict.Count}");

                    using (var tr = ptDict.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The dictionary is reopened by ObjectId so its keys can be enumerated
                            // under this section's own transaction.
                            var dbDict = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(ptDict.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            WriteToConsole($"  Keys found:");

                            foreach (var entry in dbDict)
                            {
                                WriteToConsole($"    - {entry.Key}");
                            }
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorToConsole("Error reading PointTable XData details", ex);
                        }
                    }
                }
                else
                {
                    WriteWarningToConsole("PointTableDefinition sub-dictionary not found");
                }

                // Check StickStylerSettings sub-dictionary
                var stylerDict = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubStickStylerName, false);
                if (stylerDict != null)
                {
                    WriteSuccessToConsole($"Found StickStylerSettings sub-dictionary");
                    WriteToConsole($"  Record count: {stylerDict.Count}");

                    // List all keys and values in StickStyler
                    using (var tr = stylerDict.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            var dbDict = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(stylerDict.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            WriteToConsole($"  Keys found:");

                            foreach (var entry in dbDict)
                            {
                                WriteToConsole($"    - {entry.Key}");

                                // Try to read the XRecord data
                                var xrecId = dbDict.GetAt(entry.Key);
                                var xrec = (Autodesk.AutoCAD.DatabaseServices.Xrecord)tr.GetObject(xrecId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                                var dataEnum = xrec.Data.GetEnumerator();
                                while (dataEnum.MoveNext())
                                {
                                    var tv = dataEnum.Current;
                                    // Unlike the ConnectionInfo section, only string values are
                                    // printed here, so integer values in these records do not
                                    // appear.
                                    if (tv.TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataAsciiString)
                                        WriteToConsole($"      Value (String): {tv.Value}");
                                }
                            }
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorToConsole("Error reading StickStyler XData details", ex);
                        }
                    }
                }
                else
                {
                    WriteWarningToConsole("StickStylerSettings sub-dictionary not found");
                }

                // The numbered steps are printed guidance only. Nothing in this method saves,
                // closes or reopens the drawing.
                WriteSuccessToConsole("=== XData Persistence Verification Complete ===");
                WriteToConsole("");
                WriteToConsole("To fully test persistence:");
                WriteToConsole("1. Set a connection path and connect");
                WriteToConsole("2. Save the drawing (Ctrl+S)");
                WriteToConsole("3. Close the drawing");
                WriteToConsole("4. Reopen the drawing");
                WriteToConsole("5. Run CYVOTOR_GEOSTICKS command");
                WriteToConsole("6. Check if connection info is restored");
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Failed to verify XData persistence", ex);
            }
        }

        // Style library properties
        public string StyleLibraryPath
        {
            get => _styleLibraryPath;
            // SetProperty returns true only when the value actually changed, so the validate
            // command's can-execute is refreshed only then. The null-conditional makes this a
            // no-op before that command has been created.
            set { if (SetProperty(ref _styleLibraryPath, value)) _validateStyleLibraryCommand?.NotifyCanExecuteChanged(); }
        }

        public bool HasStyleLibrary
        {
            get => _hasStyleLibrary;
            set
            {
                // A change of this flag re-evaluates whether a new stick style can be created.
                if (SetProperty(ref _hasStyleLibrary, value))
                {
                    CreateNewStickStyleCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        public string StyleLibraryStatusMessage
        {
            get => _styleLibraryStatusMessage;
            set
            {
                // The companion flag is recomputed on every set, even when the message is
                // unchanged. Null or empty text hides the message, and any other text shows it.
                SetProperty(ref _styleLibraryStatusMessage, value);
                HasStyleLibraryStatusMessage = !string.IsNullOrEmpty(value);
            }
        }

        public bool HasStyleLibraryStatusMessage
        {
            get => _hasStyleLibraryStatusMessage;
            set => SetProperty(ref _hasStyleLibraryStatusMessage, value);
        }

        /// <summary>
        /// Kept separate from the message so the same text area can show success or error. Success
        /// paths set it to false and catch blocks set it to true.
        /// </summary>
        public bool HasStyleLibraryError
        {
            get => _hasStyleLibraryError;
            set => SetProperty(ref _hasStyleLibraryError, value);
        }

        // StickStyle management properties
        public ObservableCollection<string> AvailableStickStyles
        {
            // Replacing the collection raises a change notification, whereas
            // InitializeStickStylerData clears the existing instance in place.
            get => _availableStickStyles;
            set => SetProperty(ref _availableStickStyles, value);
        }

        public string SelectedStickStyle
        {
            get => _selectedStickStyle;
            set
            {
                // Setting the same value again does nothing. On a real change, the selection flag
                // is updated, the style is loaded, and then the preview command's can-execute is
                // refreshed, in that order. Null or empty clears the components through
                // LoadStickStyleDefinition.
                if (SetProperty(ref _selectedStickStyle, value))
                {
                    HasSelectedStickStyle = !string.IsNullOrEmpty(value);
                    LoadStickStyleDefinition(value);
                    UpdatePreviewCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        public bool HasSelectedStickStyle
        {
            get => _hasSelectedStickStyle;
            set
            {
                // This flag gates the five style- and header-level commands. Each one is refreshed
                // only when the flag actually flips.
                if (SetProperty(ref _hasSelectedStickStyle, value))
                {
                    RenameStickStyleCommand?.NotifyCanExecuteChanged();
                    DuplicateStickStyleCommand?.NotifyCanExecuteChanged();
                    DeleteStickStyleCommand?.NotifyCanExecuteChanged();
                    SaveStickStyleCommand?.NotifyCanExecuteChanged();
                    CreateHeaderComponentCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Holds the index of the active component tab for binding. It has no side effects.
        /// </summary>
        public int SelectedComponentTabIndex
        {
            get => _selectedComponentTabIndex;
            set => SetProperty(ref _selectedComponentTabIndex, value);
        }

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            set
            {
                // On a change to true with a style selected, the status line becomes "Unsaved
                // changes: <style>" and the error flag is cleared. A change to false leaves the
                // status message as it was.
                if (SetProperty(ref _hasUnsavedChanges, value))
                {
                    SaveStickStyleCommand?.NotifyCanExecuteChanged();
                    // Update status when changes are made
                    if (value && !string.IsNullOrEmpty(SelectedStickStyle))
                    {
                        StyleLibraryStatusMessage = $"Unsaved changes: {SelectedStickStyle}";
                        HasStyleLibraryError = false;
                    }
                }
            }
        }

        // Enum values for text component dropdowns
        public Array TextAttachmentPointValues => Enum.GetValues(typeof(TextAttachmentPoint));

        /// <summary>
        /// Enum.GetValues builds a new array on each get. These arrays supply the text-component
        /// dropdowns.
        /// </summary>
        public Array TextJustificationValues => Enum.GetValues(typeof(TextJustification));

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes all UI data from the current point table definition
        /// </summary>
        private void InitializeStickStylerData()
        {
            // The style list is cleared in place. The header list's backing field is assigned
            // directly, which bypasses SetProperty, so no HeaderComponents change notification is
            // raised at this point.
            WriteToConsole("Initializing StickStyler...");

            // Clear StickStyles dropdown
            _availableStickStyles.Clear();

            // Initialize empty components list
            _headerComponents = new ObservableCollection<StickStyleComponent>();

            // Initialize preview data
            InitializePreviewData();

            // Reset status
            StyleLibraryStatusMessage = "";
            // These go through their setters, so resetting HasStyleLibrary also refreshes the
            // create-style command when the flag changes.
            HasStyleLibrary = false;
            HasStyleLibraryError = false;
            HasUnsavedChanges = false;
        }

        /// <summary>
        /// Loads the definition for the selected StickStyle into the UI
        /// </summary>
        private void LoadStickStyleDefinition(string styleName)
        {
            // With no style name, the collection is replaced only if it holds items, which avoids
            // raising a change notification for an already empty list.
            if (string.IsNullOrEmpty(styleName))
            {
                // Clear all fields
                if (HeaderComponents != null && HeaderComponents.Count > 0)
                {
                    WriteToConsole("Clearing components - no style selected");
                    HeaderComponents = new ObservableCollection<StickStyleComponent>();
                }
                return;
            }

            try
            {
                WriteToConsole($"Loading style definition: {styleName}");
                // The flag is reset before loading, so a freshly loaded style starts clean.
                // Auto-selecting the first component during the load does not mark it dirty.
                HasUnsavedChanges = false;

                // Load components from XML file
                LoadHeaderComponents();

                // Always force preview refresh when style is selected
                // This ensures preview shows for existing styles even if component count hasn't changed
                if (HeaderComponents != null && HeaderComponents.Count > 0)
                {
                    // Loading fills the existing collection in place. A new instance with the same
                    // items is then assigned because SetProperty compares collections by
                    // reference, so only a different instance raises HeaderComponents changed.
                    WriteToConsole($"Forcing preview refresh for style: {styleName} ({HeaderComponents.Count} components)");
                    
                    // Create new collection to trigger PropertyChanged (needed for UpdatePreview)
                    var tempList = HeaderComponents.ToList();
                    HeaderComponents = new ObservableCollection<StickStyleComponent>(tempList);
                    
                    // Keep a single subscription on each component
                    foreach (var comp in HeaderComponents)
                    {
                        // LoadHeaderComponents has already subscribed each item. Removing before
                        // adding keeps exactly one handler per component: one handler becomes
                        // zero, then one again, never two.
                        comp.PropertyChanged -= Component_PropertyChanged;
                        comp.PropertyChanged += Component_PropertyChanged;
                    }
                }
                else
                {
                    // A style with no header components leaves the emptied collection in place,
                    // and no replacement is made.
                    WriteToConsole($"No components to display for style: {styleName}");
                }

                WriteToConsole($"Style loaded: {styleName}");
            }
            catch (Exception ex)
            {
                WriteErrorToConsole($"Error loading style definition: {styleName}", ex);
            }
        }

        /// <summary>
        /// Marks the current style as having unsaved changes
        /// </summary>
        private void MarkStyleAsDirty()
        {
            // The style is marked only when one is selected and it is not already dirty. Three
            // edits in a row therefore set the flag and write the log line once.
            if (HasSelectedStickStyle && !HasUnsavedChanges)
            {
                HasUnsavedChanges = true;
                WriteToConsole("Style marked as modified (unsaved changes)");
            }
        }

        /// <summary>
        /// Shows a dialog to prompt user for a text input
        /// </summary>
        /// <param name="defaultName">Default value for the input</param>
        /// <returns>Trimmed user input or null if cancelled</returns>
        private string PromptForStyleName(string defaultName)
        {
            // Builds a modal WPF window in code. ShowDialog below blocks until it closes. The
            // method also serves component renames, despite its name.
            var inputWindow = new System.Windows.Window
            {
                Title = "Style Name",
                Width = 350,
                Height = 150,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                WindowStyle = System.Windows.WindowStyle.ToolWindow
            };

            // Three auto-height rows hold, in order, the label, the text box and the button row.
            var grid = new System.Windows.Controls.Grid { Margin = new System.Windows.Thickness(10) };
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            var label = new System.Windows.Controls.TextBlock
            {
                Text = "Enter a name for the style:",
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            System.Windows.Controls.Grid.SetRow(label, 0);
            grid.Children.Add(label);

            // The text box starts with the current name so the user can edit it rather than retype
            // it.
            var textBox = new System.Windows.Controls.TextBox
            {
                Text = defaultName,
                Margin = new System.Windows.Thickness(0, 0, 0, 10),
                Padding = new System.Windows.Thickness(5)
            };
            System.Windows.Controls.Grid.SetRow(textBox, 1);
            grid.Children.Add(textBox);

            var buttonPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            var okButton = new System.Windows.Controls.Button
            {
                Content = "OK",
                Width = 75,
                Margin = new System.Windows.Thickness(0, 0, 5, 0),
                IsDefault = true
            };
            // IsDefault lets Enter trigger OK, and IsCancel on the other button lets Escape
            // trigger Cancel.
            okButton.Click += (s, e) =>
            {
                inputWindow.DialogResult = true;
                inputWindow.Close();
            };

            var cancelButton = new System.Windows.Controls.Button
            {
                Content = "Cancel",
                Width = 75,
                IsCancel = true
            };
            cancelButton.Click += (s, e) =>
            {
                inputWindow.DialogResult = false;
                inputWindow.Close();
            };

            buttonPanel.Children.Add(okButton);
            buttonPanel.Children.Add(cancelButton);
            System.Windows.Controls.Grid.SetRow(buttonPanel, 2);
            grid.Children.Add(buttonPanel);

            inputWindow.Content = grid;
            // The default text is selected so that typing replaces it outright.
            textBox.SelectAll();
            textBox.Focus();

            var result = inputWindow.ShowDialog();
            // ShowDialog returns a nullable bool, and only true counts as accepted. Cancel, Escape
            // or closing the window yields null. Whitespace-only input comes back as an empty
            // string, which callers reject with IsNullOrWhiteSpace.
            return result == true ? textBox.Text?.Trim() : null;
        }

        #endregion

        #region Header Components

        public ObservableCollection<StickStyleComponent> HeaderComponents
        {
            get => _headerComponents;
            // Assigning a new instance raises the notification the preview depends on. Adding to
            // or clearing the current instance does not raise this property's notification.
            set => SetProperty(ref _headerComponents, value);
        }

        public StickStyleComponent SelectedHeaderComponent
        {
            get => _selectedHeaderComponent;
            set
            {
                // The flag tracks whether a component is selected, so setting null disables the
                // component commands.
                if (SetProperty(ref _selectedHeaderComponent, value))
                {
                    HasSelectedHeaderComponent = value != null;
                }
            }
        }

        public bool HasSelectedHeaderComponent
        {
            get => _hasSelectedHeaderComponent;
            set
            {
                // The backing fields are used because the commands are created lazily. Before
                // first use they are null, and the refresh is skipped.
                if (SetProperty(ref _hasSelectedHeaderComponent, value))
                {
                    _renameHeaderComponentCommand?.NotifyCanExecuteChanged();
                    _duplicateHeaderComponentCommand?.NotifyCanExecuteChanged();
                    _deleteHeaderComponentCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field. The can-execute lambda
        /// reads the flag at the moment WPF asks, which is why the flag setters call
        /// NotifyCanExecuteChanged.
        /// </summary>
        public RelayCommand<string> CreateHeaderComponentCommand =>
            _createHeaderComponentCommand ?? (_createHeaderComponentCommand =
                new RelayCommand<string>(CreateHeaderComponent, _ => HasSelectedStickStyle));

        public RelayCommand DeleteHeaderComponentCommand =>
            _deleteHeaderComponentCommand ?? (_deleteHeaderComponentCommand =
                new RelayCommand(DeleteHeaderComponent, () => HasSelectedHeaderComponent));

        public RelayCommand RenameHeaderComponentCommand =>
            _renameHeaderComponentCommand ?? (_renameHeaderComponentCommand =
                new RelayCommand(RenameHeaderComponent, () => HasSelectedHeaderComponent));

        public RelayCommand DuplicateHeaderComponentCommand =>
            _duplicateHeaderComponentCommand ?? (_duplicateHeaderComponentCommand =
                new RelayCommand(DuplicateHeaderComponent, () => HasSelectedHeaderComponent));

        /// <summary>
        /// Rebuilds the list from the style library's "Header" section for the selected style. An
        /// exception is logged, and the collection may then hold only the components added before
        /// the failure.
        /// </summary>
        private void LoadHeaderComponents()
        {
            try
            {
                // Unsubscribe from old components before clearing
                foreach (var comp in HeaderComponents)
                {
                    // Handlers are removed before the items are dropped, so cleared components no
                    // longer trigger dirty marking or preview rebuilds.
                    comp.PropertyChanged -= Component_PropertyChanged;
                }

                HeaderComponents.Clear();

                // After the clear, a missing style name or library path leaves the list empty and
                // skips the library read.
                if (string.IsNullOrEmpty(SelectedStickStyle) || string.IsNullOrEmpty(StyleLibraryPath))
                    return;

                // Load all components from XML file
                var components = GeoSticksStyleLibrary.LoadComponents(StyleLibraryPath, SelectedStickStyle, "Header");

                foreach (var comp in components)
                {
                    // Subscribe to property changes on each component
                    comp.PropertyChanged += Component_PropertyChanged;
                    HeaderComponents.Add(comp);
                }

                // Auto-select first component if available
                if (HeaderComponents.Count > 0)
                {
                    // Selecting the first item also sets HasSelectedHeaderComponent, which enables
                    // rename, duplicate and delete.
                    SelectedHeaderComponent = HeaderComponents[0];
                }

                // The count reported is the number returned by the library, which matches the list
                // size when no exception occurred.
                WriteToConsole($"Loaded {components.Count} header component(s)");
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error loading header components", ex);
            }
        }

        // Called when any property of a component changes - triggers real-time preview update
        private void Component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When a component's property changes, recreate the collection to trigger preview update
            // This enables real-time preview when editing component properties in the left panel
            // Skip Name and Order changes - those haven't been committed yet (saved on LostFocus)
            if (e.PropertyName != nameof(StickStyleComponent.Name) && 
                e.PropertyName != nameof(StickStyleComponent.Order))
            {
                // Name and Order changes are excluded by the check above. Any other property
                // change, for example a text Size edit, marks the style dirty and rebuilds the
                // collection.
                MarkStyleAsDirty();

                // Recreate collection with same items to trigger PropertyChanged in the collection
                WriteToConsole($"Component '{sender}' property '{e.PropertyName}' changed - refreshing preview");
                // A new collection instance with the same items is assigned so SetProperty sees a
                // reference change and raises HeaderComponents changed, which drives the live
                // preview.
                var tempList = HeaderComponents.ToList();
                HeaderComponents = new ObservableCollection<StickStyleComponent>(tempList);
                
                // Keep a single subscription on each component
                foreach (var comp in HeaderComponents)
                {
                    // Removing and then re-adding keeps one handler per component even if a
                    // component was already subscribed.
                    comp.PropertyChanged -= Component_PropertyChanged;
                    comp.PropertyChanged += Component_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Generates a unique component name with .1 suffix if needed
        /// </summary>
        private string GetUniqueComponentName(string baseName)
        {
            // Matching is case-insensitive, and every existing component name must be non-null
            // because Equals is called on it.
            var existingNames = HeaderComponents.Select(c => c.Name).ToList();
            
            if (!existingNames.Any(n => n.Equals(baseName, StringComparison.OrdinalIgnoreCase)))
            {
                return baseName;
            }
            
            // Counting starts at 1. With existing "Text" and "Text.1", base "Text" tries "Text.1",
            // finds it taken, and returns "Text.2". Base "Text.1" yields "Text.1.1".
            int suffix = 1;
            string uniqueName;
            do
            {
                uniqueName = $"{baseName}.{suffix}";
                suffix++;
            } while (existingNames.Any(n => n.Equals(uniqueName, StringComparison.OrdinalIgnoreCase)));
            
            return uniqueName;
        }

        private void CreateHeaderComponent(string componentType)
        {
            try
            {
                // Guards against direct invocation; the command itself is disabled when no style
                // is selected.
                if (string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole("No style selected");
                    return;
                }

                WriteToConsole($"Creating {componentType} component in header...");

                StickStyleComponent newComponent = null;

                // Generate default name and ensure uniqueness
                string defaultName = componentType;
                // The component type string doubles as the default name, so the first Line is
                // named "Line" and the second "Line.1".
                string newName = GetUniqueComponentName(defaultName);

                // The type match is exact and case-sensitive. Any other string leaves newComponent
                // null, and the method ends without a message or library write.
                if (componentType == "Text")
                {
                    // Order is set to the current count, so with three components the new one gets
                    // Order 3 and sorts last.
                    newComponent = new TextComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count
                    };
                    // The library write happens before the in-memory add. If it throws, the
                    // collection is left unchanged and the catch reports the error.
                    GeoSticksStyleLibrary.AddTextComponent(StyleLibraryPath, SelectedStickStyle, "Header", (TextComponent)newComponent);
                }
                else if (componentType == "Line")
                {
                    newComponent = new LineComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count
                    };
                    GeoSticksStyleLibrary.AddLineComponent(StyleLibraryPath, SelectedStickStyle, "Header", (LineComponent)newComponent);
                }
                else if (componentType == "BlockInsertion")
                {
                    newComponent = new BlockInsertionComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count
                    };
                    GeoSticksStyleLibrary.AddBlockInsertionComponent(StyleLibraryPath, SelectedStickStyle, "Header", (BlockInsertionComponent)newComponent);
                }

                if (newComponent != null)
                {
                    // Subscribe to property changes for real-time preview
                    newComponent.PropertyChanged += Component_PropertyChanged;

                    // The item is added to the existing instance rather than by replacing the
                    // collection. Selecting it then enables the component commands.
                    HeaderComponents.Add(newComponent);
                    SelectedHeaderComponent = newComponent;
                    MarkStyleAsDirty();
                    WriteSuccessToConsole($"Created {componentType} component: {newName}");
                    StyleLibraryStatusMessage = $"Created {componentType} component";
                    HasStyleLibraryError = false;
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole($"Error creating component", ex);
                StyleLibraryStatusMessage = $"Error creating component: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }

        private void RenameHeaderComponent()
        {
            try
            {
                // Guards against direct invocation; the command is disabled when nothing is
                // selected.
                if (SelectedHeaderComponent == null)
                {
                    WriteWarningToConsole("No component selected to rename");
                    return;
                }

                WriteToConsole($"Renaming component: {SelectedHeaderComponent.Name}");

                string newName = PromptForStyleName(SelectedHeaderComponent.Name);
                // Null from a cancel and blank input are both treated as a cancelled rename.
                if (string.IsNullOrWhiteSpace(newName))
                {
                    WriteToConsole("Component rename cancelled");
                    return;
                }

                // The comparison ignores case, so a case-only change such as "text" to "Text"
                // counts as unchanged and is not applied.
                if (newName.Equals(SelectedHeaderComponent.Name, StringComparison.OrdinalIgnoreCase))
                {
                    WriteToConsole($"Component name unchanged");
                    return;
                }

                // Check for duplicate
                if (HeaderComponents.Any(c => c != SelectedHeaderComponent && c.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
                {
                    WriteWarningToConsole($"Component name '{newName}' already exists");
                    StyleLibraryStatusMessage = $"Component name already exists";
                    HasStyleLibraryError = true;
                    return;
                }

                var oldName = SelectedHeaderComponent.Name;
                // The in-memory name is set first. Component_PropertyChanged ignores Name, so this
                // neither marks the style dirty nor rebuilds the preview.
                SelectedHeaderComponent.Name = newName;

                // Save to XML
                GeoSticksStyleLibrary.UpdateComponentName(StyleLibraryPath, SelectedStickStyle, "Header", SelectedHeaderComponent.ID, newName);

                WriteSuccessToConsole($"Renamed component: '{oldName}' to '{newName}'");
                StyleLibraryStatusMessage = $"Renamed to: {newName}";
                HasStyleLibraryError = false;
                // The collection instance is unchanged, so the notification is raised by hand to
                // make bound views refresh the new name.
                OnPropertyChanged(nameof(HeaderComponents));
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error renaming component", ex);
                StyleLibraryStatusMessage = $"Error renaming: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }

        private void DuplicateHeaderComponent()
        {
            try
            {
                if (SelectedHeaderComponent == null)
                {
                    WriteWarningToConsole("No component selected to duplicate");
                    return;
                }

                WriteToConsole($"Duplicating component: {SelectedHeaderComponent.Name}");

                // Create duplicate with auto-generated unique name
                string baseName = SelectedHeaderComponent.Name;
                // The copy's name derives from the original's. Duplicating "Label" while "Label"
                // exists gives "Label.1".
                string newName = GetUniqueComponentName(baseName);
                
                StickStyleComponent duplicate = null;

                // Only these three component types are handled, tested in order. Any other type
                // leaves duplicate null, and nothing is written or added.
                if (SelectedHeaderComponent is TextComponent textComp)
                {
                    // The listed properties are copied one by one onto a new object. Name and
                    // Order are set fresh, with Order placing the copy last.
                    duplicate = new TextComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count,
                        Label = textComp.Label,
                        Color = textComp.Color,
                        TextStyle = textComp.TextStyle,
                        Size = textComp.Size,
                        AttachmentPoint = textComp.AttachmentPoint,
                        Justification = textComp.Justification,
                        OffsetX = textComp.OffsetX,
                        OffsetY = textComp.OffsetY,
                        Rotation = textComp.Rotation
                    };
                    // As with creation, the copy is written to the library before it joins the
                    // collection.
                    GeoSticksStyleLibrary.AddTextComponent(StyleLibraryPath, SelectedStickStyle, "Header", (TextComponent)duplicate);
                }
                else if (SelectedHeaderComponent is LineComponent lineComp)
                {
                    duplicate = new LineComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count,
                        Color = lineComp.Color,
                        LineWeight = lineComp.LineWeight,
                        LineType = lineComp.LineType,
                        StartOffsetX = lineComp.StartOffsetX,
                        StartOffsetY = lineComp.StartOffsetY,
                        Length = lineComp.Length,
                        Rotation = lineComp.Rotation
                    };
                    GeoSticksStyleLibrary.AddLineComponent(StyleLibraryPath, SelectedStickStyle, "Header", (LineComponent)duplicate);
                }
                else if (SelectedHeaderComponent is BlockInsertionComponent blockComp)
                {
                    duplicate = new BlockInsertionComponent
                    {
                        Name = newName,
                        Order = HeaderComponents.Count,
                        BlockName = blockComp.BlockName,
                        InsertOffsetX = blockComp.InsertOffsetX,
                        InsertOffsetY = blockComp.InsertOffsetY,
                        ScaleX = blockComp.ScaleX,
                        ScaleY = blockComp.ScaleY,
                        Rotation = blockComp.Rotation
                    };
                    GeoSticksStyleLibrary.AddBlockInsertionComponent(StyleLibraryPath, SelectedStickStyle, "Header", (BlockInsertionComponent)duplicate);
                }

                if (duplicate != null)
                {
                    // Subscribe to property changes for real-time preview
                    duplicate.PropertyChanged += Component_PropertyChanged;

                    // The duplicate is added and selected, which makes it the target of the next
                    // edit.
                    HeaderComponents.Add(duplicate);
                    SelectedHeaderComponent = duplicate;
                    MarkStyleAsDirty();
                    WriteSuccessToConsole($"Component duplicated: {newName}");
                    StyleLibraryStatusMessage = $"Duplicated: {newName}";
                    HasStyleLibraryError = false;
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error duplicating component", ex);
                StyleLibraryStatusMessage = $"Error duplicating: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }

        #endregion
    }
}
