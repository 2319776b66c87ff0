/*
 * Backs the corridor panel. RefreshPalette loads the drawing's alignments, profiles, assemblies,
 * surfaces, corridors and three style lists and sets CanCreateCorridor; NewCorridors holds
 * editable rows defaulting to the first entry of each list. The create command walks the rows,
 * skips any whose name exists or that lacks a choice, and for each remaining row makes a layer, a
 * corridor with one baseline and region, points surface targets at the chosen surface, optionally
 * adds a corridor surface from link and point codes, rebuilds and commits. The rows then reset to
 * a single default.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanleLin;
using System;
using System.Collections.ObjectModel;

namespace DaldaVel.BatchCreateCorridors
{
    public class BatchCreateCorridorsViewModel : PaletteViewModel, IDisposable
    {
        private ObservableCollection<AlignmentStatic> alignments;
        private ObservableCollection<ProfileStatic> profiles;
        private ObservableCollection<AssemblyStatic> assemblies;
        private ObservableCollection<SurfaceStatic> surfaces;
        private ObservableCollection<CorridorStatic> corridors;
        private ObservableCollection<CorridorStyle> corridorStyles;
        private ObservableCollection<CodeSetStyle> codeSetStyles;
        private ObservableCollection<SurfaceStyle> surfaceStyles;

        private ObservableCollection<NewCorridor> newCorridors;

        private int selectedIndex;
        private string statusMessage;

        /// <summary>
        /// Starts false and is set only by RefreshPalette and AddCorridor; AddCorridor treats false
        /// as missing data and adds no row.
        /// </summary>
        private bool canCreateCorridor = false;

        /// <summary>
        /// At construction canCreateCorridor is false, so this AddCorridor only sets the
        /// missing-data status and leaves NewCorridors null; the short-circuit keeps the still-null
        /// lists from being read.
        /// </summary>
        public BatchCreateCorridorsViewModel()
        {
            AddCorridor();
        }

        public ObservableCollection<AlignmentStatic> Alignments
        {
            get { return alignments; }
            set { alignments = value; OnPropertyChanged("Alignments"); }
        }
        public ObservableCollection<ProfileStatic> Profiles
        {
            get { return profiles; }
            set { profiles = value; OnPropertyChanged("Profiles"); }
        }
        public ObservableCollection<AssemblyStatic> Assemblies
        {
            get { return assemblies; }
            set { assemblies = value; OnPropertyChanged("Assemblies"); }
        }

        public ObservableCollection<SurfaceStatic> Surfaces
        {
            get { return surfaces; }
            set { surfaces = value; OnPropertyChanged("Surfaces"); }
        }
        public ObservableCollection<CorridorStatic> Corridors
        {
            get { return corridors; }
            set { corridors = value; OnPropertyChanged(nameof(Corridors)); }
        }

        public ObservableCollection<CorridorStyle> CorridorStyles
        {
            get { return corridorStyles; }
            set { corridorStyles = value; OnPropertyChanged("CorridorStyles"); }
        }
        public ObservableCollection<CodeSetStyle> CodeSetStyles
        {
            get { return codeSetStyles; }
            set { codeSetStyles = value; OnPropertyChanged("CodeSetStyles"); }
        }

        public ObservableCollection<SurfaceStyle> SurfaceStyles
        {
            get { return surfaceStyles; }
            set { surfaceStyles = value; OnPropertyChanged("SurfaceStyles"); }
        }

        public ObservableCollection<NewCorridor> NewCorridors
        {
            get { return newCorridors; }
            set { newCorridors = value; OnPropertyChanged(nameof(NewCorridors)); }
        }
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; OnPropertyChanged(nameof(SelectedIndex)); }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; OnPropertyChanged("StatusMessage"); }
        }
        public bool CanCreateCorridor
        {
            get { return canCreateCorridor; }
            set { canCreateCorridor = value; OnPropertyChanged(nameof(CanCreateCorridor)); }
        }

        /// <summary>
        /// Every list is replaced, raising a change for each, before CanCreateCorridor is
        /// recomputed from the new counts.
        /// </summary>
        public override void RefreshPalette()
        {
            Alignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments(false));
            Profiles = new ObservableCollection<ProfileStatic>(C3Dobjects.GetProfiles());
            Assemblies = new ObservableCollection<AssemblyStatic>(C3Dobjects.GetAssemblies());
            Surfaces = new ObservableCollection<SurfaceStatic>(C3Dobjects.GetSurfaces(true));
            Corridors = new ObservableCollection<CorridorStatic>(C3Dobjects.GetCorridors());
            CorridorStyles = new ObservableCollection<CorridorStyle>(C3Dobjects.GetCorridorStyles());
            CodeSetStyles = new ObservableCollection<CodeSetStyle>(C3Dobjects.GetCodeSetStyles());
            SurfaceStyles = new ObservableCollection<SurfaceStyle>(C3Dobjects.GetSurfaceStyles());


            if (alignments == null) { return; }
            // Only alignments, profiles and assemblies are required here; empty surface or style
            // lists are caught later by AddCorridor. For example, 3 alignments and 0 profiles
            // disable creation and show the not-found message.
            if (alignments.Count > 0 && profiles.Count > 0 && assemblies.Count > 0)
            {
                CanCreateCorridor = true;
                StatusMessage = "Choose Alignment/Profiles/Assemblies/Surfaces to create Corridors";
            }
            else
            {
                CanCreateCorridor = false;
                StatusMessage = "No Alignments/Profiles/Assemblies found in Drawing! Can't Create Corridors without one alignment/profile/assembly";
            }

        }
        /// <summary>
        /// The collection is cleared in place or created, then AddCorridor tries to add one default
        /// row. The status is set last, so it replaces any missing-data message AddCorridor wrote.
        /// </summary>
        public void ResetCorridors(string newMessage = "Choose Alignment/Profiles/Assemblies/Surfaces to create Corridors")
        {
            if (NewCorridors != null) { NewCorridors.Clear(); }
            else { NewCorridors = new ObservableCollection<NewCorridor>(); }

            AddCorridor();
            StatusMessage = newMessage;
        }

        /// <summary>
        /// Each read of the property builds a new RelayCommand bound to CreateMultipleCorridors,
        /// with no can-execute check.
        /// </summary>
        public RelayCommand CreateCorridorsCommand { get => new RelayCommand(CreateMultipleCorridors); }

        public void CreateMultipleCorridors()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database database = doc.Database;
            // Counts only rows whose transaction committed; skipped and failed rows are left out
            // of the final message.
            int created = 0;

            StatusMessage = "Creating Corridors";
            // Expects NewCorridors to exist; it stays null while no row could ever be added.
            foreach (NewCorridor item in newCorridors)
            {
                // Corridors is fetched again for each row, after earlier rows in the loop have
                // committed.
                if (!IsCorridorNameValid(item.CorridorName)) { continue; }

                // A row lacking any choice is skipped without a message and is not counted.
                if (item.CorridorProfile == null) { continue; }
                if (item.CorridorAssembly == null) { continue; }
                if (item.CorridorStyle == null) { continue; }
                if (item.CorridorCodeSetStyle == null) { continue; }
                if (item.CorridorSurfaceStyle == null) { continue; }
                if (item.CorridorSurfaceTarget == null) { continue; }

                // The layer name is derived from the corridor name and written back to the row,
                // replacing its default. The layer is made before the lock and transaction below.
                item.CorridorLayer = C3Dsettings.GetCorridorLayerFormat(item.CorridorName);
                ObjectId newLayer = AcadTools.CreateLayer(item.CorridorLayer, (Int16)7);

                // One collection holding only the chosen surface; it is given to every surface
                // target below.
                ObjectIdCollection targetIds = new ObjectIdCollection();
                targetIds.Add(item.CorridorSurfaceTarget.ObjectId);

                // The lock is released after the transaction block, also when an exception other
                // than the AutoCAD runtime one leaves the loop.
                Autodesk.AutoCAD.ApplicationServices.DocumentLock documentLock = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument();
                try
                {
                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        string baselineName = C3Dsettings.GetCorridorBaseLineNameFormat(item.CorridorName);
                        string regionName = C3Dsettings.GetCorridorRegionNameFormat(item.CorridorName);

                        // One baseline on the profile's own alignment and profile, and one region
                        // using the assembly; baseline and region names are derived from the
                        // corridor name.
                        ObjectId corridorId = civilDoc.CorridorCollection.Add(item.CorridorName, baselineName, item.CorridorProfile.AlignmentId, item.CorridorProfile.ObjectId, regionName, item.CorridorAssembly.ObjectId);
                        Corridor corridor = (Corridor)tr.GetObject(corridorId, OpenMode.ForWrite);
                        corridor.StyleId = item.CorridorStyle.ObjectId;
                        corridor.CodeSetStyleId = item.CorridorCodeSetStyle.ObjectId;
                        corridor.LayerId = newLayer;

                        // Changes to the returned target list are applied by SetTargets, so the
                        // assignment loop must run before that call. Targets of other types keep
                        // their values.
                        SubassemblyTargetInfoCollection infoCollection = corridor.GetTargets();
                        foreach (SubassemblyTargetInfo info in infoCollection)
                        {
                            if (info.TargetType == SubassemblyLogicalNameType.Surface) { info.TargetIds = targetIds; }
                        }
                        corridor.SetTargets(infoCollection);

                        // First rebuild after styles, layer and targets are set; a second one
                        // follows after the optional surface is defined.
                        corridor.Rebuild();

                        if (item.CorridorNeedsSurface)
                        {
                            // The placeholder is swapped for the corridor name, e.g.
                            // "<UseCorridorName>" for corridor Road1 becomes "Road1"; the result
                            // is written back to the row.
                            if (item.CorridorSurfaceName.Contains("<UseCorridorName>"))
                            {
                                item.CorridorSurfaceName = item.CorridorSurfaceName.Replace("<UseCorridorName>", item.CorridorName);
                            }

                            CorridorSurface corridorSurface = corridor.CorridorSurfaces.Add(item.CorridorSurfaceName, item.CorridorSurfaceStyle.ObjectId);

                            // The comma list is split and each entry trimmed, so "Top, Datum"
                            // yields "Top" and "Datum".
                            string[] definedLinks = item.CorridorSurfaceDefineLinks.ToString().Split(',');
                            // Each trimmed entry is added only if the assembly reports that link
                            // code, so unknown or misspelled codes are dropped without a message.
                            foreach (string link in definedLinks)
                            {
                                if (IsLinkValid(link.Trim(), item.CorridorAssembly)) { corridorSurface.AddLinkCode(link.Trim(), true); }
                            }
                            // Point codes follow the same split, trim and check, and are added as
                            // feature line codes.
                            string[] definedStrings = item.CorridorSurfaceDefineStrings.ToString().Split(',');
                            foreach (string pointStrings in definedStrings)
                            {
                                if (IsPointCodesValid(pointStrings.Trim(), item.CorridorAssembly)) { corridorSurface.AddFeatureLineCode(pointStrings.Trim()); }
                            }

                            // Gives the surface an outer boundary along the corridor extents,
                            // named CorridorShrinkwrap.
                            corridorSurface.Boundaries.AddCorridorExtentsBoundary("CorridorShrinkwrap");

                        }

                        corridor.Rebuild();
                        // On an AutoCAD runtime exception before this point, the message is
                        // written and the transaction is disposed without commit, which rolls back
                        // the corridor; created is not incremented.
                        tr.Commit();
                        created++;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex) { ed.WriteMessage("\n Exception message :" + ex.Message); }
                }
                }
                finally
                {
                    documentLock.Dispose();
                }
            }
            // With three rows and one skipped, the status reads "2 corridors created" and the rows
            // reset to one default.
            ResetCorridors(created.ToString() + " corridors created");
        }

        /// <summary>
        /// Each Links entry may itself be a comma list; it is split and each piece trimmed before
        /// an exact, case-sensitive comparison. With Links "Top, Datum" and "Pave1", "Datum"
        /// matches and "datum" does not. An empty code matches only if some piece trims to empty,
        /// as in "A,,B".
        /// </summary>
        public bool IsLinkValid(string linkString, AssemblyStatic staticAssembly)
        {
            foreach (string assemblyLinks in staticAssembly.Links)
            {
                string[] definedLinks = assemblyLinks.ToString().Split(',');
                foreach (string link in definedLinks)
                {
                    if (link.Trim() == linkString) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsLinkValid, applied to the assembly's Strings.
        /// </summary>
        public bool IsPointCodesValid(string pointString, AssemblyStatic staticAssembly)
        {
            foreach (string assemblyBPointCodes in staticAssembly.Strings)
            {
                string[] definedStrings = assemblyBPointCodes.ToString().Split(',');
                foreach (string code in definedStrings)
                {
                    if (code.Trim() == pointString) { return true; }
                }
            }
            return false;
        }
        /// <summary>
        /// Replaces Corridors with a fresh list, raising a change, then returns false on an exact,
        /// case-sensitive name match.
        /// </summary>
        private bool IsCorridorNameValid(string corridorName)
        {
            Corridors = new ObservableCollection<CorridorStatic>(C3Dobjects.GetCorridors());
            foreach (CorridorStatic matchCorridor in corridors)
            {
                if (matchCorridor.Name == corridorName) { return false; }
            }
            return true;
        }

        public RelayCommand RemoveCorridorCommand { get => new RelayCommand(RemoveCorridor); }
        public void RemoveCorridor()
        {
            // Keeps at least one row; a negative or out-of-range SelectedIndex removes nothing.
            if (NewCorridors.Count > 1)
            {
                if (SelectedIndex >= 0 && SelectedIndex < NewCorridors.Count) { NewCorridors.RemoveAt(selectedIndex); }
            }
        }

        public RelayCommand AddCorridorCommand { get => new RelayCommand(AddCorridor); }
        /// <summary>
        /// The defaults use the first entry of each list, so a row is added only when the style and
        /// surface lists are also non-empty; alignments, profiles and assemblies are checked through
        /// CanCreateCorridor.
        /// </summary>
        public void AddCorridor()
        {
            // When CanCreateCorridor is false the other checks are skipped, so lists still null
            // before the first refresh are never read. Any empty list also sets CanCreateCorridor
            // to false, which stays until the next RefreshPalette.
            if (CanCreateCorridor == false || surfaces.Count == 0 || corridorStyles.Count == 0 || codeSetStyles.Count == 0 || surfaceStyles.Count == 0) { StatusMessage = "Missing Alignments/Profiles/Assemblies/Surfaces/Styles needed to create corridors"; CanCreateCorridor = false; }

            else
            {
                if (newCorridors == null) { NewCorridors = new ObservableCollection<NewCorridor>(); }
                // Names come from the row count: with one row the new one is NewCorridor_2.
                int newIndex = newCorridors.Count;
                // Defaults are the first profile and assembly, the first alignment's stations, the
                // first surface and styles, a layer name replaced at creation, no corridor
                // surface, the name placeholder, link code Top and point code P2.
                NewCorridor newCorridor = new NewCorridor(profiles[0], assemblies[0], alignments[0].StartStation, alignments[0].EndStation, surfaces[0],
                                                                "NewCorridor_" + (newIndex + 1).ToString(), corridorStyles[0],
                                                                codeSetStyles[0], "CorridorLayer",
                                                                false,
                                                                "<UseCorridorName>", "Top", "P2",
                                                                surfaceStyles[0]);

                // Inserts below the selected row unless the first row or no row is selected. With
                // the last row selected, SelectedIndex + 1 equals Count, which Insert accepts as an append.
                if (SelectedIndex < NewCorridors.Count && selectedIndex > 0) { NewCorridors.Insert(SelectedIndex + 1, newCorridor); }
                else { NewCorridors.Add(newCorridor); }
            }
        }
    }

    /// <summary>
    /// One editable row for a corridor to create. The parameterless constructor leaves every
    /// reference null, so such a row is skipped by the null checks in CreateMultipleCorridors.
    /// </summary>
    public class NewCorridor : ObservableObject
    {
        private ProfileStatic corridorProfile;
        private AssemblyStatic corridorAssembly;
        private double corridorStartStation;
        private double corridorEndStation;
        private SurfaceStatic corridorSurfaceTarget;
        private string corridorName;

        private CorridorStyle corridorStyle;
        private CodeSetStyle corridorCodeSetStyle;
        /// <summary>
        /// Overwritten from the corridor name when the corridor is created.
        /// </summary>
        private string corridorLayer;

        /// <summary>
        /// When true, creation also adds a corridor surface built from the name, link codes, point
        /// codes and surface style below.
        /// </summary>
        private bool corridorNeedsSurface;
        private string corridorSurfaceName;
        /// <summary>
        /// Comma lists such as "Top, Datum"; entries not found in the chosen assembly are ignored.
        /// </summary>
        private string corridorSurfaceDefineLinks;
        private string corridorSurfaceDefineStrings;
        private SurfaceStyle corridorSurfaceStyle;

        public NewCorridor() { }
        public NewCorridor(ProfileStatic corridorProfile_, AssemblyStatic corridorAssembly_,
                            double corridorStartStation_, double corridorEndStation_,
                            SurfaceStatic corridorSurfaceTarget_, string corridorName_,
                            CorridorStyle corridorStyle_, CodeSetStyle corridorCodeSetStyle_, string corridorLayer_, bool corridorNeedsSurface_,
                            string corridorSurfaceName_, string corridorSurfaceDefineLinks_, string corridorSurfaceDefineStrings_,
                            SurfaceStyle corridorSurfaceStyle_)
        {
            this.corridorProfile = corridorProfile_;
            this.corridorAssembly = corridorAssembly_;
            this.corridorStartStation = corridorStartStation_;
            this.corridorEndStation = corridorEndStation_;
            this.corridorSurfaceTarget = corridorSurfaceTarget_;
            this.corridorName = corridorName_;
            this.corridorStyle = corridorStyle_;
            this.corridorCodeSetStyle = corridorCodeSetStyle_;
            this.corridorLayer = corridorLayer_;
            this.corridorNeedsSurface = corridorNeedsSurface_;
            this.corridorSurfaceName = corridorSurfaceName_;
            this.corridorSurfaceDefineLinks = corridorSurfaceDefineLinks_;
            this.corridorSurfaceDefineStrings = corridorSurfaceDefineStrings_;
            this.corridorSurfaceStyle = corridorSurfaceStyle_;
        }
        public ProfileStatic CorridorProfile
        {
            get { return corridorProfile; }
            set { corridorProfile = value; OnPropertyChanged(nameof(CorridorProfile)); }
        }
        public AssemblyStatic CorridorAssembly
        {
            get { return corridorAssembly; }
            set { corridorAssembly = value; OnPropertyChanged(nameof(CorridorAssembly)); }
        }
        public double CorridorStartStation
        {
            get { return corridorStartStation; }
            set { corridorStartStation = value; OnPropertyChanged(nameof(CorridorStartStation)); }
        }
        public double CorridorEndStation
        {
            get { return corridorEndStation; }
            set { corridorEndStation = value; OnPropertyChanged(nameof(CorridorEndStation)); }
        }

        public SurfaceStatic CorridorSurfaceTarget
        {
            get { return corridorSurfaceTarget; }
            set { corridorSurfaceTarget = value; OnPropertyChanged(nameof(CorridorSurfaceTarget)); }
        }
        public string CorridorName
        {
            get { return corridorName; }
            set { corridorName = value; OnPropertyChanged(nameof(CorridorName)); }
        }

        public CorridorStyle CorridorStyle
        {
            get { return corridorStyle; }
            set { corridorStyle = value; OnPropertyChanged(nameof(CorridorStyle)); }
        }
        public CodeSetStyle CorridorCodeSetStyle
        {
            get { return corridorCodeSetStyle; }
            set { corridorCodeSetStyle = value; OnPropertyChanged(nameof(CorridorCodeSetStyle)); }
        }
        public string CorridorLayer
        {
            get { return corridorLayer; }
            set { corridorLayer = value; OnPropertyChanged(nameof(CorridorLayer)); }
        }
        public bool CorridorNeedsSurface
        {
            get { return corridorNeedsSurface; }
            set { corridorNeedsSurface = value; OnPropertyChanged(nameof(CorridorNeedsSurface)); }
        }
        public string CorridorSurfaceName
        {
            get { return corridorSurfaceName; }
            set { corridorSurfaceName = value; OnPropertyChanged(nameof(CorridorSurfaceName)); }
        }
        public string CorridorSurfaceDefineLinks
        {
            get { return corridorSurfaceDefineLinks; }
            set { corridorSurfaceDefineLinks = value; OnPropertyChanged(nameof(CorridorSurfaceDefineLinks)); }
        }

        public string CorridorSurfaceDefineStrings
        {
            get { return corridorSurfaceDefineStrings; }
            set { corridorSurfaceDefineStrings = value; OnPropertyChanged(nameof(CorridorSurfaceDefineStrings)); }
        }

        public SurfaceStyle CorridorSurfaceStyle
        {
            get { return corridorSurfaceStyle; }
            set { corridorSurfaceStyle = value; OnPropertyChanged(nameof(CorridorSurfaceStyle)); }
        }

    }
}
