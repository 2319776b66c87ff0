/*
 * Imports the rows of a loaded point table into the active Civil 3D drawing as COGO points, and
 * saves the column-matching patterns into the drawing's XData dictionaries. The insert run opens
 * one locked transaction. It gathers the existing point numbers, makes sure a point group exists
 * whose query selects the tagged points, and then takes each row as a new, moved or unchanged
 * point. Points are matched by a raw description built from the prefix and the row's LocationID.
 * The refresh command runs the same lookup read-only and reports how many points exist and how
 * many sit away from the table's coordinates. IsInsertingPoints, together with the insert
 * command's CanExecute, stops a second run while one is active.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using TelnoNo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DataTable = System.Data.DataTable;
using Diagnostics = System.Diagnostics;

namespace TordeLor.GeoSticks
{
  /// <summary>
  /// ViewModel for GeoSticks palette with full functionality
  /// </summary>
  public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
  {
    // XData sub-dictionary for point insertion tracking
    private DBDictionary xDataSubColumnMatching;
    
    // Point insertion properties
    private bool _isInsertingPoints = false;
    /// <summary>
    /// Status line shown after a run; both the insert run and the refresh overwrite it, so it
    /// reflects only the most recent of the two.
    /// </summary>
    private string _insertionStatusMessage = "";
    /// <summary>
    /// After an insert run this holds new plus moved points; after a refresh it holds the number of
    /// table rows whose tagged point was found.
    /// </summary>
    private int _pointsInsertedCount = 0;
    
    // Point group name constant
    private const string GEOSTICKS_POINT_PREFIX = "GeoSticks_";
    
    // Coordinate tolerance for comparison
    private const double COORDINATE_TOLERANCE = 0.001;

    // Connection and XData state
    private GeoStickConnection connectionInfo = new GeoStickConnection();
    private bool uiconnectDB;
    private DBDictionary xDataMaster;
    private DBDictionary xDataSubConnectionInfo;
    private DBDictionary xDataSubPointTable;
    private DBDictionary xDataSubGeoDataTables;
    private DBDictionary xDataSubStickStyler;

    // Point table state
    private GeoSticksUIState _currentUIState;
    private ExcelWorksheetInfo _selectedWorksheet;
    private bool _isWorksheetSelected;
    private string _pointTableStatusMessage;
    private bool _hasPointTableStatusMessage;
    private DataTable _previewData;
    private bool _hasPreviewData;
    private DataTable _fullPointData;
    private PointTableValidationResult _validationResult;
    private bool _showValidationPanel;
    private bool _isValidating;
    private RelayCommand _confirmPointTableCommand;
    /// <summary>
    /// Built on first access by InsertPointsToDrawingCommand and kept, so the IsInsertingPoints
    /// setter can tell that same instance to re-query CanInsertPointsToDrawing.
    /// </summary>
    private RelayCommand _insertPointsToDrawingCommand;

    // Geo data table state
    private GeoDataTableDefinition _selectedGeoDataTable;
    private DataTable _selectedGeoDataTableData;
    private bool _isDefiningNewDataTable;
    private bool _isEditingDataTable;
    private GeoDataTableDefinition _newDataTableDefinition;
    private ExcelWorksheetInfo _selectedDataTableWorksheet;
    private DataTable _newDataTablePreviewData;
    private RelayCommand _editDataTableCommand;
    private RelayCommand _deleteDataTableCommand;

    // Profile view projection constants
    private const string GEOSTICK_LAYER_NAME = "GeoSticks";
    private const string GEOSTICK_XDATA_APPNAME = "CYVOTOR_GEOSTICK";
    private const double TEXT_HEIGHT = 2d;
    private const double TEXT_OFFSET = 1d;

    // Profile view state
    private RelayCommand _addToProfileViewCommand;
    private RelayCommand _selectAllPointsCommand;
    private RelayCommand _selectNonePointsCommand;
    private RelayCommand _removeGeoStickCommand;
    private RelayCommand _editProjectedGeoSticksCommand;
    private ObservableCollection<AlignmentProfileViewNode> _alignmentProfileViewTree;
    private ObservableCollection<ProfileViewNode> _selectedProfileViews;
    private bool _hasSelectedProfileView;
    private bool _hasMultipleSelectedProfileViews;
    private string _selectedProfileViewName;
    private string _selectedAlignmentName;
    private ObjectId _selectedProfileViewId;
    private ObjectId _selectedAlignmentId;
    private bool _isAddingMode;
    private ObservableCollection<ProfileViewGeoStickNode> _currentGeoSticks;
    private bool _hasCurrentGeoSticks;
    private bool _isBufferSelectionMode;
    private string _bufferSelectionDescription;
    private bool _autoSelectPointsInRange;
    private ObservableCollection<GeoSticksPointNode> _availableGeoSticksPoints;
    private int _selectedPointsCount;
    private ObservableCollection<string> _availableGeoStickStyles;
    private string _profileViewStatusMessage;
    private bool _hasProfileViewStatusMessage;
    private bool _isProjectingPoints;
    private double? _profileViewElevationMin;
    private double? _profileViewElevationMax;
    private double? _profileViewVerticalExaggeration;
    private bool _hasProfileViewInfo;
    private string _profileViewFitWarning;
    private bool _hasProfileViewFitWarning;

    // Stick style state
    private string _styleLibraryPath;
    private RelayCommand _validateStyleLibraryCommand;
    private bool _hasStyleLibrary;
    private string _styleLibraryStatusMessage;
    private bool _hasStyleLibraryStatusMessage;
    private bool _hasStyleLibraryError;
    private string _selectedStickStyle;
    private bool _hasSelectedStickStyle;
    private int _selectedComponentTabIndex;
    private bool _hasUnsavedChanges;
    private StickStyleComponent _selectedHeaderComponent;
    private bool _hasSelectedHeaderComponent;
    private RelayCommand<string> _createHeaderComponentCommand;
    private RelayCommand _renameHeaderComponentCommand;
    private RelayCommand _duplicateHeaderComponentCommand;
    private RelayCommand _deleteHeaderComponentCommand;
    private ObservableCollection<GeoStick> _availablePreviewGeoSticks;
    private GeoStick _selectedPreviewGeoStick;
    private bool _hasAvailablePreviewGeoSticks;
    private string _previewStatusMessage;
    private bool _hasPreviewStatusMessage;
    private bool _hasPreviewError;
    private bool _hasPreviewBlock;
    private string _previewBlockName;
    private RelayCommand _refreshPreviewGeoSticksCommand;
    private RelayCommand _clearPreviewBlockCommand;
    private RelayCommand _updatePreviewCommand;
    private RelayCommand _createNewStickStyleCommand;
    private RelayCommand _renameStickStyleCommand;
    private RelayCommand _duplicateStickStyleCommand;
    private RelayCommand _deleteStickStyleCommand;
    private RelayCommand _saveStickStyleCommand;
    
    /// <summary>
    /// True only while InsertPointsToDrawing is running; it is one of the four conditions in
    /// CanInsertPointsToDrawing.
    /// </summary>
    public bool IsInsertingPoints
    {
        get => _isInsertingPoints;
        // SetProperty returns true only when the value actually changes, so CanExecute is
        // re-queried once per transition; the null-conditional covers the case where nothing has
        // read the command yet.
        set { if (SetProperty(ref _isInsertingPoints, value)) _insertPointsToDrawingCommand?.NotifyCanExecuteChanged(); }
    }
    
    public string InsertionStatusMessage
    {
        get => _insertionStatusMessage;
        // Bound status text; SetProperty raises change notification only when the text differs.
        set => SetProperty(ref _insertionStatusMessage, value);
    }
    
    public int PointsInsertedCount
    {
        get => _pointsInsertedCount;
        // Set from the tallies at the end of a run or a refresh; it is never incremented while
        // rows are processed.
        set => SetProperty(ref _pointsInsertedCount, value);
    }
    
    // Command: Insert all points to drawing
    public RelayCommand InsertPointsToDrawingCommand
    {
        // Kept in a field; it is notified when the rows, the mapping's validity or a run in progress change.
        get { return _insertPointsToDrawingCommand ??= new RelayCommand(InsertPointsToDrawing, CanInsertPointsToDrawing); }
    }
    
    /// <summary>
    /// All four conditions must hold. For example, a table with 0 rows, a definition whose IsValid
    /// is false, or a run already in progress each makes this return false and disables the
    /// command.
    /// </summary>
    private bool CanInsertPointsToDrawing()
    {
        return FullPointData != null && FullPointData.Rows.Count > 0 && 
               PointTableDefinition != null && PointTableDefinition.IsValid &&
               !IsInsertingPoints;
    }
    
    public RelayCommand RefreshInsertedPointsCommand
    {
        // A new command with no CanExecute predicate is returned on every read, so the refresh is
        // never disabled; if FullPointData is null, the method's catch turns the failure into an
        // "Error:" status.
        get { return new RelayCommand(RefreshInsertedPoints); }
    }
    
    /// <summary>
    /// The run keeps two levels of error handling. A bad row is counted and skipped inside the
    /// loop, so the other rows still commit; a failure outside the loop aborts the whole
    /// transaction and ends up in the outer catch, which writes the status message.
    /// </summary>
    private void InsertPointsToDrawing()
    {
        try
        {
            // Set before the work starts so CanInsertPointsToDrawing reports false for
            // the whole run; the finally block always clears it, even after an error.
            IsInsertingPoints = true;
            InsertionStatusMessage = "Inserting points...";
            WriteToConsole("=== Inserting Points to Drawing ===");
            
            {
                // The active document is read when the run starts, so the run acts on whichever
                // drawing is active at that moment.
                Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                // The Civil document comes from CivilApplication.ActiveDocument, and the point and
                // point group collections are read from it, while the transaction comes from the
                // AutoCAD document's database.
                Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                
                // Tallies reported at the end. Moved points count as updated, and points already
                // at their location count as skipped; a parse failure, a failed create or a thrown
                // row exception counts as an error.
                int insertedCount = 0;
                int skippedCount = 0;
                int updatedCount = 0;
                int errorCount = 0;
                
                // The palette calls this outside a command context, so writing to the database
                // needs the document lock; it is held until the transaction has been committed or
                // aborted.
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = doc.LockDocument())
                {
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Row-level exceptions are caught inside the loop. Only failures in the
                        // setup calls, in Commit or in the summary logging reach this catch.
                        try
                        {
                            // FIRST: Get ALL existing point numbers in drawing for uniqueness check
                            HashSet<uint> existingPointNumbers = GetExistingPointNumbers(tr, civilDoc);
                            // The set is handed to CreateCogoPoint, which adds each new point's
                            // number, so the set stays current across the rows of this run.
                            WriteToConsole(string.Format("  Found {0} existing points in drawing", existingPointNumbers.Count));
                            
                            // Create or get our custom point group
                            ObjectId pointGroupId = GetOrCreateGeoSticksPointGroup(tr, civilDoc);
                            
                            // Insert each point
                            foreach (DataRow row in FullPointData.Rows)
                            {
                                // Each row is handled in its own try block; an exception here
                                // raises errorCount and moves on to the next row without touching
                                // the transaction.
                                try
                                {
                                    // The cell text becomes both the point name and the tag
                                    // suffix. Rows that share a LocationID share one raw
                                    // description and therefore one lookup key.
                                    string pointName = row[PointTableDefinition.LocationIdColumn].ToString();
                                    
                                    // Parse coordinates
                                    double easting;
                                    // The coordinates are parsed in the order easting, northing,
                                    // elevation with the current culture; the first field that
                                    // fails is the only one reported. For example, "N/A" or an
                                    // empty cell skips the row and counts it as an error.
                                    if (!double.TryParse(row[PointTableDefinition.EastingColumn].ToString(), out easting))
                                    {
                                        WriteWarningToConsole(string.Format("  Skipping {0}: Invalid easting value", pointName));
                                        errorCount++;
                                        continue;
                                    }
                                    
                                    double northing;
                                    if (!double.TryParse(row[PointTableDefinition.NorthingColumn].ToString(), out northing))
                                    {
                                        WriteWarningToConsole(string.Format("  Skipping {0}: Invalid northing value", pointName));
                                        errorCount++;
                                        continue;
                                    }
                                    
                                    double elevation;
                                    // The elevation comes from the column mapped as collar
                                    // elevation, so the point's Z is the collar level from the
                                    // table.
                                    if (!double.TryParse(row[PointTableDefinition.CollarElevationColumn].ToString(), out elevation))
                                    {
                                        WriteWarningToConsole(string.Format("  Skipping {0}: Invalid elevation value", pointName));
                                        errorCount++;
                                        continue;
                                    }
                                    
                                    // Create 3D point
                                    Autodesk.AutoCAD.Geometry.Point3d location = new Autodesk.AutoCAD.Geometry.Point3d(easting, northing, elevation);
                                    
                                    // Create unique raw description: GeoSticks_<pointname>
                                    // This is how we identify points inserted by GeoSticks
                                    string rawDescription = GEOSTICKS_POINT_PREFIX + pointName;
                                    
                                    // Check if point already exists (by raw description)
                                    ObjectId existingPointId = FindPointByRawDescription(tr, civilDoc, rawDescription);
                                    
                                    // A tagged point already in the drawing is never duplicated;
                                    // it is moved or left alone.
                                    if (existingPointId != ObjectId.Null)
                                    {
                                        // Point exists - check if coordinates match, if not update
                                        bool updated = UpdatePointIfNeeded(tr, existingPointId, location, pointName);
                                        // UpdatePointIfNeeded returns true only when it actually
                                        // moved the point; a not-found object, an in-tolerance
                                        // match or an internal error all return false, and each of
                                        // these counts as skipped.
                                        if (updated)
                                        {
                                            updatedCount++;
                                            WriteToConsole(string.Format("  ? Updated point: {0} (coordinates corrected)", pointName));
                                        }
                                        else
                                        {
                                            skippedCount++;
                                            WriteToConsole(string.Format("  Skipping {0}: Point already exists at correct location", pointName));
                                        }
                                    }
                                    else
                                    {
                                        // Create new COGO point
                                        ObjectId pointId = CreateCogoPoint(tr, db, civilDoc, location, pointName, rawDescription, existingPointNumbers);
                                        // A null id means creation threw; CreateCogoPoint has
                                        // already erased any half-set-up point before returning.
                                        if (pointId != ObjectId.Null)
                                        {
                                            insertedCount++;
                                            WriteToConsole(string.Format("  ? Inserted point: {0}", pointName));
                                        }
                                        else
                                        {
                                            errorCount++;
                                            WriteWarningToConsole(string.Format("  ? Failed to create point: {0}", pointName));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The counter is raised here even if the row had already
                                    // raised another counter before the exception.
                                    errorCount++;
                                    WriteErrorToConsole(string.Format("  Error processing point: {0}", ex.Message), ex);
                                }
                            }
                            
                            // The commit runs after the loop whatever the per-row errors were, so
                            // every successfully created or moved point is saved together.
                            tr.Commit();
                            WriteSuccessToConsole("=== Point Insertion Complete ===");
                            WriteToConsole(string.Format("  Inserted: {0}", insertedCount));
                            WriteToConsole(string.Format("  Updated: {0}", updatedCount));
                            WriteToConsole(string.Format("  Skipped (unchanged): {0}", skippedCount));
                            WriteToConsole(string.Format("  Errors: {0}", errorCount));
                        }
                        catch (Exception ex)
                        {
                            // The transaction is aborted, so no point from this run is kept. The
                            // rethrow sends the exception to the outer catch, which sets the
                            // status message, and the finally block then clears IsInsertingPoints.
                            tr.Abort();
                            WriteErrorToConsole("Transaction aborted during point insertion", ex);
                            throw;
                        }
                    }
                }
                
                // For example, with 10 rows of which 6 are new, 2 have moved, 1 is unchanged and 1
                // has a bad easting, the count is 8 and the message reads "Inserted 6, Updated 2,
                // Skipped 1, Errors 1".
                PointsInsertedCount = insertedCount + updatedCount;
                InsertionStatusMessage = string.Format("Inserted {0}, Updated {1}, Skipped {2}, Errors {3}", 
                    insertedCount, updatedCount, skippedCount, errorCount);
            }
        }
        catch (Exception ex)
        {
            // When the transaction was aborted, the counters are never published, so
            // PointsInsertedCount keeps its previous value and only the message changes.
            InsertionStatusMessage = "Error: " + ex.Message;
            WriteErrorToConsole("Error inserting points", ex);
        }
        finally
        {
            IsInsertingPoints = false;
        }
    }
    
    /// <summary>
    /// The point is created at the given location. Its number is read back from the new object, and
    /// its name and tagged raw description are set before it is locked; the raw description is what
    /// later lookups match on.
    /// </summary>
    private Autodesk.AutoCAD.DatabaseServices.ObjectId CreateCogoPoint(
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.Civil.ApplicationServices.CivilDocument civilDoc,
        Autodesk.AutoCAD.Geometry.Point3d location,
        string pointName,
        string rawDescription,
        HashSet<uint> existingPointNumbers)
    {
        Autodesk.AutoCAD.DatabaseServices.ObjectId pointId = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
        // If anything after Add throws, the catch erases the new point, so no untagged or unnamed
        // point is left in the drawing, and the method returns ObjectId.Null.
        try
        {
            // Create the COGO point with specific coordinates
            pointId = civilDoc.CogoPoints.Add(location, true);
            Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.CogoPoint;
            
            if (cogoPoint != null)
            {
                // Track this point number
                uint pointNumber = cogoPoint.PointNumber;
                // Adding the number to the caller's set keeps the existing-number snapshot current
                // for the rest of the run.
                existingPointNumbers.Add(pointNumber);
                
                // Set the point name (from LocationID)
                cogoPoint.PointName = pointName;
                
                // Set raw description (for our identification)
                cogoPoint.RawDescription = rawDescription;
                
                // Lock the point to prevent modification (AFTER setting all properties)
                cogoPoint.IsLocked = true;
                
                WriteToConsole(string.Format("    Created COGO point #{0}: Name={1}, RawDesc={2}, Locked=True at ({3:F3}, {4:F3}, {5:F3})",
                    pointNumber, pointName, rawDescription, location.X, location.Y, location.Z));
            }
            
            // If the opened object is not a CogoPoint, the id is returned with no properties set,
            // and the caller counts it as inserted.
            return pointId;
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error creating COGO point: " + ex.Message, ex);
            // The id is non-null only when Add succeeded, so the erase runs only when there is a
            // point to remove.
            if (!pointId.IsNull)
            {
                // The erase runs inside the same transaction, so it is only applied if the outer
                // run later commits.
                tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite).Erase();
            }
            return Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
        }
    }
    
    /// <summary>
    /// Update a point's coordinates if they don't match the expected values (opened for read)
    /// </summary>
    private bool UpdatePointIfNeeded(Autodesk.AutoCAD.DatabaseServices.Transaction tr, ObjectId pointId, Autodesk.AutoCAD.Geometry.Point3d expectedLocation, string pointName)
    {
        // The comparison uses the 3D distance. For example, stored (100, 200, 50) against expected
        // (100, 200, 50.002) gives 0.002, which is greater than 0.001 and moves the point;
        // (100.0005, 200, 50) gives 0.0005, which is within tolerance and leaves the point alone.
        try
        {
            // First open for read to check coordinates
            Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
            
            // Not a COGO point: the caller counts the row as skipped.
            if (cogoPoint == null)
            {
                return false;
            }
            
            // Get current location
            Autodesk.AutoCAD.Geometry.Point3d currentLocation = cogoPoint.Location;
            
            // Calculate distance between current and expected location
            double distance = currentLocation.DistanceTo(expectedLocation);
            
            // If points are different (beyond tolerance), update
            if (distance > COORDINATE_TOLERANCE)
            {
                // Upgrade to write access
                cogoPoint.UpgradeOpen();
                
                // Unlock if currently locked
                if (cogoPoint.IsLocked)
                {
                    // The lock is cleared before the coordinate setters and set again after them,
                    // so the point ends up locked whether or not it was locked before.
                    cogoPoint.IsLocked = false;
                }
                
                // Update coordinates
                cogoPoint.Easting = expectedLocation.X;
                // Easting, northing and elevation are each set from the matching Point3d
                // component: X, Y and Z.
                cogoPoint.Northing = expectedLocation.Y;
                cogoPoint.Elevation = expectedLocation.Z;
                
                // Lock again
                cogoPoint.IsLocked = true;
                
                // Downgrade back to read access
                cogoPoint.DowngradeOpen();
                
                // The log reports the point number with the old position, the new position and the
                // distance that triggered the move.
                WriteToConsole(string.Format("    Updated point #{0}: Moved from ({1:F3}, {2:F3}, {3:F3}) to ({4:F3}, {5:F3}, {6:F3}) - Distance: {7:F3}",
                    cogoPoint.PointNumber, 
                    currentLocation.X, currentLocation.Y, currentLocation.Z,
                    expectedLocation.X, expectedLocation.Y, expectedLocation.Z,
                    distance));
                
                // Only this path reports a change; the caller counts it under updated.
                return true;
            }
            
            return false; // No update needed - points match within tolerance
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error updating point: " + ex.Message, ex);
            // A failure here is logged and reported as "not updated", so the caller counts the row
            // as skipped and the transaction continues.
            return false;
        }
    }

    /// <summary>
    /// Get or create a dedicated point group for GeoSticks inserted points
    /// Uses query: RawDescription = GeoSticks_*
    /// </summary>
    private ObjectId GetOrCreateGeoSticksPointGroup(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.Civil.ApplicationServices.CivilDocument civilDoc)
    {
        // Groups are matched by the exact, case-sensitive name. A group found this way is used as
        // it is, without checking its query; only a newly created group gets the raw-description
        // query. On an exception the method logs and returns ObjectId.Null.
        try
        {
            // Look for existing GeoSticks point group
            foreach (ObjectId pgId in civilDoc.PointGroups)
            {
                Autodesk.Civil.DatabaseServices.PointGroup pg = tr.GetObject(pgId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PointGroup;
                // String == compares ordinally, so a group named with different casing does not
                // match, and a second group is created.
                if (pg != null && pg.Name == "GeoSticks Points")
                {
                    WriteToConsole("  Using existing point group: GeoSticks Points");
                    return pgId;
                }
            }
            
            // Create new point group
            ObjectId newPgId = civilDoc.PointGroups.Add("GeoSticks Points");
            Autodesk.Civil.DatabaseServices.PointGroup newPg = tr.GetObject(newPgId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.PointGroup;
            
            if (newPg != null)
            {
                // Query by RawDescription that starts with "GeoSticks_"
                Autodesk.Civil.DatabaseServices.StandardPointGroupQuery query = new Autodesk.Civil.DatabaseServices.StandardPointGroupQuery();
                // The wildcard pattern is the GEOSTICKS_POINT_PREFIX text followed by "*"; if the
                // prefix constant changes, this literal must change with it, or newly tagged
                // points fall outside the group.
                query.IncludeRawDescriptions = "GeoSticks_*";
                newPg.SetQuery(query);
                
                WriteSuccessToConsole("  ? Created point group: GeoSticks Points (Query: RawDescription = 'GeoSticks_*')");
            }
            
            return newPgId;
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error creating point group: " + ex.Message, ex);
            return ObjectId.Null;
        }
    }

    /// <summary>
    /// Get all existing point numbers in the drawing to ensure uniqueness
    /// </summary>
    private HashSet<uint> GetExistingPointNumbers(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.Civil.ApplicationServices.CivilDocument civilDoc)
    {
        // The collection covers every COGO point in the drawing, not only tagged ones. If reading
        // fails partway through, the numbers gathered so far are returned and the run continues.
        HashSet<uint> pointNumbers = new HashSet<uint>();
        
        try
        {
            foreach (ObjectId pointId in civilDoc.CogoPoints)
            {
                Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                if (cogoPoint != null)
                {
                    pointNumbers.Add(cogoPoint.PointNumber);
                }
            }
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error getting existing point numbers: " + ex.Message, ex);
        }
        
        return pointNumbers;
    }

    /// <summary>
    /// Find a point by its raw description (our unique identifier)
    /// </summary>
    private ObjectId FindPointByRawDescription(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.Civil.ApplicationServices.CivilDocument civilDoc, string rawDescription)
    {
        // The search is a linear scan over every COGO point, so one run costs rows × points reads.
        // The raw description must match exactly and case-sensitively, and the first match wins;
        // an exception is logged and returns ObjectId.Null, which the caller treats as "create
        // new".
        try
        {
            foreach (ObjectId pointId in civilDoc.CogoPoints)
            {
                Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                if (cogoPoint != null && cogoPoint.RawDescription == rawDescription)
                {
                    return pointId;
                }
            }
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error finding point: " + ex.Message, ex);
        }
        
        return ObjectId.Null;
    }

    /// <summary>
    /// Check if a point exists by our raw description identifier
    /// </summary>
    private bool PointExistsByRawDescription(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.Civil.ApplicationServices.CivilDocument civilDoc, string rawDescription)
    {
        // Existence here means the lookup returned a non-null id, so a lookup that failed with an
        // error also reads as "does not exist".
        ObjectId existingId = FindPointByRawDescription(tr, civilDoc, rawDescription);
        return existingId != ObjectId.Null;
    }

    /// <summary>
    /// The refresh only reads. It uses the same tag lookup and tolerance as the insert run, but it
    /// creates, moves and unlocks nothing, so it can be run at any time to compare the drawing with
    /// the table.
    /// </summary>
    private void RefreshInsertedPoints()
    {
        try
        {
            WriteToConsole("=== Refreshing Inserted Points Status ===");
            
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            
            int existingCount = 0;
            int mismatchCount = 0;
            
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = doc.LockDocument())
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The rows are walked with no check for a loaded table or definition; a null
                    // here throws into the method's catch.
                    foreach (DataRow row in FullPointData.Rows)
                    {
                        string pointName = row[PointTableDefinition.LocationIdColumn].ToString();
                        string rawDescription = GEOSTICKS_POINT_PREFIX + pointName;
                        
                        // Find by raw description
                        ObjectId pointId = FindPointByRawDescription(tr, civilDoc, rawDescription);
                        
                        if (pointId != ObjectId.Null)
                        {
                            existingCount++;
                            
                            // Parse expected coordinates
                            double expectedEasting, expectedNorthing, expectedElevation;
                            // A found point whose row has an unparsable coordinate still counts as
                            // existing but can never count as a mismatch.
                            if (double.TryParse(row[PointTableDefinition.EastingColumn].ToString(), out expectedEasting) &&
                                double.TryParse(row[PointTableDefinition.NorthingColumn].ToString(), out expectedNorthing) &&
                                double.TryParse(row[PointTableDefinition.CollarElevationColumn].ToString(), out expectedElevation))
                            {
                                Autodesk.AutoCAD.Geometry.Point3d expectedLocation = new Autodesk.AutoCAD.Geometry.Point3d(expectedEasting, expectedNorthing, expectedElevation);
                                
                                Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = tr.GetObject(pointId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                                if (cogoPoint != null)
                                {
                                    double distance = cogoPoint.Location.DistanceTo(expectedLocation);
                                    // The same 0.001 3D distance rule as UpdatePointIfNeeded, so a
                                    // point flagged here is one that a re-run of the insert would
                                    // move.
                                    if (distance > COORDINATE_TOLERANCE)
                                    {
                                        mismatchCount++;
                                    }
                                }
                            }
                        }
                    }
                    // Nothing was modified, so committing only ends the transaction.
                    tr.Commit();
                }
            }
            
            // Update the count to reflect existing points (both correct and incorrect need attention)
            PointsInsertedCount = existingCount;
            // For example, with 12 rows, 10 points found and 3 of them moved, the message is "10
            // of 12 points exist (3 at incorrect location - re-run to fix)".
            if (mismatchCount > 0)
            {
                InsertionStatusMessage = string.Format("{0} of {1} points exist ({2} at incorrect location - re-run to fix)", 
                    existingCount, FullPointData.Rows.Count, mismatchCount);
                WriteWarningToConsole(string.Format("  Found {0} points at incorrect locations!", mismatchCount));
            }
            else
            {
                InsertionStatusMessage = string.Format("{0} of {1} points exist (all at correct location)", existingCount, FullPointData.Rows.Count);
            }
            // Rows whose tagged point was not found are not counted separately; they are the row
            // count minus existingCount.
            WriteToConsole(string.Format("  Found {0} existing GeoSticks points in drawing", existingCount));
        }
        catch (Exception ex)
        {
            WriteErrorToConsole("Error refreshing point status", ex);
            InsertionStatusMessage = "Error: " + ex.Message;
        }
    }

    /// <summary>
    /// Command to save column matching settings to XData
    /// </summary>
    public RelayCommand SaveColumnMatchingSettingsCommand
    {
      // A new command with no CanExecute predicate is returned on every read.
      get { return new RelayCommand(SaveColumnMatchingSettings); }
    }

    /// <summary>
    /// The stored sub-dictionary is rebuilt on each save. Every existing entry is removed and
    /// erased, and then one Xrecord is written for each of the five pattern kinds, so the
    /// dictionary holds exactly the current patterns and no stale keys.
    /// </summary>
    private void SaveColumnMatchingSettings()
    {
      WriteToConsole("Saving Column Matching Settings to XData...");
      WriteToConsole("  LocationID Patterns: " + ColumnMatchingSettings.LocationIdPatterns);
      WriteToConsole("  Easting Patterns: " + ColumnMatchingSettings.EastingPatterns);
      WriteToConsole("  Northing Patterns: " + ColumnMatchingSettings.NorthingPatterns);
      WriteToConsole("  Collar Elevation Patterns: " + ColumnMatchingSettings.CollarElevationPatterns);
      WriteToConsole("  Depth Patterns: " + ColumnMatchingSettings.DepthPatterns);
      
      // Get or create the ColumnMatching sub-dictionary
      xDataSubColumnMatching = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubColumnMatchingName, true);
      
      // When no sub-dictionary is returned, the settings are only logged and nothing is written.
      if (xDataSubColumnMatching != null)
      {
        WriteToConsole("Found/Created XData sub-dictionary: " + xDataSubColumnMatchingName);
        
        using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument())
        {
          // The transaction comes from the sub-dictionary's own database, and the document lock
          // around it allows writing from the palette.
          using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = xDataSubColumnMatching.Database.TransactionManager.StartTransaction())
          {
            try
            {
              // Get the dictionary for writing
              DBDictionary subDictWrite = (DBDictionary)tr.GetObject(xDataSubColumnMatching.ObjectId, OpenMode.ForWrite);
              
              // Get all entries and erase old Xrecords
              List<string> entriesToRemove = new List<string>();
              // The keys are copied into a list first, so the dictionary is not changed while it
              // is being enumerated.
              foreach (DBDictionaryEntry entry in subDictWrite)
              {
                entriesToRemove.Add(entry.Key);
              }
              
              foreach (string key in entriesToRemove)
              {
                // The id is read before Remove detaches the entry. The detached Xrecord is then
                // erased, so it does not stay in the database without an owner.
                ObjectId oldId = subDictWrite.GetAt(key);
                subDictWrite.Remove(key);
                tr.GetObject(oldId, OpenMode.ForWrite).Erase();
                WriteToConsole("  Removed old XData key: " + key);
              }
              
              // Create LocationIdPatterns
              Xrecord xrLocationId = new Xrecord();
              // Each Xrecord holds two values, the key name and the pattern text; a null pattern
              // is stored as an empty string.
              xrLocationId.Data = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "LocationIdPatterns"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, ColumnMatchingSettings.LocationIdPatterns ?? "")
              );
              // SetAt adds the new Xrecord to the database through the dictionary, and
              // AddNewlyCreatedDBObject then registers it with the transaction. This has to happen
              // before commit, or the object is not managed by the transaction.
              subDictWrite.SetAt("LocationIdPatterns", xrLocationId);
              tr.AddNewlyCreatedDBObject(xrLocationId, true);
              WriteToConsole("  Saved LocationIdPatterns");
              
              // Create EastingPatterns
              Xrecord xrEasting = new Xrecord();
              xrEasting.Data = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "EastingPatterns"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, ColumnMatchingSettings.EastingPatterns ?? "")
              );
              // Same two-value layout as the LocationIdPatterns record, keyed by
              // "EastingPatterns".
              subDictWrite.SetAt("EastingPatterns", xrEasting);
              tr.AddNewlyCreatedDBObject(xrEasting, true);
              WriteToConsole("  Saved EastingPatterns");
              
              // Create NorthingPatterns
              Xrecord xrNorthing = new Xrecord();
              xrNorthing.Data = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "NorthingPatterns"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, ColumnMatchingSettings.NorthingPatterns ?? "")
              );
              // Same layout again for the northing patterns.
              subDictWrite.SetAt("NorthingPatterns", xrNorthing);
              tr.AddNewlyCreatedDBObject(xrNorthing, true);
              WriteToConsole("  Saved NorthingPatterns");
              
              // Create CollarElevationPatterns
              Xrecord xrCollarElev = new Xrecord();
              xrCollarElev.Data = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CollarElevationPatterns"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, ColumnMatchingSettings.CollarElevationPatterns ?? "")
              );
              // The collar elevation patterns are stored under their own key, separate from the
              // depth patterns below.
              subDictWrite.SetAt("CollarElevationPatterns", xrCollarElev);
              tr.AddNewlyCreatedDBObject(xrCollarElev, true);
              WriteToConsole("  Saved CollarElevationPatterns");
              
              // Create DepthPatterns
              Xrecord xrDepth = new Xrecord();
              xrDepth.Data = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DepthPatterns"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, ColumnMatchingSettings.DepthPatterns ?? "")
              );
              // The fifth and last record; all five keys are written even when their pattern
              // strings are empty.
              subDictWrite.SetAt("DepthPatterns", xrDepth);
              tr.AddNewlyCreatedDBObject(xrDepth, true);
              WriteToConsole("  Saved DepthPatterns");
              
              // Read while the dictionary is still open in the transaction.
              int recordCount = subDictWrite.Count;
              tr.Commit();
              // Count is read before commit from the open dictionary; after a full save it is
              // 5.
              WriteSuccessToConsole(string.Format("Column matching settings saved successfully ({0} records)", recordCount));
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
              // Only AutoCAD runtime exceptions are caught here. Any other exception type leaves
              // the method, and disposing the uncommitted transaction rolls back the removals and
              // additions.
              WriteErrorToConsole("Error saving column matching settings to XData", ex);
              tr.Abort();
            }
          }
        }
      }
      else
      {
        // Only a warning is logged; the previously stored patterns, if any, are left as they were.
        WriteWarningToConsole("Cannot save column matching settings - xDataSubColumnMatching is null");
      }
    }
  }
}
