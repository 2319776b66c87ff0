/*
 * Lets the user confirm and check a spreadsheet column mapping for stake points (worksheet,
 * location ID, easting, northing, collar elevation, depth), keep that mapping in the drawing, and
 * draw selected points as vertical sticks in a Civil 3D profile view. The point-table flow runs
 * validate, then confirm, then save the mapping as Xrecords in a sub-dictionary under a master
 * dictionary, then reload the full point data and switch the palette to its data-tables state;
 * edit sends the palette back to the defining state. Reading the Xrecords restores
 * PointTableDefinition from the same keys the save writes. The profile-view path takes the
 * selected points and the stored profile view and alignment IDs, and adds a polyline and a text
 * label for each point inside one transaction. Busy flags (IsValidating, IsProjectingPoints) are
 * set for the length of each long operation and reset in finally blocks.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using ExcelDataReader;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// ViewModel for GeoSticks Palette.
    /// Handles state management, workflows, and user interactions.
    /// </summary>
    public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
    {
        #region Stake Point Table Definition Methods 

        #region Command Implementations
        #region ConfirmPointTable
        /// <summary>
        /// Command: Confirms point table definition and saves to XData
        /// </summary>
        private void ConfirmPointTable()
        {
            // Saves first, then reloads, then changes state, so a failed save throws before the
            // palette leaves the defining state and the user sees the error in
            // PointTableStatusMessage instead of a half-confirmed table.
            try
            {
                // Echo the mapping being confirmed so the console shows exactly which column names
                // went into the save.
                WriteToConsole("=== Confirming Point Table ===");
                WriteToConsole($"Worksheet: {PointTableDefinition.WorksheetName}");
                WriteToConsole($"LocationID: {PointTableDefinition.LocationIdColumn}");
                WriteToConsole($"Easting: {PointTableDefinition.EastingColumn}");
                WriteToConsole($"Northing: {PointTableDefinition.NorthingColumn}");
                WriteToConsole($"Collar Elevation: {PointTableDefinition.CollarElevationColumn}");

                // Save to XData
                WriteToConsole("Saving to XData...");
                // Throws if the write transaction fails (the save rethrows after aborting), which
                // lands in the catch below.
                SavePointTableDefinitionToXData();

                // Reload full point data
                LoadFullPointData();

                // Switch to DataTables mode
                CurrentUIState = GeoSticksUIState.DataTables;
                // Only reached when the save, the reload and the state change all completed
                // without an exception.
                PointTableStatusMessage = "Point table definition saved successfully!";

                WriteSuccessToConsole("=== Point Table Confirmed ===");
            }
            catch (Exception ex)
            {
                // Any exception from saving, reloading or the state change ends up here;
                // CurrentUIState is left as it was if the save itself threw.
                PointTableStatusMessage = $"Error saving point table definition: {ex.Message}";
                WriteErrorToConsole("Error confirming point table", ex);
            }
        }
        #endregion ConfirmPointTable
        #endregion Command Implementations

        #region Validation Command
        /// <summary>
        /// Command to validate point table data
        /// </summary>
        public RelayCommand ValidatePointTableCommand =>
            new RelayCommand(ValidatePointTableData);

        /// <summary>
        /// Validates point table data after a short delay and with a progress indicator
        /// </summary>
        private async void ValidatePointTableData()
        {
            // Runs on the UI thread: flags and status are set first, the await lets the palette
            // redraw, then the validator runs on the preview rows and the outcome drives the
            // status text, the error panel and the confirm command's enabled state.
            try
            {
                // Set busy cursor
                IsValidating = true;
                // Clear the previous outcome so a stale error panel or result is not shown while
                // the new check runs.
                ShowValidationPanel = false;
                ValidationResult = null;
                PointTableStatusMessage = "Validating point table data...";

                WriteToConsole("=== Validating Point Table Data ===");

                // Ensure we have data loaded
                if (PreviewData == null || PreviewData.Rows.Count == 0)
                {
                    // Preview rows are only loaded here when none are present yet; rows already
                    // loaded are validated as they stand.
                    WriteToConsole("Loading preview data for validation...");
                    LoadPreviewData();
                }

                // enforced delay
                await System.Threading.Tasks.Task.Delay(100);

                // Validate the data
                var validationResult = PointTableValidator.ValidatePointTable(PreviewData, PointTableDefinition);
                // Stored before the branch below so bindings and the confirm command can see the
                // new outcome.
                ValidationResult = validationResult;

                // Display results
                if (validationResult.IsValid)
                {
                    // A passing result keeps the error panel hidden; the user then confirms as a
                    // separate step.
                    WriteSuccessToConsole("Validation passed!");
                    PointTableStatusMessage = "[OK] Validation passed - ready to confirm";
                    ShowValidationPanel = false;
                }
                else
                {
                    // Each error is also written on its own line; for example two errors give a
                    // summary line, two ERROR lines and a status of "2 error(s) found".
                    WriteErrorToConsole($"Validation failed with {validationResult.Errors.Count} error(s)", null);
                    foreach (var error in validationResult.Errors)
                    {
                        WriteToConsole($"  ERROR: {error}");
                    }

                    PointTableStatusMessage = $"[!] Validation failed - {validationResult.Errors.Count} error(s) found";
                    // The panel is only shown when there is at least one error to list.
                    ShowValidationPanel = true;
                }
                // Tells bound controls to re-query the confirm command's CanExecute now that
                // ValidationResult has changed, in both the pass and the fail case.
                _confirmPointTableCommand.NotifyCanExecuteChanged();
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown, so the finally block below always clears
                // the busy flag.
                WriteErrorToConsole("Error during validation", ex);
                PointTableStatusMessage = $"Error during validation: {ex.Message}";
            }
            finally
            {
                // Hide busy cursor
                IsValidating = false;
            }
        }

        #endregion Validation Command

        #region XData Operations

        /// <summary>
        /// Saves point table definition as a list with explicit dictionary structure
        /// </summary>
        private void SavePointTableDefinitionToXData()
        {
            // Replaces every record in the point-table sub-dictionary with six string Xrecords,
            // one per mapped column, inside one transaction under a document lock; the master
            // dictionary is created first if the cached field is empty.
            WriteToConsole("Saving Point Table Definition to XData...");
            WriteToConsole($"  WorksheetName: {PointTableDefinition.WorksheetName}");
            WriteToConsole($"  LocationIdColumn: {PointTableDefinition.LocationIdColumn}");
            WriteToConsole($"  EastingColumn: {PointTableDefinition.EastingColumn}");
            WriteToConsole($"  NorthingColumn: {PointTableDefinition.NorthingColumn}");
            WriteToConsole($"  CollarElevationColumn: {PointTableDefinition.CollarElevationColumn}");
            // Every saved value is logged before anything is written, so a failed save still shows
            // what was attempted.
            WriteToConsole($"  DepthColumn: {PointTableDefinition.DepthColumn}");

            // The active document at the moment of the call is the one written to.
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // A palette runs outside a command, so the document must be locked before the database
            // can be modified.
            using (doc.LockDocument())
            {
                // Get or create parent dictionary on the MASTER (create root container)
                if (xDataMaster == null)
                {
                    WriteToConsole("  xDataMaster is null, reinitializing...");
                    // Passing true asks the helper to create the master dictionary when it does
                    // not exist yet.
                    xDataMaster = C3Dxdata.GetXdataDictionary(xDataMasterName, true);
                    if (xDataMaster == null)
                    {
                        WriteErrorToConsole("Failed to create/find xDataMaster dictionary", null);
                        // Nothing is written and nothing is thrown when the master dictionary
                        // cannot be obtained; the error is only logged.
                        return;
                    }
                    WriteToConsole($"  xDataMaster reinitialized: {xDataMasterName}");
                }

                // Get or create sub-dictionary on the SUB DICTIONARY (create nested container)
                xDataSubPointTable = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubPointTableName, true);

                if (xDataSubPointTable != null)
                {
                    // The sub-dictionary reference is refreshed on every save, so the field always
                    // points at the container just written.
                    WriteToConsole($"Found/Created XData sub-dictionary: {xDataSubPointTableName}");

                    // Use a transaction to add the records
                    using (Transaction tr = xDataSubPointTable.Database.TransactionManager.StartTransaction())
                    {
                        // Any failure below aborts the whole transaction, so either all six
                        // records are replaced or none are.
                        try
                        {
                            // Open the dictionary for write
                            DBDictionary dict = (DBDictionary)tr.GetObject(
                                xDataSubPointTable.ObjectId,
                                OpenMode.ForWrite);

                            // Clear existing records first
                            WriteToConsole($"  Current record count in sub-dictionary: {dict.Count}");
                            // Keys are copied into a list first because removing entries while
                            // enumerating the dictionary itself would break the enumeration.
                            var keysToRemove = new System.Collections.Generic.List<string>();

                            foreach (DBDictionaryEntry entry in dict)
                            {
                                keysToRemove.Add(entry.Key);
                            }

                            // An empty sub-dictionary, such as on a first save, skips the removal
                            // loop.
                            if (keysToRemove.Count > 0)
                            {
                                WriteToConsole($"  Removing {keysToRemove.Count} existing records...");
                                foreach (string key in keysToRemove)
                                {
                                    // The ID must be read before Remove, since the key no longer
                                    // resolves afterwards.
                                    ObjectId oldId = dict.GetAt(key);
                                    dict.Remove(key);
                                    // Removing the entry only detaches the Xrecord; opening it for
                                    // write and erasing it keeps old records from being left
                                    // behind in the database.
                                    Autodesk.AutoCAD.DatabaseServices.DBObject oldObj = tr.GetObject(oldId, OpenMode.ForWrite);
                                    oldObj.Erase();
                                    WriteToConsole($"    Removed: {key}");
                                }
                            }

                            // Create and save simple key-value Xrecords
                            // WorksheetName
                            Xrecord wsRec = new Xrecord();
                            // Each record holds the key name under the application-name code and
                            // the value under the ASCII-string code; a null property is stored as
                            // an empty string, so reading it back gives "" rather than null.
                            wsRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "WorksheetName"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.WorksheetName ?? "")
                            });
                            // The key in the dictionary matches the name inside the record, which
                            // is how the reader finds each value.
                            dict.SetAt("WorksheetName", wsRec);
                            // Registers the new record with the transaction so it is written on
                            // commit and discarded on abort.
                            tr.AddNewlyCreatedDBObject(wsRec, true);
                            WriteToConsole("  Saved WorksheetName");

                            // LocationIdColumn
                            Xrecord locRec = new Xrecord();
                            // Same two-value layout as the worksheet record.
                            locRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "LocationIdColumn"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.LocationIdColumn ?? "")
                            });
                            dict.SetAt("LocationIdColumn", locRec);
                            tr.AddNewlyCreatedDBObject(locRec, true);
                            WriteToConsole("  Saved LocationIdColumn");

                            // EastingColumn
                            Xrecord eastRec = new Xrecord();
                            // Same two-value layout as the worksheet record.
                            eastRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "EastingColumn"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.EastingColumn ?? "")
                            });
                            dict.SetAt("EastingColumn", eastRec);
                            tr.AddNewlyCreatedDBObject(eastRec, true);
                            WriteToConsole("  Saved EastingColumn");

                            // NorthingColumn
                            Xrecord northRec = new Xrecord();
                            // Same two-value layout as the worksheet record.
                            northRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "NorthingColumn"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.NorthingColumn ?? "")
                            });
                            dict.SetAt("NorthingColumn", northRec);
                            tr.AddNewlyCreatedDBObject(northRec, true);
                            WriteToConsole("  Saved NorthingColumn");

                            // CollarElevationColumn
                            Xrecord collRec = new Xrecord();
                            // Same two-value layout as the worksheet record.
                            collRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CollarElevationColumn"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.CollarElevationColumn ?? "")
                            });
                            dict.SetAt("CollarElevationColumn", collRec);
                            tr.AddNewlyCreatedDBObject(collRec, true);
                            WriteToConsole("  Saved CollarElevationColumn");

                            // DepthColumn
                            Xrecord depthRec = new Xrecord();
                            // Same two-value layout as the worksheet record.
                            depthRec.Data = new ResultBuffer(new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DepthColumn"),
                                new TypedValue((int)DxfCode.ExtendedDataAsciiString, PointTableDefinition.DepthColumn ?? "")
                            });
                            dict.SetAt("DepthColumn", depthRec);
                            tr.AddNewlyCreatedDBObject(depthRec, true);
                            WriteToConsole("  Saved DepthColumn");

                            // Read before commit; with all old entries removed and six distinct
                            // keys added this is 6.
                            int recordCount = dict.Count;
                            tr.Commit();
                            WriteSuccessToConsole($"? Point table definition saved to XData ({recordCount} records)");
                        }
                        catch (System.Exception ex)
                        {
                            // Log, abort so no partial set of records is kept, then rethrow so
                            // ConfirmPointTable reports the failure.
                            WriteErrorToConsole($"Error in transaction while saving point table definition", ex);
                            tr.Abort();
                            throw;
                        }
                    }
                }
                else
                {
                    // Diagnostic branch: the sub-dictionary could not be obtained, so the code
                    // only inspects the named objects dictionary read-only to show how far the
                    // path exists.
                    WriteErrorToConsole($"ERROR: Failed to get/create xDataSubPointTable", null);
                    WriteToConsole($"  Parent dictionary name: {xDataMasterName}");
                    WriteToConsole($"  Sub dictionary name: {xDataSubPointTableName}");
                    WriteToConsole($"  xDataMaster exists: {xDataMaster != null}");

                    // Debug: try to find what's actually in the NOD
                    Database nodDb = doc.Database;
                    using (Transaction tr = nodDb.TransactionManager.StartTransaction())
                    {
                        // The named objects dictionary is the drawing's root dictionary; the
                        // master dictionary is expected as a direct entry in it.
                        DBDictionary nod = (DBDictionary)tr.GetObject(nodDb.NamedObjectsDictionaryId, OpenMode.ForRead);
                        bool parentExists = nod.Contains(xDataMasterName);
                        WriteToConsole($"  Parent dictionary '{xDataMasterName}' exists in NOD: {parentExists}");

                        // Only when the master exists is it opened to check for the
                        // sub-dictionary, which narrows down which level is missing.
                        if (parentExists)
                        {
                            DBDictionary parentDict = (DBDictionary)tr.GetObject(nod.GetAt(xDataMasterName), OpenMode.ForRead);
                            WriteToConsole($"  Parent dictionary entry count: {parentDict.Count}");
                            WriteToConsole($"  Sub-dictionary '{xDataSubPointTableName}' exists: {parentDict.Contains(xDataSubPointTableName)}");
                        }
                        // Committing ends the read-only transaction; nothing was modified.
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reads point table definition from XData using dictionary structure
        /// </summary>
        private void ReadPointTableDefinitionFromXData()
        {
            // Looks up the sub-dictionary without creating it and copies each of the six stored
            // strings into PointTableDefinition; every key is read on its own, so a missing key
            // only leaves that one property as it was.
            WriteToConsole("Reading Point Table Definition from XData...");

            // Get the sub-dictionary (read-only, don't create)
            xDataSubPointTable = C3Dxdata.GetSubXdataDictionary(
                xDataMasterName,
                xDataSubPointTableName,
                false);

            // Three outcomes: records present are read; no dictionary means the mapping is still
            // to be defined; an empty dictionary is only reported. In the last two cases
            // PointTableDefinition is not touched.
            if (xDataSubPointTable != null && xDataSubPointTable.Count > 0)
            {
                WriteToConsole($"Found XData sub-dictionary: {xDataSubPointTableName}");
                WriteToConsole($"XData record count: {xDataSubPointTable.Count}");

                // Read from dictionary with proper transaction
                using (Transaction tr = xDataSubPointTable.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Opened for read only; this method makes no changes to the drawing.
                        DBDictionary dict = (DBDictionary)tr.GetObject(
                            xDataSubPointTable.ObjectId,
                            OpenMode.ForRead);

                        WriteToConsole($"Reading from XData dictionary with {dict.Count} entries");

                        // WorksheetName
                        if (dict.Contains("WorksheetName"))
                        {
                            // Resolve the key to the Xrecord that the save stored under the same
                            // name.
                            ObjectId recId = dict.GetAt("WorksheetName");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);
                            // Walk the record's typed values looking for the stored value.
                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                // The first entry carries the key name under the application-name
                                // code, so only the ASCII-string entry is taken; for a record
                                // holding the key and "E", the property becomes "E".
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.WorksheetName = buf.Current.Value.ToString();

                                    WriteToConsole($"  Read WorksheetName: {PointTableDefinition.WorksheetName}");
                                    // Stop at the first string value; any later string entries are
                                    // ignored.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A missing key leaves the current worksheet name unchanged.
                            WriteWarningToConsole("  WorksheetName key not found in XData");
                        }

                        // LocationIdColumn
                        if (dict.Contains("LocationIdColumn"))
                        {
                            // Same lookup and scan as for the worksheet name.
                            ObjectId recId = dict.GetAt("LocationIdColumn");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);
                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.LocationIdColumn = buf.Current.Value.ToString();

                                    WriteToConsole($"  Read LocationIdColumn: {PointTableDefinition.LocationIdColumn}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WriteWarningToConsole("  LocationIdColumn key not found in XData");
                        }

                        // EastingColumn
                        if (dict.Contains("EastingColumn"))
                        {
                            // Same lookup and scan as for the worksheet name.
                            ObjectId recId = dict.GetAt("EastingColumn");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);
                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.EastingColumn = buf.Current.Value.ToString();
                                    WriteToConsole($"  Read EastingColumn: {PointTableDefinition.EastingColumn}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WriteWarningToConsole("  EastingColumn key not found in XData");
                        }

                        // NorthingColumn
                        if (dict.Contains("NorthingColumn"))
                        {
                            // Same lookup and scan as for the worksheet name.
                            ObjectId recId = dict.GetAt("NorthingColumn");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);

                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.NorthingColumn = buf.Current.Value.ToString();
                                    WriteToConsole($"  Read NorthingColumn: {PointTableDefinition.NorthingColumn}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WriteWarningToConsole("  NorthingColumn key not found in XData");
                        }

                        // CollarElevationColumn
                        if (dict.Contains("CollarElevationColumn"))
                        {
                            // Same lookup and scan as for the worksheet name.
                            ObjectId recId = dict.GetAt("CollarElevationColumn");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);
                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.CollarElevationColumn = buf.Current.Value.ToString();
                                    WriteToConsole($"  Read CollarElevationColumn: {PointTableDefinition.CollarElevationColumn}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WriteWarningToConsole("  CollarElevationColumn key not found in XData");
                        }

                        // DepthColumn
                        if (dict.Contains("DepthColumn"))
                        {
                            // Same lookup and scan as for the worksheet name.
                            ObjectId recId = dict.GetAt("DepthColumn");
                            Xrecord rec = (Xrecord)tr.GetObject(recId, OpenMode.ForRead);
                            ResultBufferEnumerator buf = rec.Data.GetEnumerator();
                            while (buf.MoveNext())
                            {
                                if (buf.Current.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    PointTableDefinition.DepthColumn = buf.Current.Value.ToString();
                                    WriteToConsole($"  Read DepthColumn: {PointTableDefinition.DepthColumn}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WriteWarningToConsole("  DepthColumn key not found in XData");
                        }

                        // Ends the read-only transaction without changes.
                        tr.Commit();
                        WriteSuccessToConsole("Successfully read point table definition from XData");
                    }
                    catch (System.Exception ex)
                    {
                        // Logged and not rethrown; properties assigned before the failure keep
                        // their new values.
                        WriteErrorToConsole("Error reading point table definition from XData", ex);
                    }
                }
            }
            else if (xDataSubPointTable == null)
            {
                WriteToConsole("No Point Table XData found - will need to define");
            }
            else
            {
                WriteToConsole($"Point Table XData dictionary exists but is empty ({xDataSubPointTable.Count} records)");
            }
        }

        #endregion XData Operations

        #region Edit Command

        /// <summary>
        /// Command to edit point table - allows redefining columns
        /// </summary>
        public RelayCommand EditPointTableCommand =>
            new RelayCommand(EditPointTable);

        /// <summary>
        /// Returns to the defining state but keeps PointTableDefinition, so the column pickers
        /// still show the current choices; the validation outcome and full point data are dropped
        /// so the user must validate and confirm again.
        /// </summary>
        private void EditPointTable()
        {
            // Switch to DefiningPointTable mode while preserving current definition
            CurrentUIState = GeoSticksUIState.DefiningPointTable;

            // Clear validation results and hide panel
            ValidationResult = null;
            // Hiding the panel together with clearing the result avoids showing an error list for
            // a result that no longer exists.
            ShowValidationPanel = false;

            // Clear the full point data so user can re-validate
            FullPointData = null;

            // Note: We do NOT clear PointTableDefinition - it's preserved so users can see what they chose

            WriteToConsole("Editing point table - preserving current column selections");
        }

        #endregion Edit Command

        #endregion Stake Point Table Definition Methods


        #region Profile View Tab Methods 

        #region Command Implementations
        /// <summary>
        /// Gate for adding sticks. Outside adding mode it is always false. With several profile
        /// views selected it depends only on buffer-selection mode and no run in progress, and the
        /// point count is not checked. With one view it needs a selected view and at least one
        /// point: for example adding mode on, one view selected and zero points gives false.
        /// </summary>
        private bool CanAddToProfileView()
        {
            if (!IsAddingMode) return false;

            if (HasMultipleSelectedProfileViews)
            {
                return IsBufferSelectionMode && !IsProjectingPoints;
            }

            return HasSelectedProfileView && SelectedPointsCount > 0 && !IsProjectingPoints;
        }

        /// <summary>
        /// Command: Add selected GeoSticks to the profile view
        /// </summary>
        private void AddToProfileView()
        {
            // Creates a stick and label for every selected point not already in the chosen profile
            // view, counts successes and errors, commits once, then refreshes the view list and
            // switches to viewing mode if anything was added.
            try
            {
                // CanAddToProfileView returns false while this is set; the finally block clears it
                // on every exit, including the early returns.
                IsProjectingPoints = true;
                ProfileViewStatusMessage = "Adding GeoSticks to profile view...";

                WriteToConsole("=== Adding GeoSticks to Profile View ===");

                // Get document and database
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;

                // Civil document handle for the active drawing.
                var civilDoc = CivilApplication.ActiveDocument;

                // Points already present in the view are skipped and add to neither counter.
                int successCount = 0;
                int errorCount = 0;

                // Get selected points
                var selectedPoints = AvailableGeoSticksPoints.Where(p => p.IsSelected).ToList();

                // Lock before writing entities from the palette, as in the save path.
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // An exception outside the per-point handler aborts every entity created
                        // in this run.
                        try
                        {
                            // Get the selected profile view
                            ProfileView profileView = tr.GetObject(_selectedProfileViewId, OpenMode.ForRead) as ProfileView;
                            // A missing view or one of another type gives null from the cast;
                            // returning here disposes the uncommitted transaction, so nothing is
                            // written, and the summary and reload below are skipped.
                            if (profileView == null)
                            {
                                WriteErrorToConsole("Profile view not found", null);
                                ProfileViewStatusMessage = "Error: Profile view not found";
                                return;
                            }

                            // Get the alignment
                            Alignment alignment = tr.GetObject(_selectedAlignmentId, OpenMode.ForRead) as Alignment;
                            // Same handling as a missing profile view.
                            if (alignment == null)
                            {
                                WriteErrorToConsole("Alignment not found", null);
                                ProfileViewStatusMessage = "Error: Alignment not found";
                                return;
                            }

                            // Get or create GeoSticks layer
                            ObjectId layerId = GetOrCreateLayer(tr, db, GEOSTICK_LAYER_NAME);

                            // Register XData application name
                            RegisterXDataApp(tr, db, GEOSTICK_XDATA_APPNAME);

                            // Get block table record for model space
                            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                            // Model space is opened for write because every new polyline and label
                            // is appended to it.
                            BlockTableRecord btr = tr.GetObject(
                                bt[BlockTableRecord.ModelSpace],
                                OpenMode.ForWrite) as BlockTableRecord;

                            WriteToConsole($"Profile View: {profileView.Name}");
                            WriteToConsole($"Adding {selectedPoints.Count} GeoStick(s)...");

                            // Create GeoSticks graphics for each selected point
                            foreach (var point in selectedPoints)
                            {
                                // A failure for one point is counted and the loop moves on to the
                                // next point.
                                try
                                {
                                    // Check if already exists
                                    if (GeoStickExistsInProfileView(tr, db, point.LocationId, _selectedProfileViewId))
                                    {
                                        // Prevents drawing a second stick for the same location in
                                        // the same profile view.
                                        WriteToConsole($"  ? {point.LocationId}: Already exists in this profile view");
                                        continue;
                                    }

                                    // Create the graphics
                                    ObjectId graphicsId = CreateGeoStickGraphics(tr, btr, profileView, alignment, point, layerId);

                                    // A null ID means the point had no station or its graphics
                                    // failed; for example five points with one duplicate and one
                                    // without a station give 3 added and 1 error.
                                    if (graphicsId != ObjectId.Null)
                                    {
                                        successCount++;
                                        WriteSuccessToConsole($"  ? {point.LocationId}: Station={point.Station:F2}, Elevation={point.Elevation:F2}, Depth={point.Depth:F2}");
                                    }
                                    else
                                    {
                                        errorCount++;
                                        WriteWarningToConsole($"  ? Failed to create GeoStick for {point.LocationId}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteErrorToConsole($"  Error adding GeoStick {point.LocationId}: {ex.Message}", ex);
                                    errorCount++;
                                }
                            }

                            // One commit writes all sticks and labels created in the loop
                            // together.
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Abort, report, then rethrow so the outer handler also logs it and
                            // the finally block runs.
                            tr.Abort();
                            WriteErrorToConsole($"Transaction aborted", ex);
                            ProfileViewStatusMessage = $"Error: {ex.Message}";
                            throw;
                        }
                    }
                }

                WriteSuccessToConsole($"=== GeoSticks Addition Complete ===");
                WriteToConsole($"  Added: {successCount}");
                WriteToConsole($"  Errors: {errorCount}");

                // The error count is appended only when non-zero, e.g. "Added 3 GeoStick(s) to
                // profile view (1 errors)".
                ProfileViewStatusMessage = $"? Added {successCount} GeoStick(s) to profile view";
                if (errorCount > 0)
                    ProfileViewStatusMessage += $" ({errorCount} errors)";

                // Reload the current GeoSticks display
                LoadCurrentGeoSticksInProfileView();

                // Switch back to Viewing mode to show added GeoSticks
                if (successCount > 0)
                {
                    // Stays in adding mode when nothing was added, so the user can adjust the
                    // selection and try again.
                    WriteToConsole("Switching to Viewing mode to show added GeoSticks");
                    IsViewingMode = true;
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error adding GeoSticks to profile view", ex);
                // Also reached from the rethrow above, so the status ends up showing the
                // transaction's error message.
                ProfileViewStatusMessage = $"Error: {ex.Message}";
            }
            finally
            {
                IsProjectingPoints = false;
            }
        }

        #endregion Command Implementations

        #region Profile View Methods

        /// <summary>
        /// Converts a point's station, collar elevation and depth into profile-view drawing
        /// coordinates, then appends a two-vertex polyline from collar down to the depth elevation
        /// and a text label above the collar, both tagged with the same XData. Returns the
        /// polyline's ID, or ObjectId.Null when there is no station or any step fails.
        /// </summary>
        private ObjectId CreateGeoStickGraphics(
    Transaction tr,
    BlockTableRecord btr,
    ProfileView profileView,
    Alignment alignment,
    GeoSticksPointNode pointNode,
    ObjectId layerId)
        {
            try
            {
                // Without a station the point cannot be placed along the profile, so nothing is
                // created.
                if (!pointNode.Station.HasValue)
                {
                    WriteWarningToConsole($"  {pointNode.LocationId}: No station value");
                    return ObjectId.Null;
                }

                double station = pointNode.Station.Value;
                // The bearing elevation is collar minus depth: collar 100.0 and depth 12.5 give
                // 87.5, which is below the collar for any positive depth.
                double collarElevation = pointNode.Elevation;
                // GeoSticks bearing: typically vertical from collar down
                // Always points DOWN from the collar (elevation < collar elevation)
                double bearingElevation = pointNode.Elevation - pointNode.Depth;

                // Get collar coordinates in profile view
                double profileCollarX = 0, profileCollarZ = 0;
                // Out-parameters for the view conversion; the second value of each pair is the
                // drawing Y.
                double profileBearingX = 0, profileBearingZ = 0;
                double profileTextX = 0, profileTextZ = 0;

                // Convert collar station and elevation to profile coordinates
                profileView.FindXYAtStationAndElevation(station, collarElevation, ref profileCollarX, ref profileCollarZ);
                // Same station for both ends, so the stick is vertical in the view; its length
                // follows the view's vertical scale.
                profileView.FindXYAtStationAndElevation(station, bearingElevation, ref profileBearingX, ref profileBearingZ);

                // Text position: slightly above the collar
                profileView.FindXYAtStationAndElevation(station, collarElevation + 1.0, ref profileTextX, ref profileTextZ);

                // Profile coordinates are drawn in the XY plane at Z = 0.
                Point3d collarPoint = new Point3d(profileCollarX, profileCollarZ, 0);
                Point3d bearingPoint = new Point3d(profileBearingX, profileBearingZ, 0);
                Point3d labelPoint = new Point3d(profileTextX, profileTextZ, 0);

                // Create the GeoSticks polyline (DOWN ONLY - from collar to bearing elevation)
                using (Polyline geoStickPoly = new Polyline())
                {
                    // Add vertex from collar (top) to bearing (bottom)
                    geoStickPoly.AddVertexAt(0, new Point2d(collarPoint.X, collarPoint.Y), 0, 0, 0);
                    // Zero bulge and zero widths give a straight segment of default width.
                    geoStickPoly.AddVertexAt(1, new Point2d(bearingPoint.X, bearingPoint.Y), 0, 0, 0);

                    // Set layer and color
                    geoStickPoly.Layer = GEOSTICK_LAYER_NAME;
                    // Color index 1 is red in the AutoCAD color index.
                    geoStickPoly.ColorIndex = 1;

                    // Add XData to mark this as a GeoStick
                    AddGeoStickXData(geoStickPoly, pointNode.LocationId, _selectedProfileViewId, pointNode.Station.Value);

                    // The polyline's ID is the return value; the label's ID is not returned.
                    ObjectId geoStickId = btr.AppendEntity(geoStickPoly);
                    tr.AddNewlyCreatedDBObject(geoStickPoly, true);

                    // Label the GeoStick just above the collar
                    using (DBText label = new DBText())
                    {
                        // The label sits one elevation unit above the collar at the same station.
                        label.Position = labelPoint;
                        label.Height = 2.0;
                        label.TextString = pointNode.LocationId;
                        label.Layer = GEOSTICK_LAYER_NAME;
                        label.ColorIndex = 1;
                        // With centre and bottom justification the text is placed by
                        // AlignmentPoint, so it is set to the same point as Position to centre the
                        // text just above the collar.
                        label.HorizontalMode = TextHorizontalMode.TextCenter;
                        label.VerticalMode = TextVerticalMode.TextBottom;
                        label.AlignmentPoint = labelPoint;

                        // The label gets the same tag as the polyline, so both carry the location
                        // ID, profile view handle and station.
                        AddGeoStickXData(label, pointNode.LocationId, _selectedProfileViewId, pointNode.Station.Value);
                        btr.AppendEntity(label);
                        tr.AddNewlyCreatedDBObject(label, true);
                    }

                    return geoStickId;
                }
            }
            catch (Exception ex)
            {
                // Logged and turned into a null ID, which the caller counts as an error.
                WriteErrorToConsole($"Error creating graphics for {pointNode.LocationId}: {ex.Message}", ex);
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Adds XData to identify a GeoStick entity
        /// </summary>
        private void AddGeoStickXData(
            Autodesk.AutoCAD.DatabaseServices.Entity entity,
            string locationId,
            ObjectId profileViewId,
            double station)
        {
            // Tags an entity with four XData values under the GeoStick application name: the
            // location ID as a string, the profile view handle, and the station as a real number.
            try
            {
                // Codes 1001, 1000, 1005 and 1040 are the DXF application-name, string, handle and
                // real XData codes; the app name must come first and must already be registered,
                // which AddToProfileView does before any entity is created.
                ResultBuffer rb = new ResultBuffer(
                    new TypedValue(1001, GEOSTICK_XDATA_APPNAME),  // App name
                    new TypedValue(1000, locationId),               // Location ID (string)
                    new TypedValue(1005, profileViewId.Handle.ToString()),  // Profile view handle
                    new TypedValue(1040, station)                   // Station (double)
                );

                // Assigning XData under this application name replaces any earlier XData the
                // entity held for the same name.
                entity.XData = rb;
                rb.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the entity is still appended even when the
                // tag could not be set.
                WriteErrorToConsole($"Error adding XData: {ex.Message}", ex);
            }
        }

        #endregion

        #endregion Profile View Tab Methods 
    }
}   // TordeLor.GeoSticks
