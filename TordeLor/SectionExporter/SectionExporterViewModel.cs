/*
 * Drives a palette that lists the profile views, section views, alignments and profiles in the
 * active Civil 3D drawing and writes each selected profile view's geometry to its own DXF or DWG
 * file. RefreshPalette loads the view lists, rebuilds the per-view export list while keeping
 * earlier choices, and sets the CanExport flags and status text the palette binds to.
 * ExportSectionToDXF then handles each selected view in turn: it draws a frame polyline over the
 * view's extent, extracts profile polylines, optionally extends and splits them to build regions,
 * moves the result to the origin, optionally scales Y by 1/VerticalExag, lifts it by the elevation
 * datum and writes it out with Wblock. Each stage takes its own document lock and transaction, so
 * a failure in one stage is printed to the command line and the loop carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows.Forms;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// View model for the palette: observable properties hold the drawing lists and export options,
    /// and RelayCommand properties expose the close, refresh, browse and export actions to the
    /// bound UI.
    /// </summary>
    public class SectionExporterViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Name passed to ClosePalette, so it has to match the name the palette was opened under.
        /// </summary>
        private string commandName;
        private ObservableCollection<ProfileViewStatic> profileViews;
        private ObservableCollection<SectionViewStatic> sectionViews;
        private ObservableCollection<AlignmentStatic> alignments;
        private ObservableCollection<ProfileStatic> profiles;
        /// <summary>
        /// One PVExport per profile view; it carries the selection flag, extent, base point,
        /// exaggeration and datum that the export loop reads.
        /// </summary>
        private ObservableCollection<PVExport> profilesViewsToExport;
        
        /// <summary>
        /// These three flags change only in ValidateExportingState.
        /// </summary>
        private bool canExportProfileViews = false;
        private bool canExportSectionViews = false;
        private bool canExportSections = false;

        /// <summary>
        /// Defaults below match the Everything preset except ExtendLastProfiles,
        /// ExtractProfileViewFrame and CloseProfileGaps, which that preset turns on only when it is
        /// actually assigned.
        /// </summary>
        private ExportFileType exportFileType = ExportFileType.DXF;
        private ExportQuickSettings exportQuickSettings = ExportQuickSettings.Everything;
        private string exportPath;
        private bool weedProfiles = true;
        /// <summary>
        /// Weed distance and angle go straight to C3Dextract.ExtractPolylineFromProfileView when
        /// WeedProfiles is true.
        /// </summary>
        private double weedDistance = 1;
        private double weedAngle = 0.1;
        private double curveApproximation = 1;
        private bool extendLastProfiles = false;
        private bool extendProfiles = false;
        private bool extendProfilesUsingMaxLength = false;
        private double extendMaxLength = 10;
        private bool closeProfileGaps = false;
        private double closeGapDistance = 1;
        private bool extractProfileViewFrame = false;
        private bool extractRegions = true;
        private bool extractProfiles = true;
        private bool keepProfileViewExaggeration = false;
        private bool deleteExtractedObjects = true;
        /// <summary>
        /// Decides the frame polyline's layer and is also passed to profile extraction.
        /// </summary>
        private ExtractProfileLayerSettings profileLayerSettings = ExtractProfileLayerSettings.Style;
        /// <summary>
        /// Same text RefreshPalette shows when the export list is empty, so the palette reads
        /// consistently before the first refresh.
        /// </summary>
        private string statusMessage = "No Profiles Views to Export!";


        /// <summary>
        /// Only stores the command name; the lists stay null until RefreshPalette runs, and
        /// ValidateExportingState needs them to be filled first.
        /// </summary>
        public SectionExporterViewModel(string commandName_)
        {
            CommandName = commandName_;
        }
        public string CommandName
        {
            get => commandName;
            set => SetProperty(ref commandName, value);
        }
        /// <summary>
        /// Boxed enum values for a combo box's items source; a new array is built on every read.
        /// </summary>
        public Array ExportQuickSettingsTypes
        {
            get => Enum.GetValues(typeof(ExportQuickSettings));
        }

        /// <summary>
        /// Picking a preset overwrites the individual option properties, and each of those raises
        /// its own change notification, so the bound check boxes follow along.
        /// </summary>
        public ExportQuickSettings ExportQuickSettings
        {
            get { return exportQuickSettings; }
            set
            {
                SetProperty(ref exportQuickSettings, value);
                // The switch runs on every assignment, even when the value is unchanged, so
                // choosing the same preset again puts back its values over any manual edits.
                switch (exportQuickSettings)
                {
                    // Regions only: profiles and the frame are not exported, the end profiles are
                    // extended to the frame, weeding uses distance 1 and angle 0.1, and gap
                    // closing is on.
                    case ExportQuickSettings.RegionsOnly:
                        ExtractProfiles = false;
                        ExtractRegions = true;
                        ExtractProfileViewFrame = false;
                        //switch ExtractProfiles off
                        //switch ExtractRegions on extended
                        //switch ExtractProfileViewShape off
                        ExtendLastProfiles = true;
                        WeedProfiles = true;
                        WeedDistance = 1;
                        WeedAngle = 0.1;
                        CloseProfileGaps = true;
                        break;
                    // Profiles only leaves ExtendLastProfiles and CloseProfileGaps as they were,
                    // so values set by an earlier preset or by hand are kept.
                    case ExportQuickSettings.ProfilesOnly:
                        ExtractRegions = false;
                        ExtractProfiles = true;
                        ExtractProfileViewFrame = false;
                        WeedProfiles = true;
                        WeedDistance = 1;
                        WeedAngle = 0.1;
                        // switch ExtractProfiles on
                        // switch ExtractRegions off
                        // switch ExtractProfileViewShape off
                        ExtractRegions = false;
                        break;
                    // Everything turns on all three outputs together with end extension, weeding
                    // at 1 / 0.1 and gap closing.
                    case ExportQuickSettings.Everything:
                        ExtractProfiles = true;
                        ExtractRegions = true;
                        ExtractProfileViewFrame = true;
                        // switch ExtractProfiles on
                        // switch ExtractRegions on extended
                        // switch ExtractProfileViewShape on
                        ExtractRegions = true;
                        ExtendLastProfiles = true;
                        WeedProfiles = true;
                        WeedDistance = 1;
                        WeedAngle = 0.1;
                        CloseProfileGaps = true;
                        break;
                    // Custom changes nothing; the current option values simply stay in effect.
                    case ExportQuickSettings.Custom:
                        break;
                }
            }
        }
        public Array ExportTypes
        {
            get => Enum.GetValues(typeof(ExportFileType));
        }
        public Array ProfileLayerSettingsTypes
        {
            get => Enum.GetValues(typeof(ExtractProfileLayerSettings));
        }

        /// <summary>
        /// Assigning a new collection raises PropertyChanged; RefreshProfileAndSectionViews refills
        /// the existing instance in place when it already has items.
        /// </summary>
        public ObservableCollection<ProfileViewStatic> ProfileViews
        {
            get => profileViews;
            set => SetProperty(ref profileViews, value);
        }
        public ObservableCollection<SectionViewStatic> SectionViews
        {
            get => sectionViews;
            set => SetProperty(ref sectionViews, value);
        }
        public ObservableCollection<AlignmentStatic> Alignments
        {
            get => alignments;
            set => SetProperty(ref alignments, value);
        }
        public ObservableCollection<ProfileStatic> Profiles
        {
            get => profiles;
            set => SetProperty(ref profiles, value);
        }

        /// <summary>
        /// RefreshPVExportList ends by assigning a newly sorted collection here, so bindings always
        /// receive a fresh instance after a refresh.
        /// </summary>
        public ObservableCollection<PVExport> ProfilesViewsToExport
        {
            get => profilesViewsToExport;
            set => SetProperty(ref profilesViewsToExport, value);
        }

        public bool CanExportProfileViews
        {
            get => canExportProfileViews;
            set => SetProperty(ref canExportProfileViews, value);
        }

        public bool CanExportSectionViews
        {
            get => canExportSectionViews;
            set => SetProperty(ref canExportSectionViews, value);
        }

        public bool CanExportSections
        {
            get => canExportSections;
            set => SetProperty(ref canExportSections, value);
        }

        /// <summary>
        /// Folder used with Path.Combine for every exported file; RefreshPalette fills it from
        /// DWGPREFIX when null or empty.
        /// </summary>
        public string ExportPath
        {
            get => exportPath;
            set => SetProperty(ref exportPath, value);
        }

        public ExportFileType ExportFileType
        {
            get => exportFileType;
            set => SetProperty(ref exportFileType, value);
        }

        public bool WeedProfiles
        {
            get => weedProfiles;
            set => SetProperty(ref weedProfiles, value);
        }
        public double WeedDistance
        {
            get => weedDistance;
            set => SetProperty(ref weedDistance, value);
        }
        public double WeedAngle
        {
            get => weedAngle;
            set => SetProperty(ref weedAngle, value);
        }   
        /// <summary>
        /// Passed to profile extraction as the curve approximation value for each profile.
        /// </summary>
        public double CurveApproximation
        {
            get => curveApproximation;
            set => SetProperty(ref curveApproximation, value);
        }  
        public bool ExtendLastProfiles
        {
            get => extendLastProfiles;
            set => SetProperty(ref extendLastProfiles, value);
        }
        public bool ExtendProfiles
        {
            get => extendProfiles;
            set => SetProperty(ref extendProfiles, value);
        }
        public bool ExtendProfilesUsingMaxLength
        {
            get => extendProfilesUsingMaxLength;
            set => SetProperty(ref extendProfilesUsingMaxLength, value);
        }
        public double ExtendMaxLength
        {
            get => extendMaxLength;
            set => SetProperty(ref extendMaxLength, value);
        }
        public bool CloseProfileGaps
        {
            get => closeProfileGaps;
            set => SetProperty(ref closeProfileGaps, value);
        }
        public double CloseGapDistance
        {
            get => closeGapDistance;
            set => SetProperty(ref closeGapDistance, value);
        }
        public bool ExtractProfileViewFrame
        {
            get => extractProfileViewFrame;
            set => SetProperty(ref extractProfileViewFrame, value);
        }
        /// <summary>
        /// ExportSectionToDXF reads some options through these properties and others through their
        /// backing fields; the setters only assign, so both give the same value.
        /// </summary>
        public bool ExtractRegions
        {
            get => extractRegions;
            set => SetProperty(ref extractRegions, value);
        }
        public bool ExtractProfiles
        {
            get => extractProfiles;
            set => SetProperty(ref extractProfiles, value);
        }
        public bool KeepProfileViewExaggeration
        {
            get => keepProfileViewExaggeration;
            set => SetProperty(ref keepProfileViewExaggeration, value);
        }
        public bool DeleteExtractedObjects
        {
            get => deleteExtractedObjects;
            set => SetProperty(ref deleteExtractedObjects, value);
        }

        public ExtractProfileLayerSettings ProfileLayerSettings
        {
            get => profileLayerSettings;
            set => SetProperty(ref profileLayerSettings, value);
        }

        public string StatusMessage
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        /// <summary>
        /// Each read builds a new RelayCommand with no CanExecute predicate, so the command stays
        /// enabled whatever the CanExport flags say.
        /// </summary>
        public RelayCommand ClosePaletteCommand
        {
            get => new RelayCommand(new Action(ClosePaletteCommandExecute));
        }

        public void ClosePaletteCommandExecute()
        {
            ClosePalette(CommandName);
        }

        public RelayCommand RefreshPaletteCommand
        {
            get => new RelayCommand(RefreshPalette);
        }

        /// <summary>
        /// Order matters: the profile views must be loaded before the export list is built from
        /// them, and both lists must be filled before ValidateExportingState reads their counts.
        /// </summary>
        public override void RefreshPalette()
        {
            if (ExportPath == null || ExportPath == string.Empty)
            {
                // DWGPREFIX is the folder of the current drawing, so exports land next to it by
                // default.
                ExportPath = (string)Application.GetSystemVariable("DWGPREFIX");
            }

            RefreshProfileAndSectionViews();
            RefreshPVExportList();
            RefreshSVExportList();
            ValidateExportingState();

            // The status line reflects profile views only; section views have no effect on it.
            if (ProfilesViewsToExport.Count > 0)
            {
                StatusMessage = "Ready to Export!";
            }
            else
            {
                StatusMessage = "No Profiles Views to Export!";
            }
        }

        /// <summary>
        /// Needs ProfilesViewsToExport and SectionViews to be non-null, so call it after the
        /// refresh methods. Example: 0 profile views and 2 section views give false, true and then
        /// CanExportSections true; with 0 of each all three flags are false.
        /// </summary>
        public void ValidateExportingState()
        {
            if (ProfilesViewsToExport.Count > 0)
            {
                CanExportProfileViews = true;
            }
            else
            {
                CanExportProfileViews = false;
            }

            if (SectionViews.Count > 0)
            {
                CanExportSectionViews = true;
            }
            else
            {
                CanExportSectionViews = false;
            }

            if (!CanExportProfileViews && !CanExportSectionViews)
            {
                CanExportSections = false;
                return;
            }
            CanExportSections = true;
        }

        /// <summary>
        /// For each of the four lists, a null or empty collection is replaced by a new one, while a
        /// populated one is cleared and refilled so bound controls keep the same instance and get
        /// collection-changed events. Every branch queries the drawing again through C3Dobjects.
        /// </summary>
        public void RefreshProfileAndSectionViews()
        {
            if (ProfileViews == null || ProfileViews.Count == 0)
            {
                ProfileViews = new ObservableCollection<ProfileViewStatic>(
                    C3Dobjects.GetProfileViews());
            }
            else
            {
                ProfileViews.Clear();
                foreach (var profileView in C3Dobjects.GetProfileViews())
                {
                    ProfileViews.Add(profileView);
                }
            }

            if (SectionViews == null || SectionViews.Count == 0)
            {
                SectionViews = new ObservableCollection<SectionViewStatic>(
                    C3Dobjects.GetSectionViews());
            }
            else
            {
                SectionViews.Clear();
                foreach (var sectionView in C3Dobjects.GetSectionViews())
                {
                    SectionViews.Add(sectionView);
                }
            }

            if (Alignments == null || Alignments.Count == 0)
            {
                Alignments = new ObservableCollection<AlignmentStatic>(
                C3Dobjects.GetAlignments(false));
            }
            else
            {
                Alignments.Clear();
                foreach (var alignment in C3Dobjects.GetAlignments(false))
                {
                    Alignments.Add(alignment);
                }
            }

            if (Profiles == null || Profiles.Count == 0)
            {
                Profiles = new ObservableCollection<ProfileStatic>(
                    C3Dobjects.GetProfiles());
            }
            else
            {
                Profiles.Clear();
                foreach (var profile in C3Dobjects.GetProfiles())
                {
                    Profiles.Add(profile);
                }
            }
            
        }

        /// <summary>
        /// Rebuilds the export list from the ProfileViews already loaded, without querying the
        /// drawing again. Entries are matched by ObjectId, so per-view settings survive a refresh.
        /// Example: the list holds A (unselected) and B, and the drawing now has A and C; the
        /// result keeps A's existing entry, adds a new entry for C and drops B.
        /// </summary>
        public void RefreshPVExportList()
        {
            if (ProfilesViewsToExport == null || ProfilesViewsToExport.Count == 0)
            {
                ProfilesViewsToExport = new ObservableCollection<PVExport>();
                foreach (var pv in ProfileViews)
                {
                    // A first build creates an entry with all three flags true for every view.
                    ProfilesViewsToExport.Add(new PVExport(pv.Name, true, true, true, pv));
                }
            }
            else
            {
                // A copy has to be taken first, because Clear on the live collection would
                // otherwise leave nothing to match against.
                var oldPVExportList = new ObservableCollection<PVExport>(
                    ProfilesViewsToExport);
                ProfilesViewsToExport.Clear();
                foreach (var pv in ProfileViews)
                {
                    // FirstOrDefault keeps the first old entry with the same ObjectId; a view with
                    // no match gets a new default entry.
                    var oldpvexport = oldPVExportList
                        .FirstOrDefault(x => x.ProfileView.ObjectId == pv.ObjectId);
                    if (oldpvexport != null )
                    {
                        ProfilesViewsToExport.Add(oldpvexport);
                    }
                    else
                    {
                        ProfilesViewsToExport.Add(new PVExport(pv.Name, true, true, true, pv));
                    }
                }
            }

            // Sorting by alignment name groups views of the same alignment; OrderBy is stable, so
            // views that share an alignment stay in list order.
            ProfilesViewsToExport = new ObservableCollection<PVExport>(
                    ProfilesViewsToExport.OrderBy(x => x.ProfileView.AlignmentName)
                    );
        }
        public void RefreshSVExportList()
        {

        }

        /// <summary>
        /// Offsets the base point by chainage in X and elevation in Y and ignores Z, with no
        /// exaggeration or datum applied. Example: base (1000, 200), chainage 50, elevation 12
        /// gives (1050, 212).
        /// </summary>
        public Point2d StationElevationToModelPoint(Point3d ProfileBasePoint,
            double Chainage, double Elevation)
        {
            Point2d point = new Point2d();
            double x = ProfileBasePoint.X + Chainage;
            double y = ProfileBasePoint.Y + Elevation;
            point = new Point2d(x, y);
            return point;
        }

        public RelayCommand BrowseExportPathFolderCommand
        {
            get => new RelayCommand(BrowseExportPathFolder);
        }

        /// <summary>
        /// A missing or null ExportPath is reset to the drawing folder first so the dialog opens
        /// somewhere valid; cancelling the dialog leaves the path unchanged.
        /// </summary>
        public void BrowseExportPathFolder()
        {
            if (!Directory.Exists(ExportPath))
            {
                ExportPath = (string)Application.GetSystemVariable("DWGPREFIX");
            }
            var folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Select a folder to export the sections to";
            folderDialog.ShowNewFolderButton = true;
            folderDialog.SelectedPath = ExportPath;
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                ExportPath = folderDialog.SelectedPath;
            }
        }
        public RelayCommand ExportSectionToDXFCommand
        {
            get => new RelayCommand(ExportSectionToDXF);
        }
        /// <summary>
        /// Works through the export list one view at a time. Each stage locks the document, works
        /// in its own transaction and prints any exception, so a failed stage leaves the remaining
        /// stages and views to run.
        /// </summary>
        public void ExportSectionToDXF()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Counts only views whose file write succeeded; it feeds the status message.
            int exportedPvs = 0;

            // Brings the export list in line with the loaded profile views, keeping the selection
            // and settings of entries that still exist.
            RefreshPVExportList();

            foreach (var newpvexport in ProfilesViewsToExport)
            {
                if (!newpvexport.IsSelected) { continue; } // skip unselected profile views

                // Z is set to 0, and this point is used both for the move to the origin and as the
                // Wblock base point.
                var basePoint = new Point3d(newpvexport.BasePoint.X, newpvexport.BasePoint.Y, 0);
                var moveVector = basePoint.GetVectorTo(Point3d.Origin);

                // polyLinesToExport holds everything written to the file; profilesExtracted holds
                // the region boundary inputs (the frame copy and the profiles); entsToErase holds
                // the frame when it is not exported.
                ObjectIdCollection polyLinesToExport = new ObjectIdCollection();
                ObjectIdCollection profilesExtracted = new ObjectIdCollection();
                ObjectIdCollection entsToErase = new ObjectIdCollection();

                // create the boundary on the profile view
                DocumentLock docLock = doc.LockDocument();
                // A lock is taken because the command runs from a modeless palette, outside a
                // regular AutoCAD command context.
                try
                {
                    using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        var bt = tr
                            .GetObject(
                            Application.DocumentManager.MdiActiveDocument.Database.BlockTableId,
                            OpenMode.ForRead) as BlockTable;

                        var btr = tr
                            .GetObject(bt[BlockTableRecord.ModelSpace],
                            OpenMode.ForWrite) as BlockTableRecord;

                        // The vertices go clockwise from the top-right corner. Example: extent
                        // (0,0)-(100,50) gives (100,50), (100,0), (0,0), (0,50), and then the
                        // polyline is closed.
                        Polyline polyline = new Polyline();
                        polyline.AddVertexAt(0, new Point2d(newpvexport.ExportExtent.MaxPoint.X,
                            newpvexport.ExportExtent.MaxPoint.Y), 0, 0, 0);
                        polyline.AddVertexAt(1, new Point2d(newpvexport.ExportExtent.MaxPoint.X,
                            newpvexport.ExportExtent.MinPoint.Y), 0, 0, 0);
                        polyline.AddVertexAt(2, new Point2d(newpvexport.ExportExtent.MinPoint.X,
                            newpvexport.ExportExtent.MinPoint.Y), 0, 0, 0);
                        polyline.AddVertexAt(3, new Point2d(newpvexport.ExportExtent.MinPoint.X,
                            newpvexport.ExportExtent.MaxPoint.Y), 0, 0, 0);
                        polyline.Closed = true;

                        // SourceName uses the profile view's own layer and Style uses the layer of
                        // the view style's Frame display component; any other setting leaves the
                        // polyline on its default layer.
                        if (profileLayerSettings == ExtractProfileLayerSettings.SourceName)
                        {
                            polyline.Layer = newpvexport.ProfileView.LayerName;
                        }
                        else if (profileLayerSettings == ExtractProfileLayerSettings.Style)
                        {
                            ProfileViewStyle profileViewStyle = tr.GetObject(
                                newpvexport.ProfileView.StyleId, OpenMode.ForRead) as ProfileViewStyle;
                            polyline.Layer = profileViewStyle
                                .GetDisplayStylePlan(ProfileViewDisplayStyleType.Frame)
                                .Layer;
                        }

                        btr.AppendEntity(polyline);
                        tr.AddNewlyCreatedDBObject(polyline, true);

                        Polyline polylineForRegion = null;
                        // A separate copy goes into the region boundary set, so the frame can be
                        // exported or erased without affecting region building.
                        if (extractRegions)
                        {
                            polylineForRegion = polyline.Clone() as Polyline;
                            btr.AppendEntity(polylineForRegion);
                            tr.AddNewlyCreatedDBObject(polylineForRegion, true);
                        }

                        tr.Commit();

                        // The ObjectIds were assigned on AppendEntity, so they stay valid after
                        // the commit; the frame is either exported or queued for the final erase.
                        if (extractProfileViewFrame)
                        {
                            polyLinesToExport.Add(polyline.ObjectId);
                        }
                        else
                        {
                            entsToErase.Add(polyline.ObjectId);
                        }

                        if (polylineForRegion != null)
                        {
                            profilesExtracted.Add(polylineForRegion.ObjectId);
                        }
                    }


                }
                catch (Exception ex)
                {
                    ed.WriteMessage($"\nError extracting profile view frame: {ex.Message}\n");
                }
                docLock.Dispose();

                // extract the profiles
                var profileIDs = new ObjectIdCollection();
                // Extraction runs for regions as well, because regions are built from the
                // extracted profile polylines.
                if (ExtractProfiles || ExtractRegions)
                {
                    docLock = doc.LockDocument();
                    
                    try
                    {
                        ProfileOverrideCollection profileOverrides = null;
                        // get the proile IDs on the current profileview
                        using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            // GraphOverrides holds one ProfileOverride per profile shown in the
                            // view, and each one supplies the ProfileId to extract.
                            ProfileView profileView = tr.GetObject(
                                newpvexport.ProfileView.ObjectId, OpenMode.ForRead) as ProfileView;
                            profileOverrides = profileView.GraphOverrides;

                            tr.Commit();
                        }
                        // Throwing here ends the extraction stage through the catch below; the
                        // view can still export its frame and go through the later stages.
                        if (profileOverrides == null)
                        {
                            throw new Exception($"No profiles to extract on profile view {newpvexport.ExportName}");
                        }

                        foreach (ProfileOverride profileOverride in profileOverrides)
                        {
                            // The polylines that come back already have ObjectIds. All of them go
                            // into profileIDs, whatever ExtractProfiles says, so the cleanup stage
                            // erases them.
                            var polys = C3Dextract.ExtractPolylineFromProfileView(newpvexport.ProfileView,
                                profileOverride.ProfileId, curveApproximation, profileLayerSettings, weedProfiles, weedAngle, weedDistance);
                            if (polys != null && polys.Count > 0)
                            {
                                foreach (var poly in polys)
                                {
                                    profileIDs.Add(poly.ObjectId);
                                    // When profiles are exported, a clone is written out, so the
                                    // originals can be extended and split for regions without
                                    // changing the exported profile line.
                                    if (ExtractProfiles)
                                    {
                                        using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                                        {
                                            var bt = tr
                                                .GetObject(
                                                Application.DocumentManager.MdiActiveDocument.Database.BlockTableId,
                                                OpenMode.ForRead) as BlockTable;
                                            var btr = tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                             OpenMode.ForWrite) as BlockTableRecord;

                                            Polyline copiedpoly = (Polyline)poly.Clone();

                                            btr.AppendEntity(copiedpoly);
                                            tr.AddNewlyCreatedDBObject(copiedpoly, true);

                                            polyLinesToExport.Add(copiedpoly.ObjectId);
                                            tr.Commit();
                                        }
                                        
                                    }
                                }
                            }
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        ed.WriteMessage($"\nError extracting profiles: {ex.Message}\n");
                    }
                    docLock.Dispose();
                }

                // extends the extracted profiles to the edges of the profile view frame
                if (ExtractRegions)
                {
                    // Extends the outermost profiles to the frame's left and right edges so that,
                    // together with the frame copy, they can close into regions.
                    docLock = doc.LockDocument();

                    try
                    {
                        using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            // collecting key data on the extracted profiles
                            ObjectId leftMostPoly = ObjectId.Null; // the leftmost polyline
                            // Picks the profile with the smallest start X, and its first segment.
                            // The Null test lets the first polyline seed the search, so the
                            // starting 0 cannot win. Example: starts at X 120, 95 and 130 give 120
                            // first, then 95.
                            LineSegment2d leftMostPolyLine = new LineSegment2d();
                            double leftDistance = 0;

                            foreach (var profileId in profileIDs)
                            {
                                var poly = tr.GetObject(profileId, OpenMode.ForRead) as Polyline;
                                if (poly.StartPoint.X < leftDistance || leftMostPoly == ObjectId.Null)
                                {
                                    leftMostPoly = profileId;
                                    leftDistance = poly.StartPoint.X;
                                    leftMostPolyLine = new LineSegment2d(poly.GetPoint2dAt(0), poly.GetPoint2dAt(1));
                                }
                            }

                            // Same search for the largest end X; the segment runs from the last
                            // vertex back to the one before it, so it needs at least two vertices.
                            ObjectId rightMostPoly = ObjectId.Null; // the rightmost polyline
                            LineSegment2d rightMostPolyLine = new LineSegment2d();
                            double rightDistance = 0;
                            foreach (var profileId in profileIDs)
                            {
                                var poly = tr.GetObject(profileId, OpenMode.ForRead) as Polyline;
                                if (poly.EndPoint.X > rightDistance || rightMostPoly == ObjectId.Null)
                                {
                                    rightMostPoly = profileId;
                                    rightDistance = poly.EndPoint.X;
                                    rightMostPolyLine = new LineSegment2d(poly.GetPoint2dAt(poly.NumberOfVertices - 1),
                                        poly.GetPoint2dAt(poly.NumberOfVertices - 2));
                                }
                            }

                            // Extends each end along a line through the end segment to the frame
                            // edge, using the point C3Dcalc.FindIntersectionOf2DLines returns.
                            if (extendLastProfiles)
                            {
                                var leftEdgeLine = new LineSegment2d(
                                    new Point2d(newpvexport.ExportExtent.MinPoint.X,
                                    newpvexport.ExportExtent.MaxPoint.Y),
                                    new Point2d(newpvexport.ExportExtent.MinPoint.X,
                                    newpvexport.ExportExtent.MinPoint.Y));

                                var intersectionPointLeft = new Point2d(); // Find and assign intersection point
                                intersectionPointLeft = C3Dcalc.FindIntersectionOf2DLines(leftEdgeLine, leftMostPolyLine);
                                // The edge line runs from MaxY down to MinY, so this test only
                                // accepts a point that lies within the frame's height.
                                if (intersectionPointLeft.Y >= leftEdgeLine.EndPoint.Y && 
                                    intersectionPointLeft.Y <= leftEdgeLine.StartPoint.Y)
                                {
                                    // A vertex is added only when the profile starts more than
                                    // 0.001 inside the left edge. Example: with minX 0, a start at
                                    // X 0.0005 gets no new vertex.
                                    if (leftDistance - newpvexport.ExportExtent.MinPoint.X> 0.001)
                                    {
                                        var pl = tr.GetObject(leftMostPoly, OpenMode.ForWrite) as Polyline;
                                        pl.AddVertexAt(0, intersectionPointLeft, 0, 0, 0);
                                    }

                                }

                                var rightEdgeLine = new LineSegment2d(
                                    new Point2d(newpvexport.ExportExtent.MaxPoint.X,
                                    newpvexport.ExportExtent.MaxPoint.Y),
                                    new Point2d(newpvexport.ExportExtent.MaxPoint.X,
                                    newpvexport.ExportExtent.MinPoint.Y));

                                var intersectionPointRight = new Point2d(); // Find and assign intersection point
                                intersectionPointRight = C3Dcalc.FindIntersectionOf2DLines(rightEdgeLine, rightMostPolyLine);
                                if (intersectionPointRight.Y >= rightEdgeLine.EndPoint.Y &&
                                    intersectionPointRight.Y <= rightEdgeLine.StartPoint.Y)
                                {
                                    // The right end gets the same 0.001 tolerance, and the new
                                    // vertex is appended after the last one.
                                    if (newpvexport.ExportExtent.MaxPoint.X - rightDistance > 0.001)
                                    {
                                        var pl2 = tr.GetObject(rightMostPoly, OpenMode.ForWrite) as Polyline;
                                        pl2.AddVertexAt(pl2.NumberOfVertices, intersectionPointRight, 0, 0, 0);
                                    }
                                }



                            }
                            else
                            {
                                // Without end extension the profile is extended flat at its end
                                // height. Example: a start at (12, 48.3) with minX 10 gets (10,
                                // 48.3) inserted in front.
                                if (leftDistance - newpvexport.ExportExtent.MinPoint.X> 0.001)
                                {
                                    var pl = tr.GetObject(leftMostPoly, OpenMode.ForWrite) as Polyline;
                                    pl.AddVertexAt(
                                        0, new Point2d(newpvexport.ExportExtent.MinPoint.X,
                                        pl.GetPoint2dAt(0).Y), 0, 0, 0);
                                }

                                if (newpvexport.ExportExtent.MaxPoint.X - rightDistance > 0.001)
                                {
                                    var pl2 = tr.GetObject(rightMostPoly, OpenMode.ForWrite) as Polyline;
                                    pl2.AddVertexAt(pl2.NumberOfVertices, new Point2d(newpvexport.ExportExtent.MaxPoint.X,
                                        pl2.GetPoint2dAt(pl2.NumberOfVertices - 1).Y), 0, 0, 0);
                                }
                            }
                            tr.Commit();
                        }
                    }
                    catch(Exception ex)
                    {
                        ed.WriteMessage($"\nError extending profiles: {ex.Message}\n");
                    }
                    docLock.Dispose();

                    // The boundary set is now the frame copy, if regions are on, followed by every
                    // extracted profile.
                    foreach (var id in profileIDs)
                    {
                        profilesExtracted.Add(id);
                    }

                    docLock = doc.LockDocument();
                    // The returned collection replaces the boundary set, so every later step works
                    // on the ids it gives back.
                    profilesExtracted = AcadTools.RemovePolylineOverlappingSegments(profilesExtracted);
                    docLock.Dispose();

                    docLock = doc.LockDocument();
                    try
                    {
                        // Splits every boundary segment at its crossings with the other boundary
                        // polylines, so that region building gets shared vertices at each
                        // crossing.
                        using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            
                            foreach (var id in profilesExtracted)
                            {
                                var poly1write = tr.GetObject(id, OpenMode.ForWrite) as Polyline;
                                // The bound rereads NumberOfVertices, so the new sub-segments are
                                // visited as well; crossings at their end points are then skipped
                                // by the start/end test below.
                                for (int i = 0; i < poly1write.NumberOfVertices - 1; i++)
                                {
                                    var lineseg2dFromPoly1 = new LineSegment2d(poly1write.GetPoint2dAt(i), poly1write.GetPoint2dAt(i + 1));

                                    // find intersection points relative to the current polyline
                                    List<Point2d> allIntsectionPoints = new List<Point2d>();

                                    foreach (var id2 in profilesExtracted)
                                    {
                                        if(id == id2) { continue; }
                                        var poly2write = tr.GetObject(id2, OpenMode.ForRead) as Polyline;
                                        for (int j = 0; j < poly2write.NumberOfVertices - 1; j++)
                                        {
                                            var lineseg2dFromPoly2 = new LineSegment2d(poly2write.GetPoint2dAt(j), poly2write.GetPoint2dAt(j + 1));
                                            // IntersectWith returns null when the segments do not
                                            // meet; otherwise only the first point is used.
                                            var intersectionPoint = lineseg2dFromPoly1.IntersectWith(lineseg2dFromPoly2);
                                            if (intersectionPoint != null)
                                            {
                                                allIntsectionPoints.Add(intersectionPoint[0]);
                                            }
                                        }
                                    }

                                    // sort by distance from segment end point
                                    allIntsectionPoints = allIntsectionPoints
                                        .OrderBy(x => x.GetDistanceTo(poly1write.GetPoint2dAt(i + 1)))
                                        .ToList();

                                    // After sorting, equal points sit next to each other, and this
                                    // pass removes the later copy using the global tolerance of
                                    // IsEqualTo.
                                    for (int j = 0; j < allIntsectionPoints.Count - 1; j++)
                                    {
                                        if (allIntsectionPoints[j].IsEqualTo(allIntsectionPoints[j + 1]))
                                        {
                                            allIntsectionPoints.RemoveAt(j + 1);
                                        }
                                    }

                                    // The points are inserted at index i+1, nearest the segment
                                    // end first, so each later insert comes before the earlier
                                    // ones. Example: segment (0,0)-(10,0) with hits at x 7 and 3
                                    // becomes (0,0), (3,0), (7,0), (10,0).
                                    foreach (var pt in allIntsectionPoints)
                                    {
                                        // Hits on an existing vertex are skipped, since that
                                        // vertex is already there.
                                        var ptIsStartPoint = lineseg2dFromPoly1.StartPoint.IsEqualTo(pt);
                                        var ptIsEndPoint = lineseg2dFromPoly1.EndPoint.IsEqualTo(pt);
                                        // add intersection points to the polyline
                                        if (!ptIsStartPoint && !ptIsEndPoint)
                                        {
                                            poly1write.AddVertexAt(i + 1, pt, 0, 0, 0);
                                        }
                                    }
                                }

                            }

                            
                            tr.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ed.WriteMessage($"\nError adding intersection points to profiles: {ex.Message}\n");
                    }
                    docLock.Dispose();

                    // finally create the regions
                    IntersectionPointCollection ipc = new IntersectionPointCollection();
                    // The boundary polylines go into the collection and the resulting region ids
                    // are added to the export set; the boundaries themselves are erased in the
                    // next stage.
                    ipc.AddPolylinesToModel(profilesExtracted);
                    var regionIds = ipc.CreateRegionsFromModel();
                    if (regionIds != null && regionIds.Count > 0)
                    {
                        foreach (var regionId in regionIds)
                        {
                            polyLinesToExport.Add(regionId);
                        }
                    }
                }

                // Removes the intermediate geometry: the boundary set, any extracted profiles not
                // yet erased, and the frame when it is not exported.
                docLock = doc.LockDocument();
                try
                {
                    using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        //erase profiles extracted
                        foreach (ObjectId id in profilesExtracted)
                        {
                            var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            ent.Erase();
                        }
                        foreach (ObjectId id in profileIDs)
                        {
                            // Profiles that joined the region boundaries were erased just above.
                            if (id.IsErased) { continue; }
                            var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            ent.Erase();
                        }
                        foreach (ObjectId id in entsToErase)
                        {
                            var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            ent.Erase();
                        }
                        tr.Commit();
                    }
                }
                catch (Exception ex)
                {
                    ed.WriteMessage($"\nError deleting extracted objects: {ex.Message}\n");
                }
                docLock.Dispose();
                // Displacement from basePoint to the origin, applied only to the export set.
                TransformObjectsBetweenPoints(polyLinesToExport, basePoint, Point3d.Origin);
                // Scaling Y by 1/VerticalExag about the origin gives true heights. Example:
                // exaggeration 10 turns Y 35 into 3.5, and a datum of 100 then lifts it to 103.5.
                if (!KeepProfileViewExaggeration)
                {
                    if (newpvexport.VerticalExag != 1)
                    {
                        docLock = doc.LockDocument();
                        AcadTools.ScalePolylinesInYAxis(polyLinesToExport, 
                            Point3d.Origin, 1 / newpvexport.VerticalExag);
                        docLock.Dispose();
                    }
                    TransformObjectsBetweenPoints(polyLinesToExport, Point3d.Origin, 
                        new Point3d(Point3d.Origin.X, newpvexport.ElevationDatum, Point3d.Origin.Z));
                }
                else
                {
                    // With exaggeration kept, the geometry is only lifted by the datum and the Y
                    // scale stays as drawn.
                    TransformObjectsBetweenPoints(polyLinesToExport, Point3d.Origin,
                        new Point3d(Point3d.Origin.X, newpvexport.ElevationDatum, Point3d.Origin.Z));
                }

                // at this point all objects to export are at 0,0,0 with /without vertical exaggeration

                if (polyLinesToExport.Count > 0)
                {
                    // This flag lets the finally block mark success only when the whole write
                    // finished.
                    bool exportStatus = false;
                    docLock = doc.LockDocument();
                    try
                    {
                        // The file name is the view's ExportName plus the enum name in lower case.
                        // Example: ExportName "PV-1" with DXF gives "PV-1.dxf" in ExportPath.
                        string fullPath = Path.Combine(ExportPath,
                            $"{newpvexport.ExportName}.{ExportFileType.ToString().ToLower()}");
                        // Wblock copies the listed entities into a new database with basePoint as
                        // its base; the using block disposes it after the write.
                        using (Database blockDb = doc.Database.Wblock(polyLinesToExport, basePoint))
                        {
                            if (exportFileType == ExportFileType.DXF)
                            {
                                // A DXF is written with 16 decimal places in the AC1021 format;
                                // any other file type is saved as a DWG in the current version.
                                blockDb.DxfOut(fullPath, 16, DwgVersion.AC1021);
                            }
                            else
                            {
                                blockDb.SaveAs(fullPath, DwgVersion.Current);
                            }
                            ed.WriteMessage($"\nExported profile view: {newpvexport.ExportName} to {this.ExportFileType.ToString()}\n");
                        }
                        exportStatus = true;
                    }
                    catch (Exception ex)
                    {
                        // On failure the entry's status keeps the exception text and the count
                        // stays the same.
                        newpvexport.ExportStatus = $"Failed to Export - {ex.Message}";
                        ed.WriteMessage($"\nError exporting profile view: {newpvexport.ExportName} to {this.ExportFileType.ToString()} : {ex.Message}\n");
                    }
                    finally
                    {
                        if (exportStatus)
                        {
                            newpvexport.ExportStatus = "Exported";
                            exportedPvs++;
                        }
                    }

                    docLock.Dispose();
                }

                // When deletion is off, the exported geometry stays in the drawing and is moved
                // back over its profile view.
                if (DeleteExtractedObjects)
                {
                    docLock = doc.LockDocument();
                    try
                    {
                        using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            //erase exported objects
                            foreach (ObjectId id in polyLinesToExport)
                            {
                                var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                                ent.Erase();
                            }
                            tr.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ed.WriteMessage($"\nError deleting extracted objects: {ex.Message}\n");
                    }
                    docLock.Dispose();
                }
                else
                {
                    // Reverses the lift and then the move to the origin. The Y scale applied
                    // earlier is not reversed here, so kept geometry stays at true scale, and
                    // geometry whose exaggeration was kept is not scaled again.
                    TransformObjectsBetweenPoints(polyLinesToExport,
                        new Point3d(Point3d.Origin.X, newpvexport.ElevationDatum, Point3d.Origin.Z),
                        Point3d.Origin);
                    TransformObjectsBetweenPoints(polyLinesToExport, Point3d.Origin, basePoint);
                }

                // This is reset on every pass, so after the loop it shows the final count. The
                // total includes unselected entries; example: 5 entries, 3 selected and 2 written
                // give "Exported 2 of 5 profile views".
                StatusMessage = $"Exported {exportedPvs} of {profilesViewsToExport.Count} profile views";
            }

        }

        /// <summary>
        /// Moves every entity by the vector from fromPoint to toPoint in one transaction and takes
        /// its own document lock. Example: from (500,200,0) to the origin moves by (-500,-200,0).
        /// Any failure skips Commit, so no entity is moved and false is returned.
        /// </summary>
        public bool TransformObjectsBetweenPoints(ObjectIdCollection objects, Point3d fromPoint, Point3d toPoint)
        {
            Vector3d moveVector = fromPoint.GetVectorTo(toPoint);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            DocumentLock docLock = doc.LockDocument();
            bool transformSuccess = false;
            try
            {
                using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    
                    foreach (ObjectId id in objects)
                    {
                        var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                        ent.TransformBy(Matrix3d.Displacement(moveVector));
                    }
                    tr.Commit();
                }
                transformSuccess = true;
            }
            catch (Exception ex)
            {
                ed.WriteMessage("\nError transforming objects: " + ex.Message + "\n");
                transformSuccess = false;
            }
            docLock.Dispose();
            return transformSuccess;

        }

        /// <summary>
        /// Explicit interface implementation, so Dispose is reached only through an IDisposable
        /// reference; it passes the call to the base palette view model.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
