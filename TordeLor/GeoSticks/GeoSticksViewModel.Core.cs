/*
 * Reads and keeps the data behind the GeoSticks palette for the active drawing: a timestamped
 * console log, an Excel workbook connection, the point table's column mapping and rows, and the
 * point list matched against the selected alignment and profile view. The Connect command scans
 * the workbook, saves the connection type and path as Xrecords under a named dictionary in the
 * drawing only if at least one worksheet is readable, then picks the palette step. Reaching the
 * DataTables step loads every point row into FullPointData. LoadAvailableGeoSticksPoints turns
 * those rows into point nodes with station and offset. The buffer filter, sorting and selection
 * counts then work on that shared AvailableGeoSticksPoints list in place.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// GeoSticksViewModel - Core Partial Class
    ///
    /// Handles:
    /// - Construction and refresh when the active drawing changes
    /// - The debug console (WriteToConsole family)
    /// - Connecting to the data source and keeping the connection in XData
    /// - Point table state: worksheet, column auto-selection, preview and full data
    /// - The UI state that picks the active palette tab
    /// - Loading the GeoSticks points and profile view information for the Profile Views tab
    /// </summary>
    public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
    {
        // XData dictionary names: one master dictionary in the Named Objects Dictionary, one sub-dictionary per setting group
        private const string xDataMasterName = "CYVOTOR_GeoSticks";
        /// <summary>
        /// Name of the sub-dictionary that holds the ConnectionType and ConnectionString Xrecords,
        /// read by GetConnectionInfo and rewritten by SaveConnectionInfoToXData.
        /// </summary>
        private const string xDataSubConnectionInfoName = "ConnectionInfo";
        private const string xDataSubPointTableName = "PointTableDefinition";
        private const string xDataSubStickStylerName = "StickStylerSettings";
        private const string xDataSubColumnMatchingName = "ColumnMatching";

        // Set by field initializers, because the base constructor calls RefreshPalette before this class's constructor body runs
        private GeoStickPointTableDefinition _pointTableDefinition = new GeoStickPointTableDefinition();
        private ObservableCollection<string> _availableStickStyles = new ObservableCollection<string>();
        private ObservableCollection<StickStyleComponent> _headerComponents;
        private ObservableCollection<ExcelWorksheetInfo> _availableWorksheets = new ObservableCollection<ExcelWorksheetInfo>();
        private bool _uiconnectExcel;
        private bool _autoScrollConsole = true;
        /// <summary>
        /// Starts empty. Each WriteToConsole call appends one full line to it.
        /// </summary>
        private string _consoleOutput = "";
        private ObjectId _previewBlockId;
        private bool _autoUpdatePreview;
        private bool _isViewingMode;
        private bool _isManualSelectionMode = true;
        private double _bufferLeftOffset;
        private double _bufferRightOffset;
        /// <summary>
        /// Neither "Station" nor "Distance", so SortAvailablePoints takes its default branch and
        /// orders by location ID until this changes.
        /// </summary>
        private string _pointsSortBy = "LocationId";

        public GeoSticksViewModel()
        {
            // CanConfirmPointTable decides whether the command is enabled. It is only re-evaluated
            // when something calls NotifyCanExecuteChanged on it.
            _confirmPointTableCommand = new RelayCommand(ConfirmPointTable, CanConfirmPointTable);
            // Subscribes to the definition object created by the field initializer.
            _pointTableDefinition.PropertyChanged += OnPointTableDefinition_ValidChanged;
            PropertyChanged += OnValidatingChanged;
            // A new HeaderComponents collection is how a style change reaches the preview block
            PropertyChanged += (s, e) =>
            {
                // Matches on the property name, so every other property change on the view model
                // is ignored by this handler.
                if (e.PropertyName == nameof(HeaderComponents))
                    UpdatePreview();
            };
        }

        /// <summary>
        /// Called by the base constructor and whenever another drawing becomes active: sets up the
        /// tabs once, then reads this drawing's state from its XData.
        /// </summary>
        public override void RefreshPalette()
        {
            // A null tree acts as the first-run flag. The first call builds both the profile view
            // and stick styler data, and later calls only refresh the alignment list.
            if (_alignmentProfileViewTree == null)
            {
                InitializeProfileViewData();
                InitializeStickStylerData();
            }
            else
            {
                RefreshAlignments();
            }
            // Runs on both branches, so every drawing switch re-reads that drawing's saved state.
            ReloadXData();
        }

        #region Properties

        public GeoSticksUIState CurrentUIState
        {
            get => _currentUIState;
            set => SetProperty(ref _currentUIState, value);
        }

        /// <summary>
        /// Read-only. Callers change the connection through this object's own properties, such as
        /// ConnectionType, ConnectionString and ConnectionState.
        /// </summary>
        public GeoStickConnection ConnectionInfo => connectionInfo;

        public bool UIconnectExcel
        {
            get => _uiconnectExcel;
            set => SetProperty(ref _uiconnectExcel, value);
        }

        public bool UIconnectDB
        {
            get => uiconnectDB;
            set => SetProperty(ref uiconnectDB, value);
        }

        /// <summary>
        /// Each read of this property builds a new command. It has no CanExecute predicate, so it
        /// is always enabled.
        /// </summary>
        public RelayCommand ConnectCommand => new RelayCommand(ConnectAndSave);

        public ObservableCollection<ExcelWorksheetInfo> AvailableWorksheets => _availableWorksheets;

        public ExcelWorksheetInfo SelectedWorksheet
        {
            get => _selectedWorksheet;
            set => SetProperty(ref _selectedWorksheet, value);
        }

        public GeoStickPointTableDefinition PointTableDefinition => _pointTableDefinition;

        public ColumnMatchingSettings ColumnMatchingSettings { get; } = new ColumnMatchingSettings();

        public string PointTableStatusMessage
        {
            get => _pointTableStatusMessage;
            set => SetProperty(ref _pointTableStatusMessage, value);
        }

        public DataTable PreviewData
        {
            get => _previewData;
            set => SetProperty(ref _previewData, value);
        }

        public DataTable FullPointData
        {
            get => _fullPointData;
            // The insert command is only told to re-check when the table really changes. The
            // null-conditional covers the case where that command has not been created yet.
            set { if (SetProperty(ref _fullPointData, value)) _insertPointsToDrawingCommand?.NotifyCanExecuteChanged(); }
        }

        public PointTableValidationResult ValidationResult
        {
            get => _validationResult;
            set => SetProperty(ref _validationResult, value);
        }

        public bool ShowValidationPanel
        {
            get => _showValidationPanel;
            set => SetProperty(ref _showValidationPanel, value);
        }

        public bool IsValidating
        {
            get => _isValidating;
            set => SetProperty(ref _isValidating, value);
        }

        /// <summary>
        /// Enabled once the mapping is complete and the last validation passed.
        /// </summary>
        public RelayCommand ConfirmPointTableCommand => _confirmPointTableCommand;

        public GeoDataTableDefinition SelectedGeoDataTable
        {
            get => _selectedGeoDataTable;
            set => SetProperty(ref _selectedGeoDataTable, value);
        }

        public string ConsoleOutput
        {
            get => _consoleOutput;
            private set => SetProperty(ref _consoleOutput, value);
        }

        public bool AutoScrollConsole
        {
            get => _autoScrollConsole;
            set => SetProperty(ref _autoScrollConsole, value);
        }

        #endregion

        #region Debug Console

        public void WriteToConsole(string message)
        {
            // Produces lines such as "[14:05:09] Loaded 3 preview row(s) from Sheet1" using a
            // 24-hour clock. The whole string is replaced and PropertyChanged is raised on each
            // call.
            ConsoleOutput += $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}";
        }

        public void WriteErrorToConsole(string message, Exception ex)
        {
            // With ex null no suffix is added. For example, "Load failed" with an exception
            // message "Bad" gives "ERROR: Load failed - Bad".
            WriteToConsole("ERROR: " + message + (ex != null ? " - " + ex.Message : ""));
        }

        public void WriteWarningToConsole(string message)
        {
            WriteToConsole("WARNING: " + message);
        }

        public void WriteSuccessToConsole(string message)
        {
            WriteToConsole("OK: " + message);
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connect command: connects, keeps the connection in the drawing and moves on to the next step.
        /// </summary>
        private void ConnectAndSave()
        {
            // ConnectToDataSource leaves ConnectionState as Connected or Error.
            ConnectToDataSource();
            if (ConnectionInfo.ConnectionState == ConnectionStateEnum.Connected)
            {
                // A failed attempt is never written, so the drawing keeps its last working
                // connection.
                SaveConnectionInfoToXData();
            }
            // Runs whatever the outcome, so a failed connection sends the palette back to
            // DefiningConnection.
            DetermineInitialUIState();
        }

        /// <summary>
        /// Lists the workbook's worksheets; the connection holds when at least one of them has a header and data.
        /// </summary>
        private void ConnectToDataSource()
        {
            WriteToConsole($"=== Connecting to {ConnectionInfo.ConnectionType}: {ConnectionInfo.ConnectionString} ===");
            // Cleared before the type check, so a rejected or failed attempt leaves no worksheets
            // from an earlier workbook in the list.
            AvailableWorksheets.Clear();
            SelectedWorksheet = null;

            if (ConnectionInfo.ConnectionType != ConnectionTypeEnum.EXCEL)
            {
                WriteErrorToConsole($"{ConnectionInfo.ConnectionType} connections cannot be read; choose an Excel workbook", null);
                ConnectionInfo.ConnectionState = ConnectionStateEnum.Error;
                return;
            }

            ConnectionInfo.ConnectionState = ConnectionStateEnum.Connecting;
            // Every scanned worksheet is listed, invalid ones included, so their validation
            // messages are shown in the console.
            foreach (ExcelWorksheetInfo worksheet in ExcelValidator.ScanExcelFile(ConnectionInfo.ConnectionString))
            {
                AvailableWorksheets.Add(worksheet);
                WriteToConsole($"  Worksheet {worksheet.WorksheetName}: {worksheet.ValidationMessage}");
            }

            // One valid worksheet is enough. The count logged includes invalid ones, so 3 listed
            // with 1 valid reports "3 worksheet(s)".
            if (AvailableWorksheets.Any(w => w.IsValid))
            {
                ConnectionInfo.ConnectionState = ConnectionStateEnum.Connected;
                WriteSuccessToConsole($"Connected: {AvailableWorksheets.Count} worksheet(s)");
            }
            else
            {
                ConnectionInfo.ConnectionState = ConnectionStateEnum.Error;
                WriteErrorToConsole($"No readable worksheet in {ConnectionInfo.ConnectionString}", null);
            }
        }

        /// <summary>
        /// Reads the connection kept in the drawing and connects again; with none kept, the current connection stays.
        /// </summary>
        private void GetConnectionInfo()
        {
            // Passes false here, where SaveConnectionInfoToXData passes true.
            xDataSubConnectionInfo = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubConnectionInfoName, false);
            // A missing or empty sub-dictionary leaves ConnectionInfo and its state untouched.
            if (xDataSubConnectionInfo == null || xDataSubConnectionInfo.Count == 0)
            {
                WriteToConsole("No Connection Info XData found - will need to connect");
                return;
            }

            using (Transaction tr = xDataSubConnectionInfo.Database.TransactionManager.StartTransaction())
            {
                DBDictionary dict = (DBDictionary)tr.GetObject(xDataSubConnectionInfo.ObjectId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in dict)
                {
                    Xrecord rec = (Xrecord)tr.GetObject(entry.Value, OpenMode.ForRead);
                    // The saved record holds the key as an ExtendedDataRegAppName value followed
                    // by the real value. The type-code checks below skip that first entry and take
                    // only the Int32 type or the ASCII path.
                    foreach (TypedValue value in rec.Data.AsArray())
                    {
                        // Convert.ToInt32 followed by a cast does not check that the number is a
                        // defined ConnectionTypeEnum member.
                        if (entry.Key == "ConnectionType" && value.TypeCode == (int)DxfCode.ExtendedDataInteger32)
                            ConnectionInfo.ConnectionType = (ConnectionTypeEnum)Convert.ToInt32(value.Value);
                        else if (entry.Key == "ConnectionString" && value.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                            ConnectionInfo.ConnectionString = value.Value.ToString();
                    }
                }
                tr.Commit();
            }
            WriteToConsole($"  Read connection: {ConnectionInfo.ConnectionType} {ConnectionInfo.ConnectionString}");
            // Reconnecting re-scans the workbook at the stored path and refreshes
            // AvailableWorksheets and ConnectionState.
            ConnectToDataSource();
        }

        /// <summary>
        /// Keeps the connection type and path in the ConnectionInfo sub-dictionary, replacing what was there.
        /// </summary>
        private void SaveConnectionInfoToXData()
        {
            WriteToConsole("Saving Connection Info to XData...");
            // The active document is locked before writing, as AutoCAD requires for database
            // changes made from a modeless palette.
            using (AcadApp.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // The master dictionary is fetched with true before the sub-dictionary beneath it,
                // also with true.
                xDataMaster = C3Dxdata.GetXdataDictionary(xDataMasterName, true);
                xDataSubConnectionInfo = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubConnectionInfoName, true);

                using (Transaction tr = xDataSubConnectionInfo.Database.TransactionManager.StartTransaction())
                {
                    DBDictionary dict = (DBDictionary)tr.GetObject(xDataSubConnectionInfo.ObjectId, OpenMode.ForWrite);
                    var records = new Dictionary<string, TypedValue>
                    {
                        { "ConnectionType", new TypedValue((int)DxfCode.ExtendedDataInteger32, (int)ConnectionInfo.ConnectionType) },
                        { "ConnectionString", new TypedValue((int)DxfCode.ExtendedDataAsciiString, ConnectionInfo.ConnectionString ?? "") }
                    };
                    foreach (var record in records)
                    {
                        // Any record already stored under the key is erased before a new one is
                        // set, so each key holds exactly one Xrecord.
                        if (dict.Contains(record.Key))
                        {
                            tr.GetObject(dict.GetAt(record.Key), OpenMode.ForWrite).Erase();
                        }
                        Xrecord xrec = new Xrecord();
                        // The key written first as a RegAppName value is the entry
                        // GetConnectionInfo skips by type code.
                        xrec.Data = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, record.Key), record.Value);
                        dict.SetAt(record.Key, xrec);
                        tr.AddNewlyCreatedDBObject(xrec, true);
                    }
                    tr.Commit();
                }
            }
            WriteSuccessToConsole("Connection info saved to XData");
        }

        /// <summary>
        /// Picks the step to show: connect first, then define the point table, then the data tables.
        /// </summary>
        private void DetermineInitialUIState()
        {
            // The checks run in order: a connection, then a valid mapping, and only then the full
            // row load. This keeps LoadFullPointData from running without both.
            if (ConnectionInfo.ConnectionState != ConnectionStateEnum.Connected)
            {
                CurrentUIState = GeoSticksUIState.DefiningConnection;
            }
            else if (!PointTableDefinition.IsValid)
            {
                CurrentUIState = GeoSticksUIState.DefiningPointTable;
            }
            else
            {
                LoadFullPointData();
                CurrentUIState = GeoSticksUIState.DataTables;
            }
        }

        #endregion

        #region Point Table

        /// <summary>
        /// Maps each point table field to the first column that matches its patterns; a field with no match is left empty.
        /// </summary>
        public void AutoSelectColumns(List<string> availableColumns)
        {
            WriteToConsole("Auto-selecting columns...");
            // Each of the five fields is overwritten, including by an empty result, so running
            // this replaces any mapping already chosen by hand.
            PointTableDefinition.LocationIdColumn = ColumnMatchingSettings.FindMatchingColumn(availableColumns, ColumnMatchingSettings.GetLocationIdPatternsArray());
            PointTableDefinition.EastingColumn = ColumnMatchingSettings.FindMatchingColumn(availableColumns, ColumnMatchingSettings.GetEastingPatternsArray());
            PointTableDefinition.NorthingColumn = ColumnMatchingSettings.FindMatchingColumn(availableColumns, ColumnMatchingSettings.GetNorthingPatternsArray());
            PointTableDefinition.CollarElevationColumn = ColumnMatchingSettings.FindMatchingColumn(availableColumns, ColumnMatchingSettings.GetCollarElevationPatternsArray());
            PointTableDefinition.DepthColumn = ColumnMatchingSettings.FindMatchingColumn(availableColumns, ColumnMatchingSettings.GetDepthPatternsArray());
            WriteToConsole($"  LocationID: {PointTableDefinition.LocationIdColumn}, Easting: {PointTableDefinition.EastingColumn}, Northing: {PointTableDefinition.NorthingColumn}, " +
                $"Collar Elevation: {PointTableDefinition.CollarElevationColumn}, Depth: {PointTableDefinition.DepthColumn}");
        }

        /// <summary>
        /// Reads the first rows of the point table worksheet for the preview and the validation.
        /// </summary>
        public void LoadPreviewData()
        {
            // Uses ReadPreviewData's default row limit. LoadFullPointData calls the same reader
            // with int.MaxValue to get every row.
            PreviewData = ExcelValidator.ReadPreviewData(ConnectionInfo.ConnectionString, PointTableDefinition.WorksheetName, PointTableDefinition.HeaderRow);
            WriteToConsole($"Loaded {PreviewData.Rows.Count} preview row(s) from {PointTableDefinition.WorksheetName}");
        }

        /// <summary>
        /// Reads every row of the point table worksheet.
        /// </summary>
        private void LoadFullPointData()
        {
            // Reads the same worksheet and header row as the preview, so the column names match
            // the ones chosen in PointTableDefinition.
            FullPointData = ExcelValidator.ReadPreviewData(ConnectionInfo.ConnectionString, PointTableDefinition.WorksheetName, PointTableDefinition.HeaderRow, int.MaxValue);
            WriteToConsole($"Loaded {FullPointData.Rows.Count} point row(s) from {PointTableDefinition.WorksheetName}");
        }

        private bool CanConfirmPointTable()
        {
            // All four conditions must hold. A run in progress keeps the command disabled even
            // when the previous result was valid.
            return PointTableDefinition.IsValid && ValidationResult != null && ValidationResult.IsValid && !IsValidating;
        }

        #endregion

        #region Profile View Points

        /// <summary>
        /// Builds the point list from the point table rows, with each point's station and offset on the selected alignment.
        /// </summary>
        private void LoadAvailableGeoSticksPoints()
        {
            try
            {
                WriteToConsole("=== Loading GeoSticks Points ===");
                // Cleared before the checks, so with no table loaded the list ends up empty rather
                // than stale.
                AvailableGeoSticksPoints.Clear();

                if (FullPointData == null || !PointTableDefinition.IsValid)
                {
                    WriteWarningToConsole("No point data loaded - define the point table first");
                    return;
                }

                Document doc = AcadApp.DocumentManager.MdiActiveDocument;
                CivilDocument civilDoc = CivilApplication.ActiveDocument;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        Alignment alignment = tr.GetObject(_selectedAlignmentId, OpenMode.ForRead) as Alignment;

                        foreach (DataRow row in FullPointData.Rows)
                        {
                            // Columns are looked up by the mapped names. An empty cell turns into
                            // an empty string, which fails the TryParse calls below.
                            string locationId = row[PointTableDefinition.LocationIdColumn].ToString();
                            double easting, northing, elevation, depth;
                            // Easting, northing and collar elevation must all parse, or the row is
                            // skipped. For example, "412.5" passes but an empty cell does not.
                            if (!double.TryParse(row[PointTableDefinition.EastingColumn].ToString(), out easting) ||
                                !double.TryParse(row[PointTableDefinition.NorthingColumn].ToString(), out northing) ||
                                !double.TryParse(row[PointTableDefinition.CollarElevationColumn].ToString(), out elevation))
                            {
                                WriteWarningToConsole($"  Skipping {locationId}: invalid coordinates");
                                continue;
                            }
                            // Depth is optional. A failed parse leaves depth at 0, so the stick
                            // has no length below the collar.
                            double.TryParse(row[PointTableDefinition.DepthColumn].ToString(), out depth);

                            GeoSticksPointNode node = new GeoSticksPointNode
                            {
                                LocationId = locationId,
                                Easting = easting,
                                Northing = northing,
                                Elevation = elevation,
                                Depth = depth,
                                SelectedStyle = "Default",
                                PointId = FindPointByRawDescription(tr, civilDoc, GEOSTICKS_POINT_PREFIX + locationId)
                            };
                            // A Null id from FindPointByRawDescription, which searches for the
                            // GEOSTICKS_POINT_PREFIX plus the location ID, means no matching point
                            // is in the drawing.
                            node.ExistsInDrawing = node.PointId != ObjectId.Null;

                            try
                            {
                                double station = 0, offset = 0;
                                // The offset keeps its sign, which ApplyBufferFilter relies on.
                                // DistanceFromAlignment takes the absolute value, so an offset of
                                // -3.2 gives 3.2.
                                alignment.StationOffset(easting, northing, ref station, ref offset);
                                node.Station = station;
                                node.Offset = offset;
                                node.DistanceFromAlignment = Math.Abs(offset);
                            }
                            catch (Exception)
                            {
                                // Beyond the ends of the alignment: no station, so it cannot be drawn in the profile view
                                node.IsInRange = false;
                            }

                            // Each node reports its own selection changes, so the count and the
                            // Add command stay current when the user ticks points one by one.
                            node.PropertyChanged += (s, e) =>
                            {
                                if (e.PropertyName == nameof(GeoSticksPointNode.IsSelected))
                                    UpdateSelectedPointsCount();
                            };
                            AvailableGeoSticksPoints.Add(node);
                        }
                        tr.Commit();
                    }
                }

                // Run before sorting, and only in buffer mode. It overwrites the IsInRange values
                // set above from the offsets.
                if (IsBufferSelectionMode)
                {
                    ApplyBufferFilter();
                }
                SortAvailablePoints();
                WriteSuccessToConsole($"Loaded {AvailableGeoSticksPoints.Count} GeoSticks point(s)");
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error loading GeoSticks points", ex);
            }
        }

        /// <summary>
        /// Reads the selected profile view's elevation range and exaggeration, and warns when sticks fall outside the range.
        /// </summary>
        private void LoadProfileViewInformation()
        {
            try
            {
                Document doc = AcadApp.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        ProfileView profileView = (ProfileView)tr.GetObject(_selectedProfileViewId, OpenMode.ForRead);
                        // Read from the selected profile view. Fit checks and drawing use this
                        // elevation range.
                        ProfileViewElevationMin = profileView.ElevationMin;
                        ProfileViewElevationMax = profileView.ElevationMax;
                        ProfileViewStyle style = tr.GetObject(profileView.StyleId, OpenMode.ForRead) as ProfileViewStyle;
                        // Stays null when the style is missing or is not a ProfileViewStyle.
                        ProfileViewVerticalExaggeration = style?.GraphStyle.VerticalExaggeration;
                        tr.Commit();
                    }
                }
                HasProfileViewInfo = true;

                // Only points with a station are checked. The top is Elevation and the bottom is
                // Elevation minus Depth. With a range of 90 to 120, elevation 100 and depth 15
                // gives a bottom of 85, so that point counts.
                int outside = AvailableGeoSticksPoints.Count(p => p.Station.HasValue &&
                    (p.Elevation > ProfileViewElevationMax || p.Elevation - p.Depth < ProfileViewElevationMin));
                ProfileViewFitWarning = outside > 0
                    ? $"{outside} GeoStick(s) reach beyond the profile view elevations ({ProfileViewElevationMin:F2} to {ProfileViewElevationMax:F2})"
                    : null;
            }
            catch (Exception ex)
            {
                // Clears the flag so the palette does not show values from a profile view that
                // failed to load.
                HasProfileViewInfo = false;
                WriteErrorToConsole("Error reading profile view information", ex);
            }
        }

        /// <summary>
        /// Marks the points whose offset lies within the buffer (left offsets are negative) and, when asked, selects just those.
        /// </summary>
        private void ApplyBufferFilter()
        {
            // This returns early before any point is changed.
            if (AvailableGeoSticksPoints == null) return;

            foreach (GeoSticksPointNode point in AvailableGeoSticksPoints)
            {
                // For example, with left 5 and right 10: an offset of -4 or 10 is in range, -6 is
                // out, and a point with no offset is always out.
                point.IsInRange = point.Offset.HasValue && point.Offset.Value >= -BufferLeftOffset && point.Offset.Value <= BufferRightOffset;
                if (AutoSelectPointsInRange)
                {
                    // Without auto-select, the user's existing ticks are kept and only IsInRange
                    // changes.
                    point.IsSelected = point.IsInRange;
                }
            }
            BufferSelectionDescription = $"{AvailableGeoSticksPoints.Count(p => p.IsInRange)} point(s) within {BufferLeftOffset:F2} left and {BufferRightOffset:F2} right";
            UpdateSelectedPointsCount();
        }

        /// <summary>
        /// Orders the points in place by station, distance from the alignment, or location ID.
        /// </summary>
        private void SortAvailablePoints()
        {
            if (AvailableGeoSticksPoints == null) return;

            List<GeoSticksPointNode> sorted;
            switch (PointsSortBy)
            {
                case "Station":
                    // Points without a station get double.MaxValue, so they go last. OrderBy is
                    // stable, so equal keys keep their current order.
                    sorted = AvailableGeoSticksPoints.OrderBy(p => p.Station ?? double.MaxValue).ToList();
                    break;
                case "Distance":
                    sorted = AvailableGeoSticksPoints.OrderBy(p => p.DistanceFromAlignment ?? double.MaxValue).ToList();
                    break;
                default:
                    // Also covers "LocationId" and any unrecognised value. The comparison is
                    // ordinal and case-insensitive, so "bh2" and "BH2" are treated as equal.
                    sorted = AvailableGeoSticksPoints.OrderBy(p => p.LocationId, StringComparer.OrdinalIgnoreCase).ToList();
                    break;
            }
            for (int i = 0; i < sorted.Count; i++)
            {
                // Moving items keeps the same node instances and their handlers. Step i pulls the
                // i-th sorted node into slot i, and slots 0 to i-1 are already final.
                AvailableGeoSticksPoints.Move(AvailableGeoSticksPoints.IndexOf(sorted[i]), i);
            }
        }

        private void UpdateSelectedPointsCount()
        {
            // Gives 0 when there is no list. The Add command is then told to re-check its enabled
            // state.
            SelectedPointsCount = AvailableGeoSticksPoints?.Count(p => p.IsSelected) ?? 0;
            _addToProfileViewCommand?.NotifyCanExecuteChanged();
        }

        private void SelectAllPoints()
        {
            foreach (GeoSticksPointNode point in AvailableGeoSticksPoints)
            {
                point.IsSelected = true;
            }
            // Called once after the loop so the total and the Add command reflect the final
            // selection.
            UpdateSelectedPointsCount();
        }

        private void SelectNonePoints()
        {
            foreach (GeoSticksPointNode point in AvailableGeoSticksPoints)
            {
                point.IsSelected = false;
            }
            UpdateSelectedPointsCount();
        }

        private bool CanSelectPoints()
        {
            // Both select-all and select-none stay disabled until at least one point is loaded.
            return AvailableGeoSticksPoints != null && AvailableGeoSticksPoints.Count > 0;
        }

        /// <summary>
        /// The loaded point with this location ID, or null.
        /// </summary>
        private GeoSticksPointNode FindPointDataByLocationId(string locationId)
        {
            // Uses an exact, case-sensitive match and returns the first node when location IDs
            // repeat.
            return AvailableGeoSticksPoints?.FirstOrDefault(p => p.LocationId == locationId);
        }

        #endregion
    }
}
