/*
 * Manages the GeoSticks style library file and builds a live preview of the selected style inside
 * the active AutoCAD drawing. Loading a library fills AvailableStickStyles and selects the first
 * style. Loading the point table fills AvailablePreviewGeoSticks with one entry per row. Selecting
 * a GeoStick, or running the update command, rebuilds a block named after SelectedStickStyle from
 * the current HeaderComponents and inserts it once at the model space origin. ClearPreviewBlock
 * finds that block again through the stored PreviewBlockName and erases its references, its
 * contents and its definition. Each operation reports its outcome through console messages and the
 * bound status and error flags instead of letting exceptions escape.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using CommunityToolkit.Mvvm.Input;
using TelnoNo;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// GeoSticksViewModel - Preview Block Partial Class
    /// 
    /// Handles:
    /// - Deleting header components from the selected style
    /// - Browsing, creating and loading the style library
    /// - Loading the GeoSticks available for preview from the point table
    /// - Creating preview block with GEOSTICK_PREVIEW_&lt;StyleName&gt;
    /// - Rendering HeaderComponents (Text, Line and Block insertion) to preview block
    /// - Clearing preview block when needed
    /// - Status messages and error handling
    /// </summary>
    public partial class GeoSticksViewModel : PaletteViewModel
    {
        /// <summary>
        /// Deletes the selected header component after confirmation
        /// </summary>
        private void DeleteHeaderComponent()
        {
            // Removes the selected header component from both the in-memory list and the library
            // file, but only after the user confirms; with nothing selected it only logs a
            // warning.
            try
            {
                if (SelectedHeaderComponent == null)
                {
                    WriteWarningToConsole("No component selected to delete");
                    return;
                }

                WriteToConsole($"Deleting component: {SelectedHeaderComponent.Name}");

                MessageBoxResult result = System.Windows.MessageBox.Show(
                    $"Are you sure you want to delete '{SelectedHeaderComponent.Name}'?",
                    "Delete Component",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                // Any answer other than Yes ends the method here, leaving the list and the file
                // untouched.
                if (result != MessageBoxResult.Yes)
                {
                    WriteToConsole("Deletion cancelled");
                    return;
                }

                // The id is read before the component leaves HeaderComponents, so the library
                // delete uses this component's id whatever the selection becomes afterwards.
                string componentId = SelectedHeaderComponent.ID;
                // Detaching the handler stops later edits to the removed object from reaching
                // Component_PropertyChanged.
                SelectedHeaderComponent.PropertyChanged -= Component_PropertyChanged;
                HeaderComponents.Remove(SelectedHeaderComponent);

                // The file-side delete is scoped to the selected style's "Header" section and runs
                // only after the list removal has succeeded.
                GeoSticksStyleLibrary.DeleteComponent(StyleLibraryPath, SelectedStickStyle, "Header", componentId);
                MarkStyleAsDirty();

                WriteSuccessToConsole("Component deleted");
                StyleLibraryStatusMessage = "Component deleted";
                HasStyleLibraryError = false;
            }
            catch (Exception ex)
            {
                // An exception from the library call lands here after the component has already
                // left HeaderComponents.
                WriteErrorToConsole("Error deleting component", ex);
                StyleLibraryStatusMessage = $"Error deleting: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }

        // ═══════════════════════════════════════════════════════════════════════════════
        // STYLE LIBRARY
        // ═══════════════════════════════════════════════════════════════════════════════

        public RelayCommand BrowseStyleLibraryCommand => new RelayCommand(BrowseForStyleLibrary);

        /// <summary>
        /// This property and BrowseStyleLibraryCommand build a new RelayCommand on every read.
        /// ValidateStyleLibraryCommand is created once and then reused.
        /// </summary>
        public RelayCommand CreateNewStyleLibraryCommand => new RelayCommand(CreateNewStyleLibrary);

        /// <summary>
        /// The command can only execute while StyleLibraryPath holds non-blank text, as
        /// CanValidateStyleLibrary checks.
        /// </summary>
        public RelayCommand ValidateStyleLibraryCommand => _validateStyleLibraryCommand ??= new RelayCommand(ValidateAndLoadStyleLibrary, CanValidateStyleLibrary);

        /// <summary>
        /// Lets the user pick an existing style library file
        /// </summary>
        private void BrowseForStyleLibrary()
        {
            // Lets the user pick an existing XML library and loads it. CheckFileExists makes the
            // dialog refuse names that do not exist, so LoadStyleLibrary normally receives a real
            // file.
            try
            {
                WriteToConsole("Browsing for style library...");

                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Select GeoSticks Style Library",
                    Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*",
                    DefaultExt = ".xml",
                    CheckFileExists = true
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both a cancel
                // and a null result as doing nothing.
                if (dialog.ShowDialog() == true)
                {
                    StyleLibraryPath = dialog.FileName;
                    LoadStyleLibrary();
                    WriteSuccessToConsole($"Selected library: {dialog.FileName}");
                    // This runs even when LoadStyleLibrary failed, because that method catches its
                    // own exceptions and reports them only through the status properties.
                    SaveStickStylerSettingsToXData();
                }
            }
            catch (Exception ex)
            {
                // Only a failure outside LoadStyleLibrary gets here, such as one from the dialog
                // or the settings save. HasStyleLibrary is cleared so the UI stops treating any
                // library as usable.
                WriteErrorToConsole("Error browsing for style library", ex);
                StyleLibraryStatusMessage = $"Error: {ex.Message}";
                HasStyleLibraryError = true;
                HasStyleLibrary = false;
            }
        }

        /// <summary>
        /// Creates a new style library file and loads it
        /// </summary>
        private void CreateNewStyleLibrary()
        {
            // Writes a fresh library file at the chosen path, then loads it through the same
            // LoadStyleLibrary path used for existing files.
            try
            {
                WriteToConsole("Creating new style library...");

                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Create New GeoSticks Style Library",
                    Filter = "XML Files (*.xml)|*.xml",
                    DefaultExt = ".xml",
                    FileName = "GeoSticksStyleLibrary.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    string filePath = dialog.FileName;
                    // If creating the file throws, StyleLibraryPath keeps its previous value
                    // because the assignment below is never reached.
                    GeoSticksStyleLibrary.CreateNewLibrary(filePath);

                    StyleLibraryPath = filePath;
                    LoadStyleLibrary();

                    WriteSuccessToConsole($"Created new style library: {filePath}");
                    // This message replaces whatever LoadStyleLibrary just wrote to the status.
                    StyleLibraryStatusMessage = "Library file created and loaded!";
                    HasStyleLibraryError = false;
                    SaveStickStylerSettingsToXData();
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error creating style library", ex);
                StyleLibraryStatusMessage = $"Error creating library: {ex.Message}";
                HasStyleLibraryError = true;
                HasStyleLibrary = false;
            }
        }

        private bool CanValidateStyleLibrary()
        {
            // Whitespace-only paths count as missing, matching the first check in
            // LoadStyleLibrary.
            return !string.IsNullOrWhiteSpace(StyleLibraryPath);
        }

        private void ValidateAndLoadStyleLibrary()
        {
            // Gives the validate command the same load logic used by browsing and creating.
            LoadStyleLibrary();
        }

        /// <summary>
        /// Validates the style library file and fills the list of available styles
        /// </summary>
        private void LoadStyleLibrary()
        {
            // Validates the file at StyleLibraryPath, then replaces AvailableStickStyles with the
            // style names it reports. Every exit sets StyleLibraryStatusMessage,
            // HasStyleLibraryError and HasStyleLibrary together, so the three always describe the
            // same outcome.
            try
            {
                if (string.IsNullOrWhiteSpace(StyleLibraryPath))
                {
                    WriteWarningToConsole("No library path specified");
                    StyleLibraryStatusMessage = "No library path specified";
                    HasStyleLibraryError = true;
                    HasStyleLibrary = false;
                    return;
                }

                // A path that no longer exists on disk is reported like a missing path, and the
                // current style list is left untouched.
                if (!File.Exists(StyleLibraryPath))
                {
                    WriteWarningToConsole("Style library file not found");
                    StyleLibraryStatusMessage = "Library file not found";
                    HasStyleLibraryError = true;
                    HasStyleLibrary = false;
                    return;
                }

                WriteToConsole($"Loading style library: {StyleLibraryPath}");

                // ValidateLibrary either returns the library name, version and style names, or
                // throws. The catch blocks below turn each exception type into a user-facing
                // message.
                StyleLibraryInfo libraryInfo = GeoSticksStyleLibrary.ValidateLibrary(StyleLibraryPath);

                // The list is cleared only after validation succeeds, so a bad file does not wipe
                // the styles from a previously loaded library.
                AvailableStickStyles.Clear();
                foreach (string styleName in libraryInfo.StyleNames)
                {
                    AvailableStickStyles.Add(styleName);
                }

                // The first style becomes selected. When the library has no styles,
                // SelectedStickStyle keeps its earlier value even though the list is now empty.
                if (AvailableStickStyles.Count > 0)
                {
                    SelectedStickStyle = AvailableStickStyles[0];
                }

                WriteSuccessToConsole($"Loaded library: {libraryInfo.Name} v{libraryInfo.Version}");
                StyleLibraryStatusMessage = "Library file loaded!";
                HasStyleLibraryError = false;
                HasStyleLibrary = true;
            }
            catch (InvalidOperationException ex)
            {
                // This handler must stay ahead of the general Exception catch; otherwise the
                // format error would be reported with the generic message.
                WriteErrorToConsole("Invalid library file format", ex);
                StyleLibraryStatusMessage = "Library file invalid - incorrect format";
                HasStyleLibraryError = true;
                HasStyleLibrary = false;
            }
            catch (XmlException ex)
            {
                // XmlException is not an InvalidOperationException, so malformed XML gets its own
                // message here instead of the format message above.
                WriteErrorToConsole("XML parsing error", ex);
                StyleLibraryStatusMessage = "Library file invalid - XML error";
                HasStyleLibraryError = true;
                HasStyleLibrary = false;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an I/O or access error, shows the raw exception
                // message.
                WriteErrorToConsole("Error loading style library", ex);
                StyleLibraryStatusMessage = $"Error loading library: {ex.Message}";
                HasStyleLibraryError = true;
                HasStyleLibrary = false;
            }
        }

        // ═══════════════════════════════════════════════════════════════════════════════
        // PREVIEW PROPERTIES AND COMMANDS
        // ═══════════════════════════════════════════════════════════════════════════════

        public ObservableCollection<GeoStick> AvailablePreviewGeoSticks
        {
            // HasAvailablePreviewGeoSticks is recomputed only when a different collection is
            // assigned, not when items are added to or removed from the current one.
            get => _availablePreviewGeoSticks;
            set
            {
                if (SetProperty(ref _availablePreviewGeoSticks, value))
                {
                    // A null collection counts as empty. For example, assigning a collection with
                    // three items sets the flag to true.
                    HasAvailablePreviewGeoSticks = value != null && value.Count > 0;
                }
            }
        }

        public GeoStick SelectedPreviewGeoStick
        {
            // Changing the selection refreshes the update command's can-execute state and, with
            // auto update on, rebuilds the preview immediately.
            get => _selectedPreviewGeoStick;
            set
            {
                // SetProperty returns false when the same GeoStick is assigned again, so
                // reselecting it does not trigger a rebuild.
                if (SetProperty(ref _selectedPreviewGeoStick, value))
                {
                    // The null-conditional skips this when UpdatePreviewCommand has never been
                    // read and so its backing command does not exist yet.
                    _updatePreviewCommand?.NotifyCanExecuteChanged();

                    // Clearing the selection to null never creates a preview, even with auto
                    // update on.
                    if (value != null && AutoUpdatePreview)
                    {
                        CreateOrUpdatePreviewBlock();
                    }
                }
            }
        }

        public bool HasAvailablePreviewGeoSticks
        {
            get => _hasAvailablePreviewGeoSticks;
            set => SetProperty(ref _hasAvailablePreviewGeoSticks, value);
        }

        public string PreviewStatusMessage
        {
            get => _previewStatusMessage;
            set
            {
                if (SetProperty(ref _previewStatusMessage, value))
                {
                    // The companion flag stays true for any non-empty message, so setting null or
                    // an empty string is what hides the status.
                    HasPreviewStatusMessage = !string.IsNullOrEmpty(value);
                }
            }
        }

        public bool HasPreviewStatusMessage
        {
            get => _hasPreviewStatusMessage;
            set => SetProperty(ref _hasPreviewStatusMessage, value);
        }

        public bool HasPreviewError
        {
            get => _hasPreviewError;
            set => SetProperty(ref _hasPreviewError, value);
        }

        public bool HasPreviewBlock
        {
            get => _hasPreviewBlock;
            // ClearPreviewBlockCommand's can-execute reads this flag. The methods below call
            // NotifyCanExecuteChanged after changing it, so bound buttons pick up the new state.
            set => SetProperty(ref _hasPreviewBlock, value);
        }

        public string PreviewBlockName
        {
            // Holds the name of the last block built by CreateOrUpdatePreviewBlock.
            // ClearPreviewBlock relies on this name to find the block, and sets it back to null
            // once the block is cleared.
            get => _previewBlockName;
            set => SetProperty(ref _previewBlockName, value);
        }

        public bool AutoUpdatePreview
        {
            get => _autoUpdatePreview;
            set => SetProperty(ref _autoUpdatePreview, value);
        }

        public RelayCommand RefreshPreviewGeoSticksCommand
        {
            get
            {
                // The command is created on first read and cached, so later reads return the same
                // instance.
                if (_refreshPreviewGeoSticksCommand == null)
                {
                    _refreshPreviewGeoSticksCommand = new RelayCommand(LoadAvailablePreviewGeoSticks);
                }
                return _refreshPreviewGeoSticksCommand;
            }
        }

        public RelayCommand ClearPreviewBlockCommand
        {
            get
            {
                if (_clearPreviewBlockCommand == null)
                {
                    // Clearing is only allowed while a preview exists, according to
                    // HasPreviewBlock.
                    _clearPreviewBlockCommand = new RelayCommand(ClearPreviewBlock, () => HasPreviewBlock);
                }
                return _clearPreviewBlockCommand;
            }
        }

        public RelayCommand UpdatePreviewCommand
        {
            get
            {
                if (_updatePreviewCommand == null)
                {
                    // This predicate checks the same two conditions that
                    // CreateOrUpdatePreviewBlock tests before doing any work.
                    _updatePreviewCommand = new RelayCommand(
                        () => CreateOrUpdatePreviewBlock(),
                        () => SelectedPreviewGeoStick != null && !string.IsNullOrEmpty(SelectedStickStyle));
                }
                return _updatePreviewCommand;
            }
        }

        /// <summary>
        /// Initializes preview state
        /// </summary>
        private void InitializePreviewData()
        {
            // Writing the backing fields directly bypasses the setters. No change notifications
            // fire, and HasAvailablePreviewGeoSticks is not recomputed here.
            _availablePreviewGeoSticks = new ObservableCollection<GeoStick>();
            _previewBlockId = ObjectId.Null;
            _autoUpdatePreview = true;
        }

        /// <summary>
        /// Refreshes the preview block if auto update is on and a preview exists
        /// </summary>
        private void UpdatePreview()
        {
            // Only rebuilds a preview that already exists, so header edits never create a block
            // before the user has asked for one.
            if (AutoUpdatePreview && HasPreviewBlock && SelectedPreviewGeoStick != null)
            {
                CreateOrUpdatePreviewBlock();
            }
        }

        /// <summary>
        /// Loads the GeoSticks available for preview from the point table data
        /// </summary>
        private void LoadAvailablePreviewGeoSticks()
        {
            // Builds a new GeoStick list with one entry per point table row that has a non-empty
            // location id. The fresh list is then assigned through the property setter so the
            // availability flag is recomputed.
            try
            {
                WriteToConsole("Loading available GeoSticks for preview...");

                // The old collection is emptied first, so any view still bound to it shows nothing
                // even if an exception stops the load.
                AvailablePreviewGeoSticks?.Clear();
                ObservableCollection<GeoStick> geoSticks = new ObservableCollection<GeoStick>();

                // Missing point data is checked before the table definition. An empty table
                // therefore reports "Define Point Table first" even when the definition is also
                // invalid.
                if (FullPointData == null || FullPointData.Rows.Count == 0)
                {
                    PreviewStatusMessage = "No GeoSticks available. Define Point Table first.";
                    HasPreviewError = true;
                    WriteWarningToConsole("No point data available for preview");
                    // The empty list is still assigned, so HasAvailablePreviewGeoSticks becomes
                    // false.
                    AvailablePreviewGeoSticks = geoSticks;
                    return;
                }

                if (PointTableDefinition == null || !PointTableDefinition.IsValid)
                {
                    PreviewStatusMessage = "Point Table definition invalid.";
                    HasPreviewError = true;
                    WriteWarningToConsole("Point table definition not valid");
                    AvailablePreviewGeoSticks = geoSticks;
                    return;
                }

                // Each row is handled in its own try, so one bad row is logged and skipped while
                // the remaining rows still load.
                foreach (DataRow row in FullPointData.Rows)
                {
                    try
                    {
                        // A DBNull cell converts to an empty string and a missing column throws.
                        // In both cases the row produces no GeoStick.
                        string locationId = row[PointTableDefinition.LocationIdColumn]?.ToString();
                        if (string.IsNullOrEmpty(locationId))
                        {
                            continue;
                        }

                        GeoStick geoStick = new GeoStick
                        {
                            Name = locationId,
                            Description = $"GeoStick at {locationId}"
                        };
                        // Rows that share a location id each add their own entry, because
                        // duplicates are not merged.
                        geoSticks.Add(geoStick);
                    }
                    catch (Exception ex)
                    {
                        WriteErrorToConsole($"Error loading GeoStick from row: {ex.Message}", ex);
                    }
                }

                // Assigning a different collection instance fires the setter, which sets
                // HasAvailablePreviewGeoSticks from the new count.
                AvailablePreviewGeoSticks = geoSticks;

                if (geoSticks.Count > 0)
                {
                    PreviewStatusMessage = $"Loaded {geoSticks.Count} GeoStick(s)";
                    HasPreviewError = false;
                    WriteSuccessToConsole($"Loaded {geoSticks.Count} GeoSticks for preview");
                }
                else
                {
                    PreviewStatusMessage = "No valid GeoSticks found in Point Table";
                    HasPreviewError = true;
                    WriteWarningToConsole("No valid GeoSticks found");
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error loading preview GeoSticks", ex);
                PreviewStatusMessage = $"Error: {ex.Message}";
                HasPreviewError = true;
            }
        }

        /// <summary>
        /// Creates or updates the GEOSTICK_PREVIEW_&lt;StyleName&gt; block
        /// </summary>
        private void CreateOrUpdatePreviewBlock()
        {
            // Builds the preview inside one transaction. It finds or creates the block definition,
            // empties it, renders the header components sorted by Order, and makes sure model
            // space holds a reference to the block. UI state changes only after the commit
            // succeeds.
            try
            {
                if (SelectedPreviewGeoStick == null || string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole("Cannot create preview: No GeoStick or Style selected");
                    return;
                }

                WriteToConsole($"Creating preview block for {SelectedPreviewGeoStick.Name}...");
                WriteToConsole($"  Style: {SelectedStickStyle}");
                WriteToConsole($"  Header components: {HeaderComponents?.Count ?? 0}");

                // The preview always targets whichever drawing is active when the method runs.
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                // Changes made from palette code need a document lock. Without it, AutoCAD rejects
                // writes to the database.
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                            // The name depends only on the style: style "Standard" gives
                            // GEOSTICK_PREVIEW_Standard. Each style therefore keeps its own block,
                            // and switching GeoSticks reuses that style's block.
                            string previewBlockName = $"GEOSTICK_PREVIEW_{SelectedStickStyle}";
                            // The name is stored before any drawing change, so ClearPreviewBlock
                            // can locate the block later by the same name.
                            PreviewBlockName = previewBlockName;

                            BlockTableRecord previewBtr;

                            if (bt.Has(previewBlockName))
                            {
                                WriteToConsole($"Updating existing preview block: {previewBlockName}");

                                ObjectId oldBlockId = bt[previewBlockName];
                                previewBtr = tr.GetObject(oldBlockId, OpenMode.ForWrite) as BlockTableRecord;

                                // Erase all entities in existing block
                                foreach (ObjectId entId in previewBtr)
                                {
                                    // Existing contents are erased instead of recreating the
                                    // definition, so references already in the drawing keep
                                    // pointing at the same block record.
                                    var ent = tr.GetObject(entId, OpenMode.ForWrite) as Entity;
                                    ent?.Erase();
                                }
                            }
                            else
                            {
                                WriteToConsole($"Creating new preview block: {previewBlockName}");

                                // Create new block definition
                                bt.UpgradeOpen();
                                // The block table was opened for read, so it has to be upgraded to
                                // write before a new record can be added to it.
                                previewBtr = new BlockTableRecord();
                                previewBtr.Name = previewBlockName;
                                bt.Add(previewBtr);
                                // Registering the new record with the transaction makes it commit
                                // or abort together with everything else done here.
                                tr.AddNewlyCreatedDBObject(previewBtr, true);
                            }

                            // ═══════════════════════════════════════════════════════════
                            // RENDER HEADER COMPONENTS TO PREVIEW BLOCK
                            // ═══════════════════════════════════════════════════════════

                            if (HeaderComponents != null && HeaderComponents.Count > 0)
                            {
                                // Components are turned into entities inside the preview block
                                // definition, not directly in model space.
                                WriteToConsole($"Rendering {HeaderComponents.Count} header component(s)...");

                                // Sort components by Order and render each one
                                foreach (StickStyleComponent component in HeaderComponents.OrderBy(c => c.Order).ToList())
                                {
                                    // OrderBy is a stable sort, so components with equal Order
                                    // keep their list order. ToList takes a snapshot before
                                    // rendering starts.
                                    try
                                    {
                                        // Components that match none of the three types are
                                        // skipped without any message.
                                        if (component is TextComponent textComp)
                                        {
                                            // COORDINATE_TOLERANCE is passed as the scale factor
                                            // that each renderer multiplies into offsets, lengths
                                            // and sizes.
                                            RenderTextComponent(textComp, previewBtr, tr, COORDINATE_TOLERANCE);
                                        }
                                        else if (component is LineComponent lineComp)
                                        {
                                            RenderLineComponent(lineComp, previewBtr, tr, COORDINATE_TOLERANCE);
                                        }
                                        else if (component is BlockInsertionComponent blockComp)
                                        {
                                            RenderBlockInsertionComponent(blockComp, previewBtr, tr, COORDINATE_TOLERANCE);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing component is logged and the loop continues, so
                                        // the other components still render and the transaction
                                        // can still commit.
                                        WriteErrorToConsole($"Error rendering component {component.Name}: {ex.Message}", ex);
                                    }
                                }
                            }
                            else
                            {
                                // Fallback: render simple placeholder if no components
                                WriteToConsole("No header components - creating fallback text");

                                // Without any components the block would be empty, so a
                                // placeholder MText centred at the block origin is added instead.
                                MText placeholderText = new MText();
                                // Each \P in the contents is an MText paragraph break, which puts
                                // the GeoStick name, the style and the note on three separate
                                // lines.
                                placeholderText.Contents = $"Preview: {SelectedPreviewGeoStick.Name}\\PStyle: {SelectedStickStyle}\\P(No components defined)";
                                placeholderText.Location = Point3d.Origin;
                                // The placeholder uses this fixed height, independent of the scale
                                // passed to the renderers.
                                placeholderText.TextHeight = 0.0025;
                                placeholderText.Attachment = AttachmentPoint.MiddleCenter;
                                previewBtr.AppendEntity(placeholderText);
                                tr.AddNewlyCreatedDBObject(placeholderText, true);
                            }

                            // Insert the preview block at origin
                            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                            // Model space is searched for a reference to this block. Only the
                            // first one found is recorded, and nothing new is inserted if one
                            // exists.
                            bool blockAlreadyInserted = false;
                            foreach (ObjectId objId in ms)
                            {
                                BlockReference br = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                                // Objects that are not block references come back as null from the
                                // cast and are skipped.
                                if (br != null && br.Name == previewBlockName)
                                {
                                    blockAlreadyInserted = true;
                                    _previewBlockId = objId;
                                    break;
                                }
                            }

                            if (!blockAlreadyInserted)
                            {
                                // A new reference is placed at the origin only when none exists.
                                // Any existing reference displays the rebuilt definition without
                                // being touched.
                                BlockReference blockRef = new BlockReference(
                                    Point3d.Origin,
                                    previewBtr.ObjectId
                                );

                                ms.AppendEntity(blockRef);
                                tr.AddNewlyCreatedDBObject(blockRef, true);
                                _previewBlockId = blockRef.ObjectId;

                                WriteToConsole($"Inserted preview block at origin");
                            }
                            else
                            {
                                WriteToConsole($"Updated existing preview block insertion");
                            }

                            // The flags and status change only after a successful commit, so a
                            // failed rebuild leaves HasPreviewBlock unchanged.
                            tr.Commit();

                            HasPreviewBlock = true;
                            PreviewStatusMessage = $"Preview created for {SelectedPreviewGeoStick.Name}";
                            HasPreviewError = false;
                            // Notifying here lets the clear button become enabled now that
                            // HasPreviewBlock is true.
                            _clearPreviewBlockCommand?.NotifyCanExecuteChanged();

                            WriteSuccessToConsole($"Preview block created/updated: {previewBlockName}");
                        }
                        catch
                        {
                            // The transaction is aborted so no partial changes reach the drawing.
                            // The rethrow sends the error to the outer handler, which reports it.
                            tr.Abort();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the preview status without rethrowing, so the
                // caller, such as a property setter, continues normally.
                WriteErrorToConsole("Error creating preview block", ex);
                PreviewStatusMessage = $"Error: {ex.Message}";
                HasPreviewError = true;
            }
        }

        /// <summary>
        /// Clears the preview block
        /// </summary>
        private void ClearPreviewBlock()
        {
            // Removes every model space reference to the stored preview block, then its contents
            // and its definition, and finally resets the preview state.
            try
            {
                // PreviewBlockName is null after a clear or before any preview has been built, so
                // there is nothing to look up.
                if (string.IsNullOrEmpty(PreviewBlockName))
                {
                    WriteWarningToConsole("No preview block to clear");
                    return;
                }

                WriteToConsole($"Clearing preview block: {PreviewBlockName}");

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                            // When the block is already gone from the drawing, this step is
                            // skipped but the state below is still reset.
                            if (bt.Has(PreviewBlockName))
                            {
                                // Delete any inserted references
                                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                                // The matching ids are collected first, and only those references
                                // are then opened for write.
                                List<ObjectId> refsToDelete = new List<ObjectId>();
                                foreach (ObjectId objId in ms)
                                {
                                    BlockReference br = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                                    if (br != null && br.Name == PreviewBlockName)
                                    {
                                        refsToDelete.Add(objId);
                                    }
                                }

                                // References are erased before the definition, so no model space
                                // insert is left pointing at an erased block.
                                foreach (ObjectId refId in refsToDelete)
                                {
                                    var ref_ent = tr.GetObject(refId, OpenMode.ForWrite) as Entity;
                                    ref_ent?.Erase();
                                }

                                // Erase block definition
                                ObjectId blockDefId = bt[PreviewBlockName];
                                // The definition is opened for write so its contents and then the
                                // record itself can be erased.
                                BlockTableRecord btr = tr.GetObject(blockDefId, OpenMode.ForWrite) as BlockTableRecord;

                                // Erase all entities in block
                                foreach (ObjectId entId in btr)
                                {
                                    var ent = tr.GetObject(entId, OpenMode.ForWrite) as Entity;
                                    ent?.Erase();
                                }

                                // Erasing the record removes the name from the block table once
                                // the transaction commits, so the next preview creates it fresh.
                                btr.Erase();

                                WriteSuccessToConsole($"Cleared preview block: {PreviewBlockName}");
                            }

                            // The commit also runs when no block was found, which then amounts to
                            // a no-op.
                            tr.Commit();

                            // Resetting these values disables the clear command and makes the next
                            // build start from no stored name.
                            HasPreviewBlock = false;
                            PreviewBlockName = null;
                            _previewBlockId = ObjectId.Null;
                            PreviewStatusMessage = "Preview block cleared";
                            HasPreviewError = false;
                            _clearPreviewBlockCommand?.NotifyCanExecuteChanged();
                        }
                        catch
                        {
                            tr.Abort();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When the clear fails, the transaction has been aborted and HasPreviewBlock stays
                // true, so the user can retry.
                WriteErrorToConsole("Error clearing preview block", ex);
                PreviewStatusMessage = $"Error clearing: {ex.Message}";
                HasPreviewError = true;
            }
        }

        // ═══════════════════════════════════════════════════════════════════════════════
        // RENDERING HELPERS
        // ═══════════════════════════════════════════════════════════════════════════════

        /// <summary>
        /// Render a TextComponent as MText in the preview block
        /// </summary>
        private void RenderTextComponent(TextComponent textComp, BlockTableRecord btr,
                                        Transaction tr, double scale)
        {
            // Builds one MText from the component's label, offsets, size, style, attachment,
            // rotation and color, and adds it to the block definition inside the caller's
            // transaction.
            WriteToConsole($"  Rendering Text: {textComp.Name}");

            MText mtext = new MText();

            // Replace placeholders in label
            string displayLabel = textComp.Label?.Replace("{LocationId}", SelectedPreviewGeoStick?.Name ?? "");
            // Every {LocationId} token is replaced by the selected GeoStick's name. For example,
            // "BH-{LocationId}" with name P12 becomes "BH-P12". A null label shows as "Label".
            mtext.Contents = displayLabel ?? "Label";

            // Position
            double finalX = textComp.OffsetX * scale;
            // Offsets are multiplied by scale. For example, with scale 0.5, an OffsetX of 4 and an
            // OffsetY of 2 give a location of (2, 1).
            double finalY = textComp.OffsetY * scale;

            mtext.Location = new Point3d(finalX, finalY, 0);
            // The text height is scaled the same way as the position, and the rotation set below
            // is converted from degrees to radians, so 90 becomes about 1.5708.
            mtext.TextHeight = textComp.Size * scale;

            // Text style
            try
            {
                // The text style is applied only when the style table already has that name. Any
                // exception from the lookup is swallowed and the text keeps its initial style.
                Database curDb = btr.Database;
                TextStyleTable tst = tr.GetObject(curDb.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;

                if (tst.Has(textComp.TextStyle))
                {
                    mtext.TextStyleId = tst[textComp.TextStyle];
                }
            }
            catch { }

            // Attachment
            mtext.Attachment = ConvertToAttachmentPoint(textComp.AttachmentPoint);

            // Rotation (convert from degrees to radians)
            mtext.Rotation = textComp.Rotation * (Math.PI / 180.0);

            // Color
            try
            {
                // If the color conversion throws, the error is swallowed and the MText keeps its
                // initial color.
                mtext.Color = ConvertToAcadColor(textComp.Color);
            }
            catch { }

            // The entity has to be appended to the block and registered with the transaction;
            // without this step it is never written to the drawing.
            btr.AppendEntity(mtext);
            tr.AddNewlyCreatedDBObject(mtext, true);

            WriteToConsole($"    Text rendered at ({finalX:F3}, {finalY:F3})");
        }

        /// <summary>
        /// Render a LineComponent as Line in the preview block
        /// </summary>
        private void RenderLineComponent(LineComponent lineComp, BlockTableRecord btr,
                                        Transaction tr, double scale)
        {
            // Draws one Line that starts at the scaled offset and runs for the scaled length in
            // the direction of the component's rotation.
            WriteToConsole($"  Rendering Line: {lineComp.Name}");

            // Calculate start point
            double startX = lineComp.StartOffsetX * scale;
            double startY = lineComp.StartOffsetY * scale;

            // Calculate end point based on rotation and length
            double length = lineComp.Length * scale;
            double rotationRad = lineComp.Rotation * (Math.PI / 180.0);

            // Calculate end point using trigonometry
            double endX = startX + length * Math.Cos(rotationRad);
            // With scale 1, start (1, 2), length 3 and rotation 90°, the end point is (1 + 3·cos
            // 90°, 2 + 3·sin 90°), which is (1, 5).
            double endY = startY + length * Math.Sin(rotationRad);

            // Create line entity
            Point3d startPoint = new Point3d(startX, startY, 0);
            Point3d endPoint = new Point3d(endX, endY, 0);

            Line line = new Line(startPoint, endPoint);

            // Color
            try
            {
                // A failed color conversion is swallowed and the line keeps its initial color. The
                // line weight below is set without this guard.
                line.Color = ConvertToAcadColor(lineComp.Color);
            }
            catch { }

            // Line weight
            line.LineWeight = ConvertToLineWeight(lineComp.LineWeight);

            // Linetype
            try
            {
                // The linetype is applied only when the drawing already has it. A missing name or
                // a failed lookup leaves the line's linetype unchanged.
                Database curDb = btr.Database;
                LinetypeTable ltt = tr.GetObject(curDb.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;

                if (ltt.Has(lineComp.LineType))
                {
                    line.LinetypeId = ltt[lineComp.LineType];
                }
            }
            catch { }

            // Like the text, the line is added to the block definition and registered with the
            // caller's transaction, so it commits or aborts together with the rest of the preview.
            btr.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);

            WriteToConsole($"    Line rendered from ({startX:F3}, {startY:F3}) to ({endX:F3}, {endY:F3})");
        }
    }
}
