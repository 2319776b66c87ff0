/*
 * Partial view-model logic for a palette that lists Civil 3D alignments and their profile views,
 * tracks which views the user has picked, and reads or checks the GeoStick entities tied to one
 * view. RefreshAlignments builds the alignment tree from the active drawing. Selection changes go
 * through UpdateSelectionState, which sets the selected ids and names, loads data for a single
 * view, and switches between the two mutually exclusive modes. GeoSticks are found by scanning
 * model space for entities whose XData carries the location id, the profile view handle as text,
 * and the station. The layer and registered-application helpers create their table records only
 * when they are missing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.Input;
using TelnoNo;
using ExcelDataReader;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ACApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
    {
        #region Commands
        // Refresh Commands
        public RelayCommand RefreshAlignmentsCommand => new(RefreshAlignments);

        // Mode Commands
        public RelayCommand SwitchToViewingModeCommand => new(SwitchToViewingMode);
        /// <summary>
        /// Each read of these expression-bodied commands builds a new RelayCommand, so there is no
        /// single instance to notify; they have no CanExecute, so they need none.
        /// </summary>
        public RelayCommand SwitchToAddingModeCommand => new(SwitchToAddingMode);

        // Point Selection Commands
        public RelayCommand SelectAllPointsCommand => _selectAllPointsCommand ??= 
            new RelayCommand(SelectAllPoints, CanSelectPoints);

        /// <summary>
        /// The ??= caches the command in its field, so NotifyCanExecuteChanged reaches the same
        /// instance the view is bound to and CanSelectPoints is queried again.
        /// </summary>
        public RelayCommand SelectNonePointsCommand => _selectNonePointsCommand ??= 
            new RelayCommand(SelectNonePoints, CanSelectPoints);

        // Profile View Commands
        public RelayCommand SelectAllProfileViewsCommand => new(SelectAllProfileViews);
        /// <summary>
        /// Like the mode commands, these return a fresh command on every read.
        /// </summary>
        public RelayCommand DeselectAllProfileViewsCommand => new(DeselectAllProfileViews);

        // GeoSticks Commands
        public RelayCommand AddToProfileViewCommand => _addToProfileViewCommand ??= 
            new RelayCommand(AddToProfileView, CanAddToProfileView);
        
        /// <summary>
        /// The CanExecute delegate returns false, so a bound control stays disabled and the empty
        /// action never runs.
        /// </summary>
        public RelayCommand RemoveGeoStickCommand => _removeGeoStickCommand ??= new RelayCommand(
            () => { }, 
            () => false);

        /// <summary>
        /// Cached like the other guarded commands; it is enabled only while
        /// CanEditProjectedGeoSticks holds, that is, in viewing mode with GeoSticks loaded.
        /// </summary>
        public RelayCommand EditProjectedGeoSticksCommand => _editProjectedGeoSticksCommand ??= 
            new RelayCommand(EditProjectedGeoSticks, CanEditProjectedGeoSticks);
        #endregion

        #region Observable Properties

        /// <summary>
        /// Root of the tree built by RefreshAlignments: one node per alignment that has at least
        /// one profile view, with the views as children.
        /// </summary>
        public ObservableCollection<AlignmentProfileViewNode> AlignmentProfileViewTree
        {
            get => _alignmentProfileViewTree;
            set => SetProperty(ref _alignmentProfileViewTree, value);
        }

        /// <summary>
        /// Assigning a new collection runs UpdateSelectionState. The selection handlers instead
        /// fill the existing collection in place and raise the change notice by hand.
        /// </summary>
        public ObservableCollection<ProfileViewNode> SelectedProfileViews
        {
            get => _selectedProfileViews;
            set
            {
                // SetProperty's result is ignored, so the selection state is recomputed even when
                // the same collection is assigned again.
                SetProperty(ref _selectedProfileViews, value);
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// Set only by UpdateSelectionState, from the selection count: true for one or more views.
        /// </summary>
        public bool HasSelectedProfileView
        {
            get => _hasSelectedProfileView;
            set => SetProperty(ref _hasSelectedProfileView, value);
        }

        public bool HasMultipleSelectedProfileViews
        {
            get => _hasMultipleSelectedProfileViews;
            set => SetProperty(ref _hasMultipleSelectedProfileViews, value);
        }

        public string SelectedProfileViewName
        {
            get => _selectedProfileViewName;
            set => SetProperty(ref _selectedProfileViewName, value);
        }

        public string SelectedAlignmentName
        {
            get => _selectedAlignmentName;
            set => SetProperty(ref _selectedAlignmentName, value);
        }

        /// <summary>
        /// IsViewingMode and IsAddingMode mirror each other. Setting either one also sets the other
        /// to the opposite value.
        /// </summary>
        public bool IsViewingMode
        {
            get => _isViewingMode;
            set
            {
                // The recursion ends because SetProperty returns false once a value is unchanged.
                // Example: viewing false to true sets adding to false, which sets viewing to true
                // again; that call finds no change and returns.
                if (SetProperty(ref _isViewingMode, value))
                {
                    // This inner assignment runs before the GeoSticks are loaded below, so both
                    // flags are consistent by the time the load and the command notifications run.
                    IsAddingMode = !value;

                    // Load current GeoSticks when switching to viewing mode
                    if (value)
                    {
                        // Only the switch into viewing mode reloads the GeoSticks. Switching to
                        // adding mode leaves CurrentGeoSticks as it was.
                        LoadCurrentGeoSticksInProfileView();
                    }

                    // The null-conditional is defensive only: reading these properties creates the
                    // cached command if it does not exist yet.
                    AddToProfileViewCommand?.NotifyCanExecuteChanged();
                    EditProjectedGeoSticksCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Mirror of IsViewingMode. Setting it true sets IsViewingMode to false, so that path does
        /// not load GeoSticks.
        /// </summary>
        public bool IsAddingMode
        {
            get => _isAddingMode;
            set
            {
                if (SetProperty(ref _isAddingMode, value))
                {
                    // An assignment of false here makes IsViewingMode true, which reloads the
                    // GeoSticks through that setter.
                    IsViewingMode = !value;
                    AddToProfileViewCommand?.NotifyCanExecuteChanged();
                    EditProjectedGeoSticksCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// HasCurrentGeoSticks is computed only when a whole collection is assigned. Items added to
        /// the existing instance later do not update it, so the loader builds a new collection and
        /// assigns it.
        /// </summary>
        public ObservableCollection<ProfileViewGeoStickNode> CurrentGeoSticks
        {
            get => _currentGeoSticks;
            set
            {
                SetProperty(ref _currentGeoSticks, value);
                // A null value counts as empty, so HasCurrentGeoSticks is false for null.
                HasCurrentGeoSticks = value != null && value.Count > 0;
                EditProjectedGeoSticksCommand?.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// This setter and the CurrentGeoSticks setter both notify the edit command, because its
        /// CanExecute reads this flag.
        /// </summary>
        public bool HasCurrentGeoSticks
        {
            get => _hasCurrentGeoSticks;
            set
            {
                SetProperty(ref _hasCurrentGeoSticks, value);
                EditProjectedGeoSticksCommand?.NotifyCanExecuteChanged();
            }
        }

        // ========== BUFFER MODE PROPERTIES ==========

        public bool IsManualSelectionMode
        {
            get => _isManualSelectionMode;
            set
            {
                if (SetProperty(ref _isManualSelectionMode, value))
                {
                    // The two buffer-mode flags mirror each other in the same way as the viewing
                    // and adding modes, and stop recursing through SetProperty's unchanged check.
                    IsBufferSelectionMode = !value;
                }
            }
        }

        public bool IsBufferSelectionMode
        {
            get => _isBufferSelectionMode;
            set
            {
                if (SetProperty(ref _isBufferSelectionMode, value))
                {
                    IsManualSelectionMode = !value;
                }
            }
        }

        /// <summary>
        /// Any change to either offset runs ApplyBufferFilter right away. Assigning the same value
        /// again does nothing.
        /// </summary>
        public double BufferLeftOffset
        {
            get => _bufferLeftOffset;
            set
            {
                if (SetProperty(ref _bufferLeftOffset, value))
                {
                    ApplyBufferFilter();
                }
            }
        }

        public double BufferRightOffset
        {
            get => _bufferRightOffset;
            set
            {
                if (SetProperty(ref _bufferRightOffset, value))
                {
                    ApplyBufferFilter();
                }
            }
        }

        /// <summary>
        /// A display string only; nothing in this part writes it.
        /// </summary>
        public string BufferSelectionDescription
        {
            get => _bufferSelectionDescription;
            set => SetProperty(ref _bufferSelectionDescription, value);
        }

        /// <summary>
        /// Only turning this option on applies the buffer filter. Turning it off leaves the current
        /// point selection as it is.
        /// </summary>
        public bool AutoSelectPointsInRange
        {
            get => _autoSelectPointsInRange;
            set
            {
                if (SetProperty(ref _autoSelectPointsInRange, value))
                {
                    if (value)
                    {
                        ApplyBufferFilter();
                    }
                }
            }
        }

        /// <summary>
        /// The list is sorted again only when the sort key actually changes.
        /// </summary>
        public string PointsSortBy
        {
            get => _pointsSortBy;
            set
            {
                if (SetProperty(ref _pointsSortBy, value))
                {
                    SortAvailablePoints();
                }
            }
        }

        // ========== GEOSTICKS POINTS PROPERTIES ==========
        public ObservableCollection<GeoSticksPointNode> AvailableGeoSticksPoints
        {
            get => _availableGeoSticksPoints;
            set
            {
                // SetProperty's result is ignored, so the count is recomputed on every assignment,
                // including when the same collection is assigned again.
                SetProperty(ref _availableGeoSticksPoints, value);
                // The CollectionChanged handler added at initialization is attached to the first
                // collection instance only. This call keeps the count right when a whole new
                // collection is assigned.
                UpdateSelectedPointsCount();
            }
        }

        /// <summary>
        /// Kept in step by UpdateSelectedPointsCount, which runs on collection changes and on
        /// reassignment.
        /// </summary>
        public int SelectedPointsCount
        {
            get => _selectedPointsCount;
            set => SetProperty(ref _selectedPointsCount, value);
        }

        /// <summary>
        /// Seeded at initialization with four fixed style names.
        /// </summary>
        public ObservableCollection<string> AvailableGeoStickStyles
        {
            get => _availableGeoStickStyles;
            set => SetProperty(ref _availableGeoStickStyles, value);
        }

        // ========== PROFILE VIEW INFO PROPERTIES ==========
        public string ProfileViewStatusMessage
        {
            get => _profileViewStatusMessage;
            set
            {
                // The flag below is derived from this message, so null and the empty string both
                // hide the status.
                SetProperty(ref _profileViewStatusMessage, value);
                HasProfileViewStatusMessage = !string.IsNullOrEmpty(value);
            }
        }

        public bool HasProfileViewStatusMessage
        {
            get => _hasProfileViewStatusMessage;
            set => SetProperty(ref _hasProfileViewStatusMessage, value);
        }

        /// <summary>
        /// The add command's CanAddToProfileView is evaluated again whenever this flag changes.
        /// </summary>
        public bool IsProjectingPoints
        {
            get => _isProjectingPoints;
            set
            {
                if (SetProperty(ref _isProjectingPoints, value))
                {
                    // This notifies through the backing field, so it reaches the add command only
                    // if the command has already been created.
                    _addToProfileViewCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        // Profile View Elevation Range
        public double? ProfileViewElevationMin
        {
            get => _profileViewElevationMin;
            set => SetProperty(ref _profileViewElevationMin, value);
        }

        public double? ProfileViewElevationMax
        {
            get => _profileViewElevationMax;
            set => SetProperty(ref _profileViewElevationMax, value);
        }

        /// <summary>
        /// The elevation range, exaggeration and fit-warning properties are filled by
        /// LoadProfileViewInformation when exactly one profile view is selected.
        /// </summary>
        public double? ProfileViewVerticalExaggeration
        {
            get => _profileViewVerticalExaggeration;
            set => SetProperty(ref _profileViewVerticalExaggeration, value);
        }

        public bool HasProfileViewInfo
        {
            get => _hasProfileViewInfo;
            set => SetProperty(ref _hasProfileViewInfo, value);
        }

        /// <summary>
        /// HasProfileViewFitWarning follows this text in the same way as the status message: false
        /// for null or empty.
        /// </summary>
        public string ProfileViewFitWarning
        {
            get => _profileViewFitWarning;
            set
            {
                SetProperty(ref _profileViewFitWarning, value);
                HasProfileViewFitWarning = !string.IsNullOrEmpty(value);
            }
        }

        public bool HasProfileViewFitWarning
        {
            get => _hasProfileViewFitWarning;
            set => SetProperty(ref _hasProfileViewFitWarning, value);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The fields are assigned directly, so no change notices fire and UpdateSelectionState
        /// does not run during setup.
        /// </summary>
        private void InitializeProfileViewData()
        {
            // These collections must exist before RefreshAlignments and the selection handlers
            // run, because those methods clear and fill them in place.
            _alignmentProfileViewTree = new ObservableCollection<AlignmentProfileViewNode>();
            _availableGeoSticksPoints = new ObservableCollection<GeoSticksPointNode>();
            _selectedProfileViews = new ObservableCollection<ProfileViewNode>();
            _currentGeoSticks = new ObservableCollection<ProfileViewGeoStickNode>();
            _availableGeoStickStyles = new ObservableCollection<string>
            {
                "Default",
                "Style 1",
                "Style 2",
                "Style 3"
            };

            // Subscribe to changes in AvailableGeoSticksPoints
            _availableGeoSticksPoints.CollectionChanged += (s, e) => UpdateSelectedPointsCount();

            // Loads the tree from the active drawing as the last step, after every collection it
            // may touch exists.
            RefreshAlignments();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Takes the full set of picked items, not a single change. A null or empty list clears the
        /// selection.
        /// </summary>
        public void OnProfileViewSelectionChanged(List<ProfileViewNode> selectedItems)
        {
            try
            {
                WriteToConsole($"=== Profile View Selection Changed ===");
                WriteToConsole($"Selected {selectedItems?.Count ?? 0} profile view(s)");

                // Clearing the existing instance, rather than assigning a new one, leaves the
                // bound collection unchanged and skips the setter, so UpdateSelectionState runs
                // only once, at the end.
                _selectedProfileViews.Clear();

                // The incoming items are marked selected here. The loop below clears the flag on
                // every tree node that is not in the new selection.
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    foreach (var item in selectedItems)
                    {
                        _selectedProfileViews.Add(item);
                        item.IsSelected = true;
                        WriteToConsole($"  Selected: {item.ProfileViewName} ({item.AlignmentName})");
                    }
                }

                // Deselect all other profile views
                if (AlignmentProfileViewTree != null)
                {
                    foreach (var alignment in AlignmentProfileViewTree)
                    {
                        foreach (var pv in alignment.ProfileViews)
                        {
                            // Contains uses the nodes' equality. The tree holds the same node
                            // objects that the tree view passes in, so matching nodes keep their
                            // flag.
                            if (!_selectedProfileViews.Contains(pv))
                            {
                                pv.IsSelected = false;
                            }
                        }
                    }
                }

                // Raised by hand because the collection was changed in place, not replaced.
                OnPropertyChanged(nameof(SelectedProfileViews));
                UpdateSelectionState();
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error handling profile view selection", ex);
            }
        }

        /// <summary>
        /// Central reaction to any selection change. It sets the selected ids and names, loads
        /// per-view data, chooses the mode, and refreshes the command states. Zero, one and many
        /// selected views are handled separately.
        /// </summary>
        private void UpdateSelectionState()
        {
            // A null collection is treated as a count of zero.
            int count = _selectedProfileViews?.Count ?? 0;

            HasSelectedProfileView = count > 0;
            HasMultipleSelectedProfileViews = count > 1;

            // With nothing selected, both ids go back to ObjectId.Null.
            // LoadCurrentGeoSticksInProfileView tests for that value and returns an empty list.
            if (count == 0)
            {
                _selectedProfileViewId = ObjectId.Null;
                _selectedAlignmentId = ObjectId.Null;
                SelectedProfileViewName = null;
                SelectedAlignmentName = null;
                WriteToConsole("No profile views selected");
            }
            else if (count == 1)
            {
                // Single selection - allow both viewing and adding modes
                var selectedPV = _selectedProfileViews[0];
                // The ids must be set before the loads below, because
                // LoadCurrentGeoSticksInProfileView reads _selectedProfileViewId.
                _selectedProfileViewId = selectedPV.ProfileViewId;
                _selectedAlignmentId = selectedPV.AlignmentId;
                SelectedProfileViewName = selectedPV.ProfileViewName;
                SelectedAlignmentName = selectedPV.AlignmentName;

                WriteToConsole($"Single selection: {selectedPV.ProfileViewName}");

                // Load data for current profile view
                LoadCurrentGeoSticksInProfileView();
                LoadAvailableGeoSticksPoints();
                LoadProfileViewInformation();

                // Auto-switch mode based on whether GeoSticks exist
                if (CurrentGeoSticks == null || CurrentGeoSticks.Count == 0)
                {
                    WriteToConsole("No existing GeoSticks - switching to Adding mode");
                    // If adding mode was already on, this does nothing. If the mode flips from
                    // viewing, it does not reload, because the GeoSticks were just loaded above.
                    IsAddingMode = true;

                }
                else
                {
                    WriteToConsole($"Found {CurrentGeoSticks.Count} existing GeoSticks - switching to Viewing mode");
                    // When the mode flips from adding to viewing, the IsViewingMode setter loads
                    // the GeoSticks a second time. If viewing mode was already on, nothing more
                    // happens.
                    IsViewingMode = true;
                }
            }
            else
            {
                // Multiple selection - only allow adding mode
                var firstPV = _selectedProfileViews[0];
                // With several views selected, only the first node's ids are kept, so any id-based
                // lookup that runs afterwards works on that view.
                _selectedProfileViewId = firstPV.ProfileViewId;
                _selectedAlignmentId = firstPV.AlignmentId;
                SelectedProfileViewName = $"{count} profile views selected";
                SelectedAlignmentName = "Multiple alignments";

                WriteToConsole($"Multi-selection: {count} profile views");

                // Force adding mode for multiple selection
                IsViewingMode = false;
                // After IsViewingMode = false, the mirrored setter has already made this true, so
                // this line only has an effect if viewing was already off and adding was still
                // false.
                IsAddingMode = true;

                // Clear view-specific data
                AvailableGeoSticksPoints?.Clear();
            }

            // Update command states
            AddToProfileViewCommand?.NotifyCanExecuteChanged();
            // The point commands are notified together with the add command, because their
            // CanExecute may depend on the selection that just changed.
            SelectAllPointsCommand?.NotifyCanExecuteChanged();
            SelectNonePointsCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Adds every profile view node in the tree to the selection, then runs the same state
        /// update as a manual multi-select. Two or more views force adding mode.
        /// </summary>
        private void SelectAllProfileViews()
        {
            WriteToConsole("Selecting all profile views...");

            _selectedProfileViews.Clear();

            foreach (var alignment in AlignmentProfileViewTree)
            {
                foreach (var pv in alignment.ProfileViews)
                {
                    _selectedProfileViews.Add(pv);
                    pv.IsSelected = true;
                }
            }

            OnPropertyChanged(nameof(SelectedProfileViews));
            UpdateSelectionState();
        }

        /// <summary>
        /// Clears the flags on the selected nodes, then empties the selection. UpdateSelectionState
        /// then sees a count of zero and resets the ids and names.
        /// </summary>
        private void DeselectAllProfileViews()
        {
            WriteToConsole("Deselecting all profile views...");

            // ToList takes a snapshot of the selection before the loop changes each node's flag.
            foreach (var pv in _selectedProfileViews.ToList())
            {
                pv.IsSelected = false;
            }

            // Emptying the collection in place skips the setter, so the notice and the state
            // update are called directly.
            _selectedProfileViews.Clear();
            OnPropertyChanged(nameof(SelectedProfileViews));
            UpdateSelectionState();
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Rebuilds the alignment tree from the active document. It runs at initialization and
        /// through RefreshAlignmentsCommand. Errors are logged and shown in the status message, and
        /// the old tree may be left empty.
        /// </summary>
        private void RefreshAlignments()
        {
            try
            {
                WriteToConsole("=== Refreshing Alignments ===");

                Document doc = ACApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                CivilDocument civilDoc = CivilApplication.ActiveDocument;

                // The bound tree is emptied first. On success it is replaced by newTree, so the
                // view never shows a half-built list.
                AlignmentProfileViewTree?.Clear();
                var newTree = new ObservableCollection<AlignmentProfileViewNode>();

                // The document is locked because this code runs from a palette, outside a command
                // context, and still opens database objects.
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Returns the ids of all alignments known to the Civil document. Each id
                        // is opened read-only and checked with a cast, because other object types
                        // are skipped.
                        ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();

                        foreach (ObjectId alignmentId in alignmentIds)
                        {
                            Alignment alignment = tr.GetObject(alignmentId, OpenMode.ForRead) as Alignment;
                            // Ids that do not open as an Alignment are skipped without logging.
                            if (alignment == null) continue;

                            var alignmentNode = new AlignmentProfileViewNode
                            {
                                AlignmentName = alignment.Name,
                                AlignmentId = alignmentId
                            };

                            // Each profile view node stores its parent alignment's id and name, so
                            // selection handling can use either one without walking the tree.
                            ObjectIdCollection profileViewIds = alignment.GetProfileViewIds();

                            foreach (ObjectId pvId in profileViewIds)
                            {
                                ProfileView profileView = tr.GetObject(pvId, OpenMode.ForRead) as ProfileView;
                                if (profileView == null) continue;

                                var profileViewNode = new ProfileViewNode
                                {
                                    ProfileViewName = profileView.Name,
                                    ProfileViewId = pvId,
                                    AlignmentId = alignmentId,
                                    AlignmentName = alignment.Name,
                                    IsSelected = false
                                };

                                alignmentNode.ProfileViews.Add(profileViewNode);
                            }

                            // Alignments that have no profile views are left out of the tree.
                            if (alignmentNode.ProfileViews.Count > 0)
                            {
                                newTree.Add(alignmentNode);
                            }
                        }

                        // The transaction only reads, but committing it ends it normally instead
                        // of aborting it when it is disposed.
                        tr.Commit();
                    }
                }

                // Assigning through the property raises the change notice for the new collection.
                AlignmentProfileViewTree = newTree;
                WriteSuccessToConsole($"Found {newTree.Count} alignment(s) with profile views");

                foreach (var alignment in newTree)
                {
                    WriteToConsole($"  {alignment.AlignmentName}: {alignment.ProfileViewCount} profile view(s)");
                }
            }
            catch (Exception ex)
            {
                WriteErrorToConsole("Error refreshing alignments", ex);
                // The status setter also turns on HasProfileViewStatusMessage so the error shows
                // in the palette.
                ProfileViewStatusMessage = "Error: " + ex.Message;
            }
        }
        #endregion

        #region Mode Management

        /// <summary>
        /// Both mode switches go through the mirrored setters, so all reloading and command
        /// notification happens there.
        /// </summary>
        private void SwitchToViewingMode()
        {
            IsViewingMode = true;
        }

        private void SwitchToAddingMode()
        {
            IsAddingMode = true;
        }

        /// <summary>
        /// Editing only switches to adding mode; the loaded GeoSticks stay in CurrentGeoSticks.
        /// </summary>
        private void EditProjectedGeoSticks()
        {
            WriteToConsole("Switching to Adding mode to edit projected GeoSticks");
            IsAddingMode = true;
        }

        /// <summary>
        /// Both flags raise notifications for this command when they change, so its enabled state
        /// follows the mode and the loaded count.
        /// </summary>
        private bool CanEditProjectedGeoSticks()
        {
            return IsViewingMode && HasCurrentGeoSticks;
        }

        #endregion

        #region GeoSticks Data Loading

        /// <summary>
        /// Rebuilds CurrentGeoSticks for _selectedProfileViewId by scanning every model-space
        /// entity for GeoStick XData. It always ends by assigning a collection, empty on a missing
        /// selection, a missing view or an error, so HasCurrentGeoSticks and the edit command are
        /// always updated.
        /// </summary>
        private void LoadCurrentGeoSticksInProfileView()
        {
            try
            {
                WriteToConsole("=== Loading Current GeoSticks ===");

                // The old list is cleared at once. The new one is built separately and assigned
                // only at the end.
                CurrentGeoSticks?.Clear();
                var newGeoSticks = new ObservableCollection<ProfileViewGeoStickNode>();

                // ObjectId.Null is the value UpdateSelectionState stores when nothing is selected.
                if (_selectedProfileViewId == ObjectId.Null)
                {
                    WriteWarningToConsole("No profile view selected");
                    CurrentGeoSticks = newGeoSticks;
                    return;
                }

                // The same document-lock and read-only transaction pattern as RefreshAlignments.
                // Here the lock covers the whole model-space scan.
                Document doc = ACApp.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The profile view is opened only to check that it exists and to log
                            // its name. Matching is done on the handle of the stored id.
                            ProfileView profileView = tr.GetObject(_selectedProfileViewId, OpenMode.ForRead) as ProfileView;
                            if (profileView == null)
                            {
                                WriteWarningToConsole("Profile view not found");
                                CurrentGeoSticks = newGeoSticks;
                                return;
                            }

                            // Get the ModelSpace BlockTableRecord to enumerate its entities
                            BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            // Every entity in model space is visited, so the cost grows with the
                            // size of the drawing, not with the number of GeoSticks.
                            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                            WriteToConsole($"Scanning profile view: {profileView.Name}");

                            // Iterate through all entities in ModelSpace
                            foreach (ObjectId id in ms)
                            {
                                // Ids that do not open as an Entity are skipped.
                                Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                                if (entity == null) continue;

                                // Check if this is a GeoStick by checking for our XData
                                ResultBuffer xData = entity.GetXDataForApplication(GEOSTICK_XDATA_APPNAME);
                                if (xData != null)
                                {
                                    try
                                    {
                                        // The XData layout read here is: index 0 is the registered
                                        // app name, 1 is the location id, 2 is the profile view
                                        // handle as text, and 3 is the station.
                                        var values = xData.AsArray();
                                        // The buffer is disposed as soon as its values are copied
                                        // into the array, before they are used.
                                        xData.Dispose(); // Dispose ResultBuffer after reading

                                        // Entries with fewer than four values are ignored here,
                                        // while GeoStickExistsInProfileView accepts three.
                                        // Example: a record holding only the app name, location id
                                        // and handle is seen by the existence check but not
                                        // loaded.
                                        if (values.Length >= 4) // At least app name + locationId + profileViewHandle + station
                                        {
                                            string locationId = values[1].Value.ToString();
                                            string storedPVHandle = values[2].Value.ToString();
                                            double station = Convert.ToDouble(values[3].Value);

                                            // Check if this GeoStick belongs to current profile view
                                            if (storedPVHandle == _selectedProfileViewId.Handle.ToString())
                                            {
                                                // Check if we already have this GeoStick (avoid duplicates)
                                                if (!newGeoSticks.Any(g => g.LocationId == locationId))
                                                {
                                                    // Offset, elevation and depth come from the point
                                                    // data, not from the entity. When no point data is
                                                    // found, they default to 0.0, while the station
                                                    // comes from the XData.
                                                    var pointData = FindPointDataByLocationId(locationId);
                                                    var geoStickNode = new ProfileViewGeoStickNode
                                                    {
                                                        LocationId = locationId,
                                                        Station = station,
                                                        Offset = pointData?.Offset ?? 0.0,
                                                        Elevation = pointData?.Elevation ?? 0.0,
                                                        Depth = pointData?.Depth ?? 0.0,
                                                        CurrentStyle = "Default",
                                                        ObjectId = id
                                                    };
                                                    // Duplicates are found by location id, so when
                                                    // several entities share one id in the same view,
                                                    // only the first one met in model space is listed,
                                                    // with its ObjectId.
                                                    newGeoSticks.Add(geoStickNode);

                                                    WriteToConsole($"  Found: {locationId} at Station {station:F2}");
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // One malformed record stops only that entity, not the
                                        // scan.
                                        WriteErrorToConsole($"Error reading GeoStick XData: {ex.Message}", ex);
                                    }
                                }
                            }

                            // Not reached on the early return above. In that case the transaction
                            // ends by being disposed, which only matters for a read-only scan like
                            // this one.
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            // A failure during the scan is logged here, and the GeoSticks already
                            // collected are still assigned below.
                            WriteErrorToConsole($"Error in transaction", ex);
                        }
                    }
                }
                // Assigning the new collection updates HasCurrentGeoSticks and the edit command
                // through the setter.
                CurrentGeoSticks = newGeoSticks;

                if (newGeoSticks.Count > 0)
                {
                    WriteSuccessToConsole($"Loaded {newGeoSticks.Count} GeoStick(s) from profile view");
                    // The count shown here is the number of distinct location ids found for this
                    // view.
                    ProfileViewStatusMessage = $"? {newGeoSticks.Count} GeoStick(s) in this profile view";
                }
                else
                {
                    WriteToConsole("No GeoSticks found in this profile view");
                    ProfileViewStatusMessage = $"No GeoSticks in this profile view";
                }
            }
            catch (Exception ex)
            {
                // The error path also assigns an empty collection, so the edit command becomes
                // disabled.
                WriteErrorToConsole("Error loading current GeoSticks", ex);
                ProfileViewStatusMessage = "Error: " + ex.Message;
                CurrentGeoSticks = new ObservableCollection<ProfileViewGeoStickNode>();
            }
        }

        /// <summary>
        /// Check if a GeoStick already exists in the profile view
        /// </summary>
        private bool GeoStickExistsInProfileView(Transaction tr, Database db, string locationId, ObjectId profileViewId)
        {
            try
            {
                // The caller supplies the transaction and database, so this check sees objects
                // added earlier in the same transaction that are not committed yet.
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in ms)
                {
                    Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null) continue;

                    // A GeoStick counts as a match when both the location id and the profile view
                    // handle match. The station is not compared.
                    ResultBuffer xData = entity.GetXDataForApplication(GEOSTICK_XDATA_APPNAME);
                    if (xData != null)
                    {
                        TypedValue[] values = xData.AsArray();
                        xData.Dispose();

                        // Only the location id and the handle are needed here, so three values are
                        // enough.
                        if (values.Length > 2)
                        {
                            string storedLocationId = values[1].Value.ToString();
                            string storedPVHandle = values[2].Value.ToString();

                            // Check if same GeoStick location ID in same profile view
                            if (storedLocationId == locationId &&
                                storedPVHandle == profileViewId.Handle.ToString())
                            {
                                // Returns at the first match, so a duplicate later in model space
                                // is never opened.
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteErrorToConsole($"Error checking for existing GeoStick: {ex.Message}", ex);
                // Errors are logged and reported as not found, so a caller will go ahead as if no
                // GeoStick exists.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns the id of the named layer, creating it in the caller's transaction if it is
        /// missing. Layer table names are compared without regard to case, so an existing layer is
        /// reused whatever its capitals.
        /// </summary>
        private ObjectId GetOrCreateLayer(Transaction tr, Database db, string layerName)
        {
            LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

            // An existing layer is returned as it is; its color and other settings are not
            // changed.
            if (lt.Has(layerName))
            {
                return lt[layerName];
            }

            // The table is opened for read first and upgraded only when a record has to be added.
            lt.UpgradeOpen();
            using (LayerTableRecord ltr = new LayerTableRecord())
            {
                ltr.Name = layerName;
                // New layers get AutoCAD Color Index 1, set by index, not as a true color.
                ltr.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 1);
                ObjectId layerId = lt.Add(ltr);
                // The record must be registered with the transaction after lt.Add, so it is
                // committed or rolled back together with the caller's other changes.
                tr.AddNewlyCreatedDBObject(ltr, true);

                WriteToConsole($"Created layer: {layerName}");
                return layerId;
            }
        }

        /// <summary>
        /// Makes sure the XData application name is in the RegApp table. XData under an
        /// unregistered name cannot be attached to an entity, so this has to run before any
        /// GeoStick XData is written.
        /// </summary>
        private void RegisterXDataApp(Transaction tr, Database db, string appName)
        {
            RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;

            // Does nothing when the name is already registered, so it is safe to call before every
            // write.
            if (!rat.Has(appName))
            {
                // The same read-then-upgrade pattern as GetOrCreateLayer, so a write open happens
                // only when something is added.
                rat.UpgradeOpen();
                using (RegAppTableRecord ratr = new RegAppTableRecord())
                {
                    ratr.Name = appName;
                    rat.Add(ratr);
                    // Added through the caller's transaction, so the registration is kept only if
                    // that transaction commits.
                    tr.AddNewlyCreatedDBObject(ratr, true);

                    WriteToConsole($"Registered XData application: {appName}");
                }
            }
        }
    }
}
