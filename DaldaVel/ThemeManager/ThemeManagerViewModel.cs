using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using LanleLin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.Input;
using System.Text.RegularExpressions;
using Autodesk.Civil.DatabaseServices;


namespace DaldaVel.ThemeManager
{
    /// <summary>
    /// Keeps the object snapshot lists, the loaded themes and the Save flags as state shared by
    /// every command. Each command that visits drawing objects refills the lists first, and each
    /// opens its own transaction on the active document's database. Disposal goes to the base
    /// palette view model through the explicit IDisposable implementation at the end.
    /// </summary>
    public class ThemeManagerViewModel : PaletteViewModel, IDisposable
    {
        //PRIVATE FIELDS
        private Autodesk.AutoCAD.DatabaseServices.ViewTableRecord viewports;
        /// <summary>
        /// The object lists stay null until RefreshObjectList assigns them, so
        /// ApplyThemeToAllObjects, DeleteThemeOnObjects and SaveThemeToAllObjects can only iterate
        /// them after that call; ApplyTheme, DeleteTheme and SaveTheme each make that call before
        /// their loops. Each entry carries an ObjectId plus the style handle, layer handle and
        /// layer state values that SaveThemeToAllObjects copies into a per-object record.
        /// </summary>
        private List<AlignmentStatic> alignments;
        private List<AssemblyStatic> assemblies;
        private List<SurfaceStatic> surfaces;
        private List<CogoPointStatic> cogoPoints;
        private List<CogoPointGroupStatic> cogoPointGroups;
        private List<FeatureLineStatic> featureLines;
        private List<ParcelStatic> parcels;
        private List<SampleLineStatic> sampleLines;
        private List<CorridorStatic> corridors;
        private List<IntersectionStatic> intersections;
        private List<ProfileViewStatic> profileViews;
        private List<ProfileStatic> profiles;
        private List<SectionViewStatic> sectionViews;
        private List<SectionStatic> sections;
        private List<PipeStatic> pipes;
        private List<StructureStatic> structures;
        /// <summary>
        /// Labels and Tables share the C3DObjectStatic element type, but ApplyThemeToAllObjects
        /// casts their objects to LabelBase and LegendTable respectively, so each list may hold
        /// only objects of that kind.
        /// </summary>
        private List<C3DObjectStatic> labels;
        private List<SurfaceContourLabelGroupStatic> labelsSurfaceContours;
        private List<C3DObjectStatic> tables;
        private List<CogoPointTableStatic> tablesCogoPoint;
        private List<ACADobjectStatic> acadObjects;
        /// <summary>
        /// Loaded by RefreshPalette from GetThemes and sorted by name. GetThemeID and RenameTheme
        /// read this field directly, so both depend on RefreshPalette having run at least once.
        /// </summary>
        private ObservableCollection<ThemeEntry> themes;
        private ObservableCollection<string> themeNames;
        /// <summary>
        /// Null until RefreshPalette or a binding selects a theme; most commands test the property
        /// first and stop with a status message when it is null.
        /// </summary>
        private ThemeEntry selectedTheme;
        private string newThemeName;
        private string renameThemeName;
        /// <summary>
        /// The Save flags bind to the palette options. Each one gates one category in both
        /// SaveThemeToAllObjects and ApplyThemeToAllObjects, and the whole set is written in a
        /// fixed order into the theme's Details record by SaveTheme and RenameTheme.
        /// </summary>
        private bool saveAlignments;
        private bool saveAssemblies;
        private bool saveSurfaces;
        private bool saveCogoPoints;
        private bool saveCogoPointGroups;
        private bool saveFeatureLines;
        private bool saveParcels;
        private bool saveSampleLines;
        private bool saveCorridors;
        private bool saveIntersections;
        private bool saveProfilesViews;
        /// <summary>
        /// Its value is written into position 19 of the Details record and read back into
        /// ThemeEntry.SettingProjections by GetThemes, but SetSettingsFromTheme does not copy it
        /// back, so it changes only through its binding.
        /// </summary>
        private bool saveProjections;
        private bool saveProfiles;
        private bool saveSectionsViews;
        private bool saveSections;
        private bool savePipes;
        private bool saveStructures;
        private bool saveStyles;
        private bool saveLayers;
        private bool saveLabels;
        private bool saveRebuildState;
        private bool saveAcadObjects;
        private bool themesExist = false;     // To be able to hide buttons if no themes exist
        /// <summary>
        /// Switches SaveTheme between taking the name from NewThemeName when true and from the
        /// selected theme when false; NewThemeClick sets it and a completed SaveTheme clears it.
        /// </summary>
        private bool createNewTheme = false;
        /// <summary>
        /// Initial prompt shown before any command runs; every command reports its outcome by
        /// replacing this text through StatusMessage.
        /// </summary>
        private string statusMessage = "Sets styles in drawings and choose options below before creating theme";

        //"Helper" variables
        private string CTDthemeDictionary = "CYVOTORThemeManager";
        /// <summary>
        /// These three start false and are left alone by ToggleAllSaveSettings, so a fresh palette
        /// saves with viewports, tables and gradings off until the user or a selected theme turns
        /// them on.
        /// </summary>
        private bool saveViewports = false;
        private bool saveTables = false;
        private bool saveGradings = false;


        //CONSTRUCTOR
        public ThemeManagerViewModel()
        {
            // At construction selectedTheme is still null, so the else branch runs here; with
            // SaveStyles still false, ToggleAllSaveSettings turns its 21 flags on, giving a new
            // palette every category checked except viewports, tables, gradings and projections.
            if (SelectedTheme != null)
            {
                SetSettingsFromTheme();
            }
            else
            {
                ToggleAllSaveSettings();
            }
        }

        //PUBLIC PROPERTIES for use in XAML

        public Autodesk.AutoCAD.DatabaseServices.ViewTableRecord Viewports
        {
            get { return viewports; }
            set
            {
                viewports = value;
                OnPropertyChanged("Viewports");
            }
        }


        /// <summary>
        /// Each list property replaces the whole list and raises PropertyChanged with its name as a
        /// literal string; renaming a property without updating that string would stop its bindings
        /// from refreshing.
        /// </summary>
        public List<AlignmentStatic> Alignments
        {
            get { return alignments; }
            set
            {
                alignments = value;
                OnPropertyChanged("Alignments");
            }
        }


        public List<AssemblyStatic> Assemblies
        {
            get { return assemblies; }
            set
            {
                assemblies = value;
                OnPropertyChanged("Assemblies");
            }
        }


        public List<SurfaceStatic> Surfaces
        {
            get { return surfaces; }
            set
            {
                surfaces = value;
                OnPropertyChanged("Surfaces");
            }
        }


        public List<CogoPointStatic> CogoPoints
        {
            get { return cogoPoints; }
            set
            {
                cogoPoints = value;
                OnPropertyChanged("CogoPoints");
            }
        }


        public List<CogoPointGroupStatic> CogoPointGroups
        {
            get { return cogoPointGroups; }
            set
            {
                cogoPointGroups = value;
                OnPropertyChanged("CogoPointGroups");
            }
        }


        public List<FeatureLineStatic> FeatureLines
        {
            get { return featureLines; }
            set
            {
                featureLines = value;
                OnPropertyChanged("FeatureLines");
            }
        }


        public List<ParcelStatic> Parcels
        {
            get { return parcels; }
            set
            {
                parcels = value;
                OnPropertyChanged("Parcels");
            }
        }


        public List<SampleLineStatic> SampleLines
        {
            get { return sampleLines; }
            set
            {
                sampleLines = value;
                OnPropertyChanged("SampleLines");
            }
        }


        public List<CorridorStatic> Corridors
        {
            get { return corridors; }
            set
            {
                corridors = value;
                OnPropertyChanged("Corridors");
            }
        }


        public List<IntersectionStatic> Intersections
        {
            get { return intersections; }
            set
            {
                intersections = value;
                OnPropertyChanged("Intersections");
            }
        }


        public List<ProfileViewStatic> ProfileViews
        {
            get { return profileViews; }
            set
            {
                profileViews = value;
                OnPropertyChanged("ProfileViews");
            }
        }


        public List<ProfileStatic> Profiles
        {
            get { return profiles; }
            set
            {
                profiles = value;
                OnPropertyChanged("Profiles");
            }
        }


        public List<SectionViewStatic> SectionViews
        {
            get { return sectionViews; }
            set
            {
                sectionViews = value;
                OnPropertyChanged("SectionViews");
            }
        }


        public List<SectionStatic> Sections
        {
            get { return sections; }
            set
            {
                sections = value;
                OnPropertyChanged("Sections");
            }
        }


        public List<PipeStatic> Pipes
        {
            get { return pipes; }
            set
            {
                pipes = value;
                OnPropertyChanged("Pipes");
            }
        }


        public List<StructureStatic> Structures
        {
            get { return structures; }
            set
            {
                structures = value;
                OnPropertyChanged("Structures");
            }
        }


        public List<C3DObjectStatic> Labels
        {
            get { return labels; }
            set
            {
                labels = value;
                OnPropertyChanged("Labels");
            }
        }


        public List<SurfaceContourLabelGroupStatic> LabelsSurfaceContours
        {
            get { return labelsSurfaceContours; }
            set
            {
                labelsSurfaceContours = value;
                OnPropertyChanged("LabelsSurfaceContours");
            }
        }


        public List<C3DObjectStatic> Tables
        {
            get { return tables; }
            set
            {
                tables = value;
                OnPropertyChanged("Tables");
            }
        }


        public List<CogoPointTableStatic> TablesCogoPoint
        {
            get { return tablesCogoPoint; }
            set
            {
                tablesCogoPoint = value;
                OnPropertyChanged("TablesCogoPoint");
            }
        }


        public List<ACADobjectStatic> AcadObjects
        {
            get { return acadObjects; }
            set
            {
                acadObjects = value;
                OnPropertyChanged("AcadObjects");
            }
        }


        /// <summary>
        /// After the first fill RefreshPalette keeps this same collection instance and only clears
        /// and refills it, so controls bound to it keep their reference; the setter is reached only
        /// when the collection is null or empty.
        /// </summary>
        public ObservableCollection<ThemeEntry> Themes
        {
            get { return themes; }
            set
            {
                themes = value;
                OnPropertyChanged("Themes");
            }
        }


        public ObservableCollection<string> ThemeNames
        {
            get { return themeNames; }
            set
            {
                themeNames = value;
                OnPropertyChanged("ThemeNames");
            }
        }


        public ThemeEntry SelectedTheme
        {
            get { return selectedTheme; }
            set
            {
                selectedTheme = value;
                OnPropertyChanged("SelectedTheme");
                // Selecting a theme at once overwrites the Save flags with the ones stored in that
                // theme, so option changes not yet saved are replaced on selection; setting null
                // leaves the flags as they are because SetSettingsFromTheme returns early.
                SetSettingsFromTheme();
            }
        }


        /// <summary>
        /// Read by SaveTheme only while CreateNewTheme is true; there only a null value is
        /// rejected.
        /// </summary>
        public string NewThemeName
        {
            get { return newThemeName; }
            set
            {
                newThemeName = value;
                OnPropertyChanged("NewThemeName");
            }
        }


        /// <summary>
        /// Read by RenameTheme, which rejects null and any name already used by a loaded theme,
        /// compared exactly and case-sensitively.
        /// </summary>
        public string RenameThemeName
        {
            get { return renameThemeName; }
            set
            {
                renameThemeName = value;
                OnPropertyChanged("RenameThemeName");
            }
        }


        /// <summary>
        /// Recomputed from the theme count at the end of every RefreshPalette; example: no themes
        /// loaded gives false, one or more gives true.
        /// </summary>
        public bool ThemesExist
        {
            get { return themesExist; }
            set
            {
                themesExist = value;
                OnPropertyChanged("ThemesExist");
            }
        }


        /// <summary>
        /// While true, the next SaveTheme creates a theme named by NewThemeName, or updates the
        /// theme already carrying that name.
        /// </summary>
        public bool CreateNewTheme
        {
            get { return createNewTheme; }
            set
            {
                createNewTheme = value;
                OnPropertyChanged("CreateNewTheme");
            }
        }


        /// <summary>
        /// Every command reports its outcome here, including early exits for missing selection or
        /// name.
        /// </summary>
        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }


        public bool SaveViewports
        {
            get { return saveViewports; }
            set
            {
                saveViewports = value;
                OnPropertyChanged("SaveViewports");
            }
        }


        public bool SaveAlignments
        {
            get { return saveAlignments; }
            set
            {
                saveAlignments = value;
                OnPropertyChanged("SaveAlignments");
            }
        }


        public bool SaveAssemblies
        {
            get { return saveAssemblies; }
            set
            {
                saveAssemblies = value;
                OnPropertyChanged("SaveAssemblies");
            }
        }


        public bool SaveSurfaces
        {
            get { return saveSurfaces; }
            set
            {
                saveSurfaces = value;
                OnPropertyChanged("SaveSurfaces");
            }
        }


        public bool SaveCogoPoints
        {
            get { return saveCogoPoints; }
            set
            {
                saveCogoPoints = value;
                OnPropertyChanged("SaveCogoPoints");
            }
        }


        public bool SaveCogoPointGroups
        {
            get { return saveCogoPointGroups; }
            set
            {
                saveCogoPointGroups = value;
                OnPropertyChanged("SaveCogoPointGroups");
            }
        }


        public bool SaveFeatureLines
        {
            get { return saveFeatureLines; }
            set
            {
                saveFeatureLines = value;
                OnPropertyChanged("SaveFeatureLines");
            }
        }


        public bool SaveParcels
        {
            get { return saveParcels; }
            set
            {
                saveParcels = value;
                OnPropertyChanged("SaveParcels");
            }
        }


        public bool SaveSampleLines
        {
            get { return saveSampleLines; }
            set
            {
                saveSampleLines = value;
                OnPropertyChanged("SaveSampleLines");
            }
        }


        public bool SaveCorridors
        {
            get { return saveCorridors; }
            set
            {
                saveCorridors = value;
                OnPropertyChanged("SaveCorridors");
            }
        }


        public bool SaveIntersections
        {
            get { return saveIntersections; }
            set
            {
                saveIntersections = value;
                OnPropertyChanged("SaveIntersections");
            }
        }


        public bool SaveProfilesViews
        {
            get { return saveProfilesViews; }
            set
            {
                saveProfilesViews = value;
                OnPropertyChanged("SaveProfilesViews");
            }
        }


        public bool SaveProjections
        {
            get { return saveProjections; }
            set
            {
                saveProjections = value;
                OnPropertyChanged("SaveProjections");
            }
        }


        public bool SaveProfiles
        {
            get { return saveProfiles; }
            set
            {
                saveProfiles = value;
                OnPropertyChanged("SaveProfiles");
            }
        }


        public bool SaveSectionsViews
        {
            get { return saveSectionsViews; }
            set
            {
                saveSectionsViews = value;
                OnPropertyChanged("SaveSectionsViews");
            }
        }


        public bool SaveSections
        {
            get { return saveSections; }
            set
            {
                saveSections = value;
                OnPropertyChanged("SaveSections");
            }
        }


        public bool SavePipes
        {
            get { return savePipes; }
            set
            {
                savePipes = value;
                OnPropertyChanged("SavePipes");
            }
        }


        public bool SaveStructures
        {
            get { return saveStructures; }
            set
            {
                saveStructures = value;
                OnPropertyChanged("SaveStructures");
            }
        }


        /// <summary>
        /// Besides gating style assignment, this flag is the indicator ToggleAllSaveSettings reads
        /// to decide whether to switch its group off or on, and ApplyThemeValidateStyleId returns
        /// ObjectId.Null whenever it is false.
        /// </summary>
        public bool SaveStyles
        {
            get { return saveStyles; }
            set
            {
                saveStyles = value;
                OnPropertyChanged("SaveStyles");
            }
        }


        /// <summary>
        /// ApplyThemeValidateLayer returns ObjectId.Null whenever this is false, which also keeps
        /// layer changes off for tables, whose apply branch does not test the flag itself.
        /// </summary>
        public bool SaveLayers
        {
            get { return saveLayers; }
            set
            {
                saveLayers = value;
                OnPropertyChanged("SaveLayers");
            }
        }


        /// <summary>
        /// Gates both label lists during save and apply and, in ApplyThemeToAllObjects, the point
        /// label style of point groups as well.
        /// </summary>
        public bool SaveLabels
        {
            get { return saveLabels; }
            set
            {
                saveLabels = value;
                OnPropertyChanged("SaveLabels");
            }
        }


        /// <summary>
        /// Not touched by ToggleAllSaveSettings; it changes only through its binding or when a
        /// selected theme is loaded.
        /// </summary>
        public bool SaveTables
        {
            get { return saveTables; }
            set
            {
                saveTables = value;
                OnPropertyChanged("SaveTables");
            }
        }


        /// <summary>
        /// Affects only surfaces and corridors, whose stored AutoRebuild value is written back
        /// during apply when this is true.
        /// </summary>
        public bool SaveRebuildState
        {
            get { return saveRebuildState; }
            set
            {
                saveRebuildState = value;
                OnPropertyChanged("SaveRebuildState");
            }
        }


        public bool SaveGradings
        {
            get { return saveGradings; }
            set
            {
                saveGradings = value;
                OnPropertyChanged("SaveGradings");
            }
        }


        public bool SaveAcadObjects
        {
            get { return saveAcadObjects; }
            set
            {
                saveAcadObjects = value;
                OnPropertyChanged("SaveAcadObjects");
            }
        }


        //PUBLIC FUNCTIONS

        public override void RefreshPalette()
        {
            // Ensures the root dictionary exists before GetThemes reads it with GetAt, which
            // throws when the key is missing, as on a drawing that has never stored a theme. Then
            // the theme list and the selection are reloaded and ThemesExist is set from the count.
            CreateThemeDictionary();

            // On the first call, or when no themes were loaded before, the collection is replaced
            // and the alphabetically first theme is selected; assigning SelectedTheme also copies
            // that theme's flags into the Save flags.
            if (Themes == null || Themes.Count == 0)
            {
                Themes = new ObservableCollection<ThemeEntry>(GetThemes());
                if (Themes.Count > 0)
                {
                    SelectedTheme = Themes[0];
                }
            }
            else
            {
                // Store name of currently selected theme
                string selectedThemeName;
                // When nothing is selected the name of the first theme in the old list is kept
                // instead, so after the reload the selection falls on that theme if it still
                // exists.
                if (SelectedTheme == null)
                {
                    selectedThemeName = Themes[0].ThemeName;
                }
                else
                {
                    selectedThemeName = SelectedTheme.ThemeName;
                }

                // Clear the collection and re-add all themes (preserves reference)
                Themes.Clear();
                // GetThemeEntryFromName after this loop returns null when the remembered name no
                // longer exists, for example after a delete, which leaves SelectedTheme null and
                // the Save flags unchanged.
                foreach (ThemeEntry te in GetThemes())
                {
                    Themes.Add(te);
                }

                // Restore selected theme by finding it in the refreshed list
                SelectedTheme = GetThemeEntryFromName(selectedThemeName);
            }

            // ThemesExist lets the palette hide theme buttons; the count is read after the reload,
            // so it reflects the drawing as it is now.
            if (Themes.Count < 1)
            {
                ThemesExist = false;
            }
            else
            {
                ThemesExist = true;
            }
        }


        /// <summary>
        /// Re-reads every category from the active drawing through the C3Dobjects getters and
        /// replaces the lists, raising a change notification for each. All 21 lists are reloaded
        /// whatever the Save flags say, since DeleteThemeOnObjects walks every one of them.
        /// </summary>
        private void RefreshObjectList()
        {
            // The boolean arguments are passed straight to the getters; changing them changes
            // which objects the theme commands can reach.
            Alignments = C3Dobjects.GetAlignments(false);
            Assemblies = C3Dobjects.GetAssemblies();
            Surfaces = C3Dobjects.GetSurfaces(true);
            CogoPoints = C3Dobjects.GetCogoPoints();
            CogoPointGroups = C3Dobjects.GetCogoPointGroups();
            FeatureLines = C3Dobjects.GetFeatureLines(true);
            Parcels = C3Dobjects.GetParcels();
            SampleLines = C3Dobjects.GetSampleLines();
            Corridors = C3Dobjects.GetCorridors();
            Intersections = C3Dobjects.GetIntersections();
            ProfileViews = C3Dobjects.GetProfileViews();
            Profiles = C3Dobjects.GetProfiles();
            SectionViews = C3Dobjects.GetSectionViews();
            Sections = C3Dobjects.GetSections();
            Pipes = C3Dobjects.GetPipes();
            Structures = C3Dobjects.GetStructures();
            Labels = C3Dobjects.GetC3DObjectLabels();
            LabelsSurfaceContours = C3Dobjects.GetSurfaceLabelContourGroup();
            Tables = C3Dobjects.GetC3DLegendTables();
            TablesCogoPoint = C3Dobjects.GetCogoPointTables();
            AcadObjects = C3Dobjects.GetNonC3DObjects();
        }


        /// <summary>
        /// Copies each stored setting of the selected theme into the matching Save flag through the
        /// properties, so every checkbox bound to them refreshes. It runs from the constructor and
        /// from every SelectedTheme assignment, including the reselection done by RefreshPalette
        /// and SaveTheme.
        /// </summary>
        public void SetSettingsFromTheme() // This sets the bool values based on the settings in the selected theme.
        {
            // With no selection the flags keep their current values, which lets the constructor
            // fall back to ToggleAllSaveSettings.
            if (SelectedTheme == null)
            {
                return;
            }
            SaveViewports = SelectedTheme.SettingViewports;
            SaveStyles = SelectedTheme.SettingStyles;
            SaveLayers = SelectedTheme.SettingLayers;
            SaveLabels = SelectedTheme.SettingLabels;
            SaveTables = SelectedTheme.SettingTables;
            SaveRebuildState = SelectedTheme.SettingRebuildState;
            SaveAlignments = SelectedTheme.SettingAlignments;
            SaveAssemblies = SelectedTheme.SettingAssemblies;
            SaveSurfaces = SelectedTheme.SettingSurfaces;
            SaveCogoPoints = SelectedTheme.SettingCogoPoints;
            SaveCogoPointGroups = SelectedTheme.SettingCogoPointGroups;
            SaveFeatureLines = SelectedTheme.SettingFeatureLines;
            SaveParcels = SelectedTheme.SettingParcels;
            SaveSampleLines = SelectedTheme.SettingSampleLines;
            SaveCorridors = SelectedTheme.SettingCorridors;
            SaveIntersections = SelectedTheme.SettingIntersections;
            SaveProfilesViews = SelectedTheme.SettingProfileViews;
            // SettingProjections is not among the values copied, so SaveProjections keeps whatever
            // it held before the selection.
            SaveProfiles = SelectedTheme.SettingProfiles;
            SaveSectionsViews = SelectedTheme.SettingSectionViews;
            SaveSections = SelectedTheme.SettingSections;
            SavePipes = SelectedTheme.SettingPipes;
            SaveStructures = SelectedTheme.SettingStructures;
            SaveGradings = SelectedTheme.SettingGradings;
            SaveAcadObjects = SelectedTheme.SettingAcadObjects;
        }


        // Save Settings

        public RelayCommand ToggleAllSaveSettingsCommand
        {
            get
            {
                // Each read of the command property builds a new RelayCommand around the method;
                // no CanExecute is given, so the command is always enabled and the method itself
                // guards against missing input.
                return new RelayCommand(ToggleAllSaveSettings);
            }
        }

        /// <summary>
        /// Sets 21 Save flags to one shared value; SaveViewports, SaveTables, SaveGradings and
        /// SaveProjections are not in the group and keep their values.
        /// </summary>
        public void ToggleAllSaveSettings()
        {
            bool settingsValue;     //setting to toggle all settings to
            // SaveStyles alone decides the direction. Example: styles checked and alignments
            // unchecked switches all 21 off; styles unchecked and everything else checked switches
            // all 21 on.
            if (SaveStyles == true)   // If styles are currently ON then turn all OFF
            {
                settingsValue = false;
            }
            else    // otherwise turn all settings to ON
            {
                settingsValue = true;
            }

            SaveStyles = settingsValue;
            SaveLayers = settingsValue;
            SaveLabels = settingsValue;
            SaveRebuildState = settingsValue;

            SaveAlignments = settingsValue;
            SaveAssemblies = settingsValue;
            SaveSurfaces = settingsValue;
            SaveCogoPoints = settingsValue;
            SaveCogoPointGroups = settingsValue;
            SaveFeatureLines = settingsValue;
            SaveParcels = settingsValue;
            SaveSampleLines = settingsValue;
            SaveCorridors = settingsValue;
            SaveIntersections = settingsValue;
            SaveProfilesViews = settingsValue;
            SaveProfiles = settingsValue;
            SaveSectionsViews = settingsValue;
            SaveSections = settingsValue;
            SavePipes = settingsValue;
            SaveStructures = settingsValue;
            SaveAcadObjects = settingsValue;
        }


        public RelayCommand RenameThemeCancelCommand
        {
            get
            {
                return new RelayCommand(RenameThemeCancel);
            }
        }


        /// <summary>
        /// Only updates the status text; RenameThemeName keeps whatever was typed.
        /// </summary>
        public void RenameThemeCancel()
        {
            StatusMessage = "Theme rename cancelled";
        }


        public RelayCommand RenameThemeClickCommand
        {
            get
            {
                return new RelayCommand(RenameThemeClick);
            }
        }


        /// <summary>
        /// Only prompts for a name; the rename itself happens in RenameTheme.
        /// </summary>
        public void RenameThemeClick()
        {
            StatusMessage = "Choose a new name for the theme...";
        }


        public RelayCommand RenameThemeCommand
        {
            get
            {
                return new RelayCommand(RenameTheme);
            }
        }

        /// <summary>
        /// Renames the selected theme by rewriting its Details Xrecord: the new record holds the
        /// new name followed by the current Save flags, so renaming also stores whichever options
        /// are checked at that moment. The theme id, its sub-dictionary and every per-object record
        /// keep their keys, so objects stay linked to the renamed theme.
        /// </summary>
        public void RenameTheme()
        {
            if (SelectedTheme == null)   // Make sure there is a theme to rename...
            {
                StatusMessage = "Theme does not exist yet, please save it first";
                return;
            }
            // Only null is rejected; an empty string passes this check and would be written as the
            // name.
            if (RenameThemeName == null)  // Make sure there is a new name
            {
                StatusMessage = "New Theme name can not be blank";
                return;
            }
            // The comparison is exact and case-sensitive, and the selected theme's own name
            // counts, so renaming a theme to its current name is refused. It reads the themes
            // field, which RefreshPalette fills.
            foreach (ThemeEntry te in themes) // Make sure the name does not already exist
            {
                if (te.ThemeName == RenameThemeName)
                {
                    StatusMessage = "Theme name already exists, please choose another name";
                    return;
                }
            }
            // Name and id are captured before any reload, since RefreshPalette later rebuilds the
            // list and the status text still needs the old name.
            string oldName = SelectedTheme.ThemeName;
            string selectedThemeID = SelectedTheme.ThemeId;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The lock is taken before the transaction that writes to the drawing and is released
            // by disposing it in each branch below.
            DocumentLock acLckDoc = doc.LockDocument();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Open the Named objects dictionary and the CYVOTORThemeManager dictionary
                DBDictionary thisDbd = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // GetAt throws when the key is missing, so this relies on CreateThemeDictionary
                // having created the root dictionary during RefreshPalette.
                DBDictionary CYVOTORThemeManagerDictionary = (DBDictionary)tr.GetObject(thisDbd.GetAt(CTDthemeDictionary), OpenMode.ForRead);

                // The root dictionary is keyed by theme id, not by name; the id stays fixed for
                // the life of the theme, which is why a rename only touches Details.
                if (CYVOTORThemeManagerDictionary.Contains(selectedThemeID))
                {
                    //Find entry for the theme to rename

                    ObjectId selectedThemeId = CYVOTORThemeManagerDictionary.GetAt(selectedThemeID);
                    DBDictionary selectedThemeDictionary = (DBDictionary)tr.GetObject(selectedThemeId, OpenMode.ForRead);
                    // SaveTheme gives every theme sub-dictionary an extension dictionary when it
                    // creates it, and that extension dictionary's "Details" entry holds the
                    // settings record GetThemes reads.
                    ObjectId themeDescriptionId = selectedThemeDictionary.ExtensionDictionary;
                    DBDictionary themeDescriptionDictionary = (DBDictionary)tr.GetObject(themeDescriptionId, OpenMode.ForRead);
                    // The old Details record is removed before the new one is added under the same
                    // key, so after the transaction the extension dictionary holds a single
                    // Details entry.
                    themeDescriptionDictionary.UpgradeOpen();
                    themeDescriptionDictionary.Remove("Details");

                    Xrecord xRec = new Xrecord();

                    // The order of this array is the storage format read by GetThemes: name, a
                    // fixed description text, then 25 booleans from viewports to ACAD objects, 27
                    // values in total. SaveTheme writes the same order, and any change has to be
                    // made here, in SaveTheme and in GetThemes together.
                    TypedValue[] data = new TypedValue[]
                   {
                        new TypedValue((int)1000, RenameThemeName),
                        new TypedValue((int)1000, "ThemeDescription"),
                        new TypedValue((int)290, saveViewports),
                        new TypedValue((int)290, saveLayers),
                        new TypedValue((int)290, saveLabels),
                        new TypedValue((int)290, saveTables),
                        new TypedValue((int)290, saveStyles),
                        new TypedValue((int)290, saveRebuildState),
                        new TypedValue((int)290, saveAlignments),
                        new TypedValue((int)290, saveAssemblies),
                        new TypedValue((int)290, saveSurfaces),
                        new TypedValue((int)290, saveCogoPoints),
                        new TypedValue((int)290, saveCogoPointGroups),
                        new TypedValue((int)290, saveFeatureLines),
                        new TypedValue((int)290, saveParcels),
                        new TypedValue((int)290, saveSampleLines),
                        new TypedValue((int)290, saveCorridors),
                        new TypedValue((int)290, saveIntersections),
                        new TypedValue((int)290, saveProfilesViews),
                        new TypedValue((int)290, saveProjections),
                        new TypedValue((int)290, saveProfiles),
                        new TypedValue((int)290, saveSectionsViews),
                        new TypedValue((int)290, saveSections),
                        new TypedValue((int)290, savePipes),
                        new TypedValue((int)290, saveStructures),
                        new TypedValue((int)290, saveGradings),
                        new TypedValue((int)290, saveAcadObjects)
                   };
                    // The Xrecord is placed in the dictionary and then registered with the
                    // transaction so it is committed along with the removal above.
                    ResultBuffer buffer = new ResultBuffer(data);
                    xRec.Data = buffer;
                    themeDescriptionDictionary.SetAt("Details", xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                    
                    // RefreshPalette runs after the commit and opens its own transaction, so the
                    // reloaded list already contains the new name.
                    tr.Commit();
                    RefreshPalette();
                    acLckDoc.Dispose();
                    // oldName was read before the reload, so the message names both the former and
                    // the new name.
                    StatusMessage = "Theme " + oldName + " has been renamed " + RenameThemeName;
                    return;
                }
                else
                {
                    // Nothing has been written on this path, so leaving the using block without a
                    // commit loses nothing.
                    StatusMessage = "Theme does not exist, please save it first";
                    acLckDoc.Dispose();
                    return;
                }

            }
        }


        public RelayCommand ApplyThemeCommand
        {
            get
            {
                return new RelayCommand(ApplyTheme);
            }
        }


        /// <summary>
        /// Applies the selected theme: refreshes the object lists, then inside one locked
        /// transaction lets ApplyThemeToAllObjects restore styles, layers and layer states for each
        /// enabled category. The changes are committed together; if an exception escapes, the
        /// transaction is disposed without a commit and none of them are kept.
        /// </summary>
        public void ApplyTheme()
        {
            if (SelectedTheme == null)   // Make sure there is a theme to apply...
            {
                StatusMessage = "Theme does not exist yet, please save it first";
                return;
            }
            string selectedThemeID = SelectedTheme.ThemeId;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // Refreshing before the lock puts objects created since the last save into the lists;
            // those without a record for this theme get an empty ObjectTheme from GetThemeStyle.
            RefreshObjectList();

            DocumentLock acLckDoc = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The current Save flags, not the flags stored in the theme, choose which
                // categories are applied; they match the theme only if the options have not been
                // changed since it was selected.
                ApplyThemeToAllObjects(tr, db, selectedThemeID);
                tr.Commit();
            }
            acLckDoc.Dispose();
            // The name is read from the selection, which this method does not change.
            StatusMessage = "Theme " + SelectedTheme.ThemeName + " has been applied";
        }


        /// <summary>
        /// Turns the CodeSetHandle text of a per-object record back into an ObjectId, returning
        /// ObjectId.Null when the handle does not resolve or points to an erased object. Unlike the
        /// style and layer variants it tests no Save flag, so each caller checks SaveStyles or
        /// SaveLabels itself. The same slot holds a code set style, a point label style or a major
        /// contour label style, depending on the category that saved it.
        /// </summary>
        public ObjectId ApplyThemeValidateCodeSetStyleId(Database db, ObjectTheme objectTheme)
        {
            ObjectId styleId = ObjectId.Null;
            try
            {
                // Handles are stored as hexadecimal text, so the string is parsed in base 16;
                // example: "2A3" gives 2×256 + 10×16 + 3 = 675. Only AutoCAD runtime exceptions
                // are caught here, so text that is not hexadecimal raises an exception from
                // Convert that reaches the caller.
                styleId = db.GetObjectId(false, new Handle(Convert.ToInt64(objectTheme.CodeSetHandle, 16)), 0);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message + ", Handle: " + objectTheme.CodeSetHandle);
            }

            // A handle can outlive its object: a style deleted after the theme was saved resolves
            // to an erased id, which is treated like a missing one.
            if (styleId != ObjectId.Null && !styleId.IsErased)
            {
                return styleId;
            }
            return ObjectId.Null;
        }


        /// <summary>
        /// Same lookup for StyleHandle, but it returns ObjectId.Null straight away when SaveStyles
        /// is off, so no style is assigned in that case.
        /// </summary>
        public ObjectId ApplyThemeValidateStyleId(Database db, ObjectTheme objectTheme)
        {
            if (SaveStyles == false)
            {
                return ObjectId.Null;
            }
            ObjectId styleId = ObjectId.Null;
            try
            {
                styleId = db.GetObjectId(false, new Handle(Convert.ToInt64(objectTheme.StyleHandle, 16)), 0);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message + ", Handle: " + objectTheme.StyleHandle);
            }

            if (styleId != ObjectId.Null && !styleId.IsErased)
            {
                return styleId;
            }
            return ObjectId.Null;
        }


        /// <summary>
        /// Same lookup for LayerHandle, gated by SaveLayers; a non-null result is used both to move
        /// the object to the layer and to restore that layer's color, off and frozen states.
        /// </summary>
        public ObjectId ApplyThemeValidateLayer(Database db, ObjectTheme objectTheme)
        {
            if (SaveLayers == false)
            {
                return ObjectId.Null;
            }
            ObjectId layerId = ObjectId.Null;
            try
            {
                layerId = db.GetObjectId(false, new Handle(Convert.ToInt64(objectTheme.LayerHandle, 16)), 0);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message + ", Handle: " + objectTheme.LayerHandle);
            }

            if (layerId != ObjectId.Null && !layerId.IsErased)
            {
                return layerId;
            }
            return ObjectId.Null;
        }


        /// <summary>
        /// Walks each category whose Save flag is set and, for each object, reads its record for
        /// this theme, resolves the stored handles and assigns them; objects are opened for write
        /// even when nothing ends up changing. Layer properties are set per object, so when several
        /// objects share one layer with differing stored states, the object processed last decides
        /// that layer's color and states; categories run in the order of this method, ending with
        /// ACAD objects.
        /// </summary>
        public void ApplyThemeToAllObjects(Transaction tr, Database db, string themeID)
        {
            if (SaveAlignments == true)
            {
                foreach (AlignmentStatic alignment in Alignments)
                {
                    // Returns an empty ObjectTheme when the alignment has no record for this
                    // theme; its handles then go through the validators like any other.
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, alignment.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Alignment alignment2 = (Autodesk.Civil.DatabaseServices.Alignment)tr.GetObject(alignment.ObjectId, OpenMode.ForWrite);
                    // ApplyThemeValidateStyleId already returns ObjectId.Null when styles are off,
                    // and this test requires both conditions before assigning.
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        alignment2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        alignment2.LayerId = layerId;
                        // EditLayerProperties changes the layer itself, not just this object, so
                        // every object on that layer shows the restored color and states.
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveAssemblies == true)
            {
                foreach (AssemblyStatic assembly in Assemblies)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, assembly.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Assembly assembly2 = (Autodesk.Civil.DatabaseServices.Assembly)tr.GetObject(assembly.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        assembly2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        assembly2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                    // Codeset style not supported by CIVIL3D but may be supported in newer versions
                    ObjectId codesetStyleId = ApplyThemeValidateCodeSetStyleId(db, objectTheme);
                    // For assemblies the CodeSetHandle slot holds the code set style captured from
                    // the assembly snapshot; it is assigned only while SaveStyles is on.
                    if (codesetStyleId != ObjectId.Null && SaveStyles)
                    {
                        assembly2.CodeSetStyleId = codesetStyleId;
                    }

                }
            }

            if (SaveSurfaces == true)
            {
                foreach (SurfaceStatic surface in Surfaces)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, surface.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Surface surface2 = (Autodesk.Civil.DatabaseServices.Surface)tr.GetObject(surface.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        surface2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        surface2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                    // The stored rebuild value is written only while rebuild state is enabled, and
                    // is skipped for surfaces reporting IsReferenceObject, which keep their
                    // current AutoRebuild value.
                    if (SaveRebuildState == true)
                    {
                        if (surface2.IsReferenceObject == false)
                        {
                            surface2.AutoRebuild = objectTheme.AutoRebuild;
                        }
                    }

                }
            }

            if (SaveCogoPoints == true)
            {
                foreach (CogoPointStatic point in CogoPoints)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, point.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.CogoPoint point2 = (Autodesk.Civil.DatabaseServices.CogoPoint)tr.GetObject(point.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        point2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        point2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            // Point groups take the StyleHandle as their point style and, when labels are enabled,
            // the CodeSetHandle slot as their point label style, matching how
            // SaveThemeToAllObjects fills them; no layer is assigned to point groups here.
            if (SaveCogoPointGroups == true)
            {
                foreach (CogoPointGroupStatic pointGroup in CogoPointGroups)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, pointGroup.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.PointGroup pointGroup2 = (Autodesk.Civil.DatabaseServices.PointGroup)tr.GetObject(pointGroup.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        pointGroup2.PointStyleId = styleId;
                    }
                    // LABELING
                    if (SaveLabels)
                    {
                        // This assignment is gated by SaveLabels only, not SaveStyles, because
                        // ApplyThemeValidateCodeSetStyleId tests no flag of its own.
                        ObjectId labelStyleId = ApplyThemeValidateCodeSetStyleId(db, objectTheme);
                        if (labelStyleId != ObjectId.Null)
                        {
                            pointGroup2.PointLabelStyleId = labelStyleId;
                        }
                    }
                }
            }


            if (SaveFeatureLines == true)
            {
                foreach (FeatureLineStatic featureLine in FeatureLines)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, featureLine.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.FeatureLine featureLine2 = (Autodesk.Civil.DatabaseServices.FeatureLine)tr.GetObject(featureLine.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        // The style is assigned only when it differs from the current one, so a
                        // feature line already using the stored style receives no style write.
                        if (featureLine2.StyleId != styleId)
                        {
                            featureLine2.StyleId = styleId;
                        }
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        featureLine2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            if (SaveParcels == true)
            {
                foreach (ParcelStatic parcel in Parcels)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, parcel.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    // Parcels follow the common pattern of style, then layer with its properties.
                    Autodesk.Civil.DatabaseServices.Parcel parcel2 = (Autodesk.Civil.DatabaseServices.Parcel)tr.GetObject(parcel.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        parcel2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        parcel2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveSampleLines == true)
            {
                foreach (SampleLineStatic sampleLines in SampleLines)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, sampleLines.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.SampleLine sampleLines2 = (Autodesk.Civil.DatabaseServices.SampleLine)tr.GetObject(sampleLines.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        sampleLines2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        sampleLines2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveCorridors == true)
            {
                foreach (CorridorStatic corridor in Corridors)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, corridor.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Corridor corridor2 = (Autodesk.Civil.DatabaseServices.Corridor)tr.GetObject(corridor.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        corridor2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        corridor2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                    // Same rebuild rule as surfaces, but written through the corridor's
                    // RebuildAutomatic property.
                    if (SaveRebuildState == true)
                    {
                        if (corridor2.IsReferenceObject == false)
                        {
                            corridor2.RebuildAutomatic = objectTheme.AutoRebuild;
                        }
                    }
                    // Codeset style not supported by CIVIL3D but may be supported in newer versions
                    ObjectId codesetStyleId = ApplyThemeValidateCodeSetStyleId(db, objectTheme);
                    // Corridors reuse the CodeSetHandle slot for the code set style captured from
                    // the corridor snapshot.
                    if (codesetStyleId != ObjectId.Null && SaveStyles)
                    {
                        corridor2.CodeSetStyleId = codesetStyleId;
                    }

                }
            }

            if (SaveIntersections == true)
            {
                foreach (IntersectionStatic intersection in Intersections)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, intersection.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Intersection intersection2 = (Autodesk.Civil.DatabaseServices.Intersection)tr.GetObject(intersection.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        intersection2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        intersection2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            if (SaveProfilesViews == true)
            {
                foreach (ProfileViewStatic profileView in ProfileViews)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, profileView.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.ProfileView profileView2 = (Autodesk.Civil.DatabaseServices.ProfileView)tr.GetObject(profileView.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        profileView2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        profileView2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveProfiles == true)
            {
                foreach (ProfileStatic profile in Profiles)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, profile.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Profile profile2 = (Autodesk.Civil.DatabaseServices.Profile)tr.GetObject(profile.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        profile2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        profile2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveSectionsViews == true)
            {
                foreach (SectionViewStatic sectionView in SectionViews)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, sectionView.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.SectionView sectionView2 = (Autodesk.Civil.DatabaseServices.SectionView)tr.GetObject(sectionView.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        sectionView2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        sectionView2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            if (SaveSections == true)
            {
                foreach (SectionStatic section in Sections)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, section.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Section section2 = (Autodesk.Civil.DatabaseServices.Section)tr.GetObject(section.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        section2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        section2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            if (SavePipes == true)
            {
                foreach (PipeStatic pipe in Pipes)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, pipe.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Pipe pipe2 = (Autodesk.Civil.DatabaseServices.Pipe)tr.GetObject(pipe.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        pipe2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        pipe2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            if (SaveStructures == true)
            {
                foreach (StructureStatic structure in Structures)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, structure.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    Autodesk.Civil.DatabaseServices.Structure structure2 = (Autodesk.Civil.DatabaseServices.Structure)tr.GetObject(structure.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        structure2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        structure2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }

                }
            }

            // Both label lists are handled under SaveLabels; ordinary labels are cast to
            // LabelBase, so Labels may hold only label objects.
            if (SaveLabels == true)
            {
                foreach (C3DObjectStatic label in Labels)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, label.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    LabelBase label2 = (LabelBase)tr.GetObject(label.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && SaveStyles)
                    {
                        label2.StyleId = styleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        label2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
                foreach (SurfaceContourLabelGroupStatic surfaceLabel in LabelsSurfaceContours)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, surfaceLabel.ObjectId);
                    SurfaceContourLabelGroup surfaceLabels2 = (SurfaceContourLabelGroup)tr.GetObject(surfaceLabel.ObjectId, OpenMode.ForWrite);
                    // For contour label groups the StyleHandle slot holds the minor contour label
                    // style and the CodeSetHandle slot the major one, mirroring
                    // SaveThemeToAllObjects; both assignments need SaveStyles.
                    ObjectId minorLabelStyleId = ApplyThemeValidateStyleId(db, objectTheme);
                    if (minorLabelStyleId != ObjectId.Null && SaveStyles)
                    {
                        surfaceLabels2.MinorContourLabelStyleId = minorLabelStyleId;
                    }
                    ObjectId majorLabelStyleId = ApplyThemeValidateCodeSetStyleId(db, objectTheme);
                    if (majorLabelStyleId != ObjectId.Null && SaveStyles)
                    {
                        surfaceLabels2.MajorContourLabelStyleId = majorLabelStyleId;
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        surfaceLabels2.LayerId = layerId;
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }


            //tables (only for style not for label/text style)
            if (SaveTables == true)
            {
                foreach (C3DObjectStatic table in Tables)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, table.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    LegendTable table2 = (LegendTable)tr.GetObject(table.ObjectId, OpenMode.ForWrite);
                    // Tables compare against the current style first, and any exception from the
                    // assignment is swallowed so one table that rejects it does not stop the rest
                    // of the apply.
                    if (styleId != ObjectId.Null && styleId != table2.StyleId && SaveStyles)
                    {
                        try
                        {
                            table2.StyleId = styleId;
                        }
                        catch { }
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    // This test omits SaveLayers, but ApplyThemeValidateLayer returns
                    // ObjectId.Null when layers are off, so the gating is the same; a failed
                    // LayerId assignment is ignored while the layer properties are still edited.
                    if (layerId != ObjectId.Null)
                    {
                        try
                        {
                            table2.LayerId = layerId;
                        }
                        catch { }
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
                // Point tables follow the same rules as legend tables, with the object cast to
                // PointTable instead.
                foreach (CogoPointTableStatic table in TablesCogoPoint)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, table.ObjectId);
                    ObjectId styleId = ApplyThemeValidateStyleId(db, objectTheme);
                    PointTable table2 = (PointTable)tr.GetObject(table.ObjectId, OpenMode.ForWrite);
                    if (styleId != ObjectId.Null && styleId != table2.StyleId && SaveStyles)
                    {
                        try
                        {
                            table2.StyleId = styleId;
                        }
                        catch { }
                    }
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    if (layerId != ObjectId.Null)
                    {
                        try
                        {
                            table2.LayerId = layerId;
                        }
                        catch { }
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }

            // other objects (only the layer can be themed)
            if (SaveAcadObjects == true)
            {
                // Plain AutoCAD entities have only a layer to restore; their stored StyleHandle is
                // the text "NONE" and is never resolved here.
                foreach (ACADobjectStatic acadObject in AcadObjects)
                {
                    ObjectTheme objectTheme = GetThemeStyle(tr, themeID, acadObject.ObjectId);
                    ObjectId layerId = ApplyThemeValidateLayer(db, objectTheme);
                    // The cast to Entity limits AcadObjects to objects that carry a layer.
                    Autodesk.AutoCAD.DatabaseServices.Entity entity = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(acadObject.ObjectId, OpenMode.ForWrite);
                    if (layerId != ObjectId.Null && SaveLayers)
                    {
                        try
                        {
                            entity.LayerId = layerId;
                        }
                        catch { }
                        EditLayerProperties(tr, layerId, objectTheme.LayerColor, objectTheme.LayerOff, objectTheme.LayerFrozen);
                    }
                }
            }
        }

        public RelayCommand DeleteThemeCommand
        {
            get
            {
                return new RelayCommand(DeleteTheme);
            }
        }


        /// <summary>
        /// Removes the selected theme: drops its entry from the root dictionary, then strips this
        /// theme's record from every object in the refreshed lists, all in one locked transaction.
        /// Afterwards the palette reloads and, if any themes remain, the alphabetically first one
        /// is selected.
        /// </summary>
        public void DeleteTheme()
        {
            if (SelectedTheme == null)   // Make sure there is a theme to delete...
            {
                StatusMessage = "Theme does not exist yet, nothing deleted";
                return;
            }
            // Id and name are captured up front because the selection is replaced after the reload
            // at the end.
            string selectedThemeID = SelectedTheme.ThemeId;
            string themeName = SelectedTheme.ThemeName;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // Only objects present in the refreshed lists are visited, so the per-object cleanup
            // covers what the C3Dobjects getters return at this moment.
            RefreshObjectList();

            DocumentLock acLckDoc = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Open the Named objects dictionary and the CYVOTORThemeManager dictionary
                DBDictionary thisDbd = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary CYVOTORThemeManagerDictionary = (DBDictionary)tr.GetObject(thisDbd.GetAt(CTDthemeDictionary), OpenMode.ForRead);

                // The Save flags play no part here; if the id is found, its entry is removed
                // whatever options are set.
                if (CYVOTORThemeManagerDictionary.Contains(selectedThemeID))
                {
                    //Theme exists - delete it.
                    CYVOTORThemeManagerDictionary.UpgradeOpen();
                    // GetThemes enumerates this dictionary, so once the entry is removed the theme
                    // no longer loads into the palette.
                    CYVOTORThemeManagerDictionary.Remove(selectedThemeID);
                }
                else
                {
                    StatusMessage = "Theme does not exist, nothing deleted";
                    // The commit closes a transaction that made no changes, and the lock is
                    // released before returning.
                    tr.Commit();
                    acLckDoc.Dispose();
                    return;
                }

                // Now delete theme on all objects

                DeleteThemeOnObjects(tr, selectedThemeID);

                // Commits the removal of the theme entry and of all per-object records together.
                tr.Commit();
            }
            acLckDoc.Dispose();
            StatusMessage = "Theme " + themeName + " deleted";
            // RefreshPalette tries to reselect the deleted theme by name, finds nothing and leaves
            // the selection null, so the next step picks the first remaining theme; with none left
            // ThemesExist becomes false.
            RefreshPalette();
            if (Themes.Count > 0)
            {
                SelectedTheme = Themes[0];
            }
        }


        /// <summary>
        /// Visits all 21 lists whatever the Save flags say, because a category switched off now may
        /// still carry records from an earlier save of this theme. The boolean returned by
        /// DeleteThemeStyle is not used.
        /// </summary>
        public void DeleteThemeOnObjects(Transaction tr, string themeID)
        {
            foreach (AlignmentStatic alignment in Alignments)
            {
                DeleteThemeStyle(tr, themeID, alignment.ObjectId);

            }

            foreach (AssemblyStatic assembly in Assemblies)
            {
                DeleteThemeStyle(tr, themeID, assembly.ObjectId);
            }

            foreach (SurfaceStatic surface in Surfaces)
            {
                DeleteThemeStyle(tr, themeID, surface.ObjectId);
            }

            foreach (CogoPointStatic point in CogoPoints)
            {
                DeleteThemeStyle(tr, themeID, point.ObjectId);
            }

            foreach (CogoPointGroupStatic pointGroup in CogoPointGroups)
            {
                DeleteThemeStyle(tr, themeID, pointGroup.ObjectId);
            }
            foreach (FeatureLineStatic featureLine in FeatureLines)
            {
                DeleteThemeStyle(tr, themeID, featureLine.ObjectId);
            }
            foreach (ParcelStatic parcel in Parcels)
            {
                DeleteThemeStyle(tr, themeID, parcel.ObjectId);
            }
            foreach (SampleLineStatic sampleLines in SampleLines)
            {
                DeleteThemeStyle(tr, themeID, sampleLines.ObjectId);
            }
            foreach (CorridorStatic corridor in Corridors)
            {
                DeleteThemeStyle(tr, themeID, corridor.ObjectId);
            }
            foreach (IntersectionStatic intersection in Intersections)
            {
                DeleteThemeStyle(tr, themeID, intersection.ObjectId);
            }
            foreach (ProfileViewStatic profileView in ProfileViews)
            {
                DeleteThemeStyle(tr, themeID, profileView.ObjectId);
            }
            foreach (ProfileStatic profile in Profiles)
            {
                DeleteThemeStyle(tr, themeID, profile.ObjectId);
            }
            foreach (SectionViewStatic sectionView in SectionViews)
            {
                DeleteThemeStyle(tr, themeID, sectionView.ObjectId);
            }
            foreach (SectionStatic section in Sections)
            {
                DeleteThemeStyle(tr, themeID, section.ObjectId);
            }
            foreach (PipeStatic pipe in Pipes)
            {
                DeleteThemeStyle(tr, themeID, pipe.ObjectId);
            }
            foreach (StructureStatic structure in Structures)
            {
                DeleteThemeStyle(tr, themeID, structure.ObjectId);
            }
            foreach (C3DObjectStatic label in Labels)
            {
                DeleteThemeStyle(tr, themeID, label.ObjectId);
            }
            foreach (SurfaceContourLabelGroupStatic surfaceLabel in LabelsSurfaceContours)
            {
                DeleteThemeStyle(tr, themeID, surfaceLabel.ObjectId);
            }
            foreach (C3DObjectStatic table in Tables)
            {
                DeleteThemeStyle(tr, themeID, table.ObjectId);
            }
            foreach (CogoPointTableStatic table in TablesCogoPoint)
            {
                DeleteThemeStyle(tr, themeID, table.ObjectId);
            }
            foreach (ACADobjectStatic acadObject in AcadObjects)
            {
                DeleteThemeStyle(tr, themeID, acadObject.ObjectId);
            }

        }


        /// <summary>
        /// Removes one object's record for the given theme from its extension dictionary. Returns
        /// false when the object cannot be opened or has no extension dictionary, and true
        /// otherwise, including when the object had no record for this theme; the extension
        /// dictionary itself is kept even if it becomes empty.
        /// </summary>
        public bool DeleteThemeStyle(Transaction tr, string SelectedThemeID, ObjectId objectId)
        {
            //get extension dictionary of the object entity
            ObjectId extensionDictionaryId = ObjectId.Null;
            // Any exception from opening the object is swallowed and reported as false, so an
            // erased or invalid id does not abort the surrounding delete.
            try
            {
                DBObject entity = tr.GetObject(objectId, OpenMode.ForRead);
                extensionDictionaryId = entity.ExtensionDictionary;
            }
            catch
            {

                return false;
            }

            ObjectId dictionaryId = ObjectId.Null;          // Stores the themeData object ID
            if (extensionDictionaryId == ObjectId.Null) // Extension dictionary does not exist for object, no theme
            {
                return false;   // No extension dictionary object ID 
            }
            // The extension dictionary is opened for write up front, even when the record later
            // turns out to be absent.
            DBDictionary extensionDictionary = (DBDictionary)tr.GetObject(extensionDictionaryId, OpenMode.ForWrite);
            // Per-object records are keyed "CYVOTORThemeManager_" plus the theme id. This must
            // match the key that SaveThemeToObject and GetThemeStyle use.
            string themeName = CTDthemeDictionary + "_" + SelectedThemeID;
            if (extensionDictionary.Contains(themeName))
            {
                extensionDictionary.Remove(themeName);      //remove theme
            }
            // True means the object was reachable, not that a record was actually removed.
            return true;
        }


        /// <summary>
        /// Creates the root theme dictionary in the named objects dictionary the first time a
        /// drawing is used and commits; on later calls it finds the key and commits with no
        /// changes. It uses a transaction of its own and runs at the start of every RefreshPalette.
        /// </summary>
        public void CreateThemeDictionary()
        {
            //Get options data from named objects dictionary
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Open the Named objects dictionary
                DBDictionary nodDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                // If themeDictionary does not exist - create it
                if (!nodDict.Contains(CTDthemeDictionary))
                {
                    // The named objects dictionary is upgraded to write only when the root
                    // dictionary is missing, and the new dictionary is added to it before being
                    // registered with the transaction.
                    nodDict.UpgradeOpen();
                    DBDictionary themeDictionary = new DBDictionary();
                    nodDict.SetAt(CTDthemeDictionary, themeDictionary);
                    tr.AddNewlyCreatedDBObject(themeDictionary, true);
                }

                tr.Commit();
            }
        }


        /// <summary>
        /// Builds a ThemeEntry for each sub-dictionary of the root theme dictionary by reading the
        /// Details Xrecord from that sub-dictionary's extension dictionary, then sorts the result
        /// by name. It reads positions 0 to 26, so it expects the 27-value layout written by
        /// SaveTheme and RenameTheme; records of exactly 26 values are skipped.
        /// </summary>
        public List<ThemeEntry> GetThemes()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            List<ThemeEntry> themes2 = new List<ThemeEntry>();
            string errorTheme = "INVALIDINVALIDINVALID";  // Protection for issue where themeID dictionary does not have a detail extension entry

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Open the Named objects dictionary
                DBDictionary thisDbd = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary CYVOTORThemeManagerDictionary = (DBDictionary)tr.GetObject(thisDbd.GetAt(CTDthemeDictionary), OpenMode.ForRead);

                //for each item in CYVOTORThemeManagerDictionary find the extension dictionary
                foreach (DBDictionaryEntry entry in CYVOTORThemeManagerDictionary)
                {
                    // The dictionary key is the theme id generated by SaveTheme; the name comes
                    // only from the Details record.
                    string themeId = entry.Key;
                    errorTheme = "INVALIDINVALIDINVALID";
                    ThemeEntry theme = new ThemeEntry();
                    // Each value is a theme sub-dictionary; one without an extension dictionary or
                    // without a Details entry makes the GetObject or GetAt calls that follow
                    // throw, which ends the whole load.
                    DBDictionary themeData = (DBDictionary)tr.GetObject(entry.Value, OpenMode.ForRead);
                    ObjectId themeDescriptionId = themeData.ExtensionDictionary;
                    DBDictionary themeDescription = (DBDictionary)tr.GetObject(themeDescriptionId, OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(themeDescription.GetAt("Details"), OpenMode.ForRead);
                    ResultBuffer buffer = xRec.Data;
                    TypedValue[] typeValues = buffer.AsArray();
                    // A 26-value record is one boolean short of the current format, so position 26
                    // would not exist; such themes are left out of the list rather than read.
                    if (typeValues.Length == 26)   // Setting values containing 26 typedvalues are ignored as valid themes
                    {
                        continue;
                    }
                    theme.ThemeId = themeId;
                    // Position 1 always holds the literal text "ThemeDescription" written by
                    // SaveTheme and RenameTheme.
                    theme.ThemeName = typeValues[0].Value.ToString();
                    theme.ThemeDescription = typeValues[1].Value.ToString();
                    // The booleans were stored with group code 290; Convert.ToBoolean turns each
                    // stored value back into a bool, in the same order as the Details array in
                    // SaveTheme.
                    theme.SettingViewports = Convert.ToBoolean(typeValues[2].Value);
                    theme.SettingLayers = Convert.ToBoolean(typeValues[3].Value);
                    theme.SettingLabels = Convert.ToBoolean(typeValues[4].Value);
                    theme.SettingTables = Convert.ToBoolean(typeValues[5].Value);
                    theme.SettingStyles = Convert.ToBoolean(typeValues[6].Value);
                    theme.SettingRebuildState = Convert.ToBoolean(typeValues[7].Value);
                    theme.SettingAlignments = Convert.ToBoolean(typeValues[8].Value);
                    theme.SettingAssemblies = Convert.ToBoolean(typeValues[9].Value);
                    theme.SettingSurfaces = Convert.ToBoolean(typeValues[10].Value);
                    theme.SettingCogoPoints = Convert.ToBoolean(typeValues[11].Value);
                    theme.SettingCogoPointGroups = Convert.ToBoolean(typeValues[12].Value);
                    theme.SettingFeatureLines = Convert.ToBoolean(typeValues[13].Value);
                    theme.SettingParcels = Convert.ToBoolean(typeValues[14].Value);
                    theme.SettingSampleLines = Convert.ToBoolean(typeValues[15].Value);
                    theme.SettingCorridors = Convert.ToBoolean(typeValues[16].Value);
                    theme.SettingIntersections = Convert.ToBoolean(typeValues[17].Value);
                    theme.SettingProfileViews = Convert.ToBoolean(typeValues[18].Value);
                    // Position 19 fills SettingProjections, which SetSettingsFromTheme does not
                    // copy back into the Save flags.
                    theme.SettingProjections = Convert.ToBoolean(typeValues[19].Value);
                    theme.SettingProfiles = Convert.ToBoolean(typeValues[20].Value);
                    theme.SettingSectionViews = Convert.ToBoolean(typeValues[21].Value);
                    theme.SettingSections = Convert.ToBoolean(typeValues[22].Value);
                    theme.SettingPipes = Convert.ToBoolean(typeValues[23].Value);
                    theme.SettingStructures = Convert.ToBoolean(typeValues[24].Value);
                    theme.SettingGradings = Convert.ToBoolean(typeValues[25].Value);
                    // Position 26 holds the ACAD objects flag, the last value of a 27-value
                    // record.
                    theme.SettingAcadObjects = Convert.ToBoolean(typeValues[26].Value);
                    themes2.Add(theme);

                    if (errorTheme != "INVALIDINVALIDINVALID")
                    {
                        themes2.Add(new ThemeEntry { ThemeId = themeId, ThemeName = errorTheme, ThemeDescription = "TODO" });
                    }


                }

            }
            // string.Compare uses the current culture; example: themes named "Site" and "Design"
            // come back as "Design", "Site", which is why Themes[0] is the alphabetically first
            // theme when RefreshPalette or DeleteTheme picks a default.
            themes2.Sort((x, y) => string.Compare(x.ThemeName, y.ThemeName));
            return themes2;
        }


        /// <summary>
        /// Returns the id of the first loaded theme whose name matches exactly, or null when none
        /// matches; SaveTheme treats null as a request to create a new theme. It reads the themes
        /// field, so it sees the list as of the last RefreshPalette.
        /// </summary>
        public string GetThemeID(string themeName)
        {
            foreach (ThemeEntry theme in themes)
            {
                if (theme.ThemeName == themeName)
                {
                    return theme.ThemeId;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the loaded entry with this exact name, or null; used to restore the selection
        /// after the list is rebuilt and to select a theme just saved.
        /// </summary>
        public ThemeEntry GetThemeEntryFromName(string themeName)
        {
            foreach (ThemeEntry theme in Themes)
            {
                if (theme.ThemeName == themeName)
                {
                    return theme;
                }
            }
            return null;
        }


        /// <summary>
        /// Reads one object's record for the given theme into an ObjectTheme, following the
        /// eight-position layout written by SaveThemeToObject: style handle, layer handle, ACI
        /// flag, color, layer off, layer frozen, auto rebuild and code set handle. An object
        /// without an extension dictionary or without this record yields an empty ObjectTheme.
        /// </summary>
        public ObjectTheme GetThemeStyle(Transaction tr, string SelectedThemeID, ObjectId objectId)
        {

            //get extension dictionary of the object entity
            DBObject entity = tr.GetObject(objectId, OpenMode.ForRead);
            ObjectId extensionDictionaryId = entity.ExtensionDictionary;
            ObjectTheme objectTheme = new ObjectTheme();
            if (extensionDictionaryId == ObjectId.Null) //Extension dictionary does not exist for object, no theme
            {
                return new ObjectTheme();     // No extension dictionary object ID 
            }
            DBDictionary extensionDictionary = (DBDictionary)tr.GetObject(extensionDictionaryId, OpenMode.ForRead);
            // The key has to be built exactly as in SaveThemeToObject and DeleteThemeStyle: root
            // name, underscore, theme id.
            string themeName = CTDthemeDictionary + "_" + SelectedThemeID;

            if (extensionDictionary.Contains(themeName))
            {
                Xrecord xRec = (Xrecord)tr.GetObject(extensionDictionary.GetAt(themeName), OpenMode.ForRead);
                ResultBuffer buffer = xRec.Data;
                TypedValue[] typeValues = buffer.AsArray();
                // Only a completely empty buffer is treated as no data; the reads below go
                // straight to positions 0 to 7.
                if (typeValues.Length == 0) // No values, return empty theme object
                {
                    return new ObjectTheme();
                }

                // Try for style
                objectTheme.StyleHandle = typeValues[0].Value.ToString();

                // Try for layer
                objectTheme.LayerHandle = typeValues[1].Value.ToString();

                // Try for layer color
                objectTheme.LayerColor = new Autodesk.AutoCAD.Colors.Color();
                // The ACI flag was stored as a 16-bit integer 0 or 1 under group code 1070;
                // Convert.ToBoolean turns 1 into true and 0 into false.
                bool isByAci = Convert.ToBoolean(typeValues[2].Value);
                if (isByAci == true)
                {
                    // Example: a stored "7" becomes the Int16 value 7 and the color ACI 7.
                    objectTheme.LayerColor = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, Convert.ToInt16(typeValues[3].Value));
                }
                else
                {
                    // In RGB mode position 3 holds "red,green,blue"; example: "255,128,0" splits
                    // into three parts converted to bytes 255, 128 and 0, and a part above 255
                    // makes Convert.ToByte throw.
                    string[] RGB = typeValues[3].Value.ToString().Split(',');
                    objectTheme.LayerColor = Autodesk.AutoCAD.Colors.Color.FromRgb(Convert.ToByte(RGB[0]), Convert.ToByte(RGB[1]), Convert.ToByte(RGB[2]));
                }

                // Try for layer off info
                objectTheme.LayerOff = Convert.ToBoolean(typeValues[4].Value);

                // Try for layer frozen info
                objectTheme.LayerFrozen = Convert.ToBoolean(typeValues[5].Value);

                // Try for rebuild info
                objectTheme.AutoRebuild = Convert.ToBoolean(typeValues[6].Value);

                // Try for codeset style Id
                objectTheme.CodeSetHandle = typeValues[7].Value?.ToString();

                // The code set value above is read with ?., so a null value in position 7 gives a
                // null CodeSetHandle instead of an exception.
                return objectTheme;
            }
            return new ObjectTheme();     //We do not have this theme, return empty theme object
        }

        public RelayCommand NewThemeCancelCommand
        {
            get
            {
                return new RelayCommand(NewThemeCancel);
            }
        }


        public void NewThemeCancel()
        {
            // Only changes the status text; CreateNewTheme keeps its current value.
            StatusMessage = "No theme created...";
        }


        public RelayCommand NewThemeClickCommand
        {
            get
            {
                return new RelayCommand(NewThemeClick);
            }
        }


        /// <summary>
        /// Only prepares a new theme: the prompt is shown and CreateNewTheme makes the next
        /// SaveTheme take its name from NewThemeName.
        /// </summary>
        public void NewThemeClick()
        {
            StatusMessage = "Type Name for New Theme and press confirm...";
            CreateNewTheme = true;

        }


        public RelayCommand NewThemeCommand
        {
            get
            {
                return new RelayCommand(NewTheme);
            }
        }


        /// <summary>
        /// NewTheme and SaveTheme run the same code; whether a theme is created or updated depends
        /// on CreateNewTheme and the name lookup, not on which command was used.
        /// </summary>
        public void NewTheme()
        {

            SaveTheme();

        }


        public RelayCommand SaveThemeCommand
        {
            get
            {
                return new RelayCommand(SaveTheme);
            }
        }


        /// <summary>
        /// Creates or updates a theme from the current drawing: it resolves the name to an id,
        /// creates the theme sub-dictionary when the id is unknown, rewrites its Details record
        /// with the current Save flags and records the current style and layer state of each
        /// enabled object. All writes share one locked transaction; afterwards the palette reloads
        /// and the saved theme is selected, which copies the just-saved flags back into the Save
        /// flags.
        /// </summary>
        public void SaveTheme()
        {
            string themeName;
            // Example: after NewThemeClick with NewThemeName "Plan", the name is "Plan"; otherwise
            // the selected theme is rewritten under its own name.
            if (CreateNewTheme == true)
            {
                themeName = NewThemeName;
            }
            else
            {
                themeName = SelectedTheme?.ThemeName;
            }
            // Only null stops the save; with no selection and CreateNewTheme off, this is where
            // the command ends.
            if (themeName == null)
            {
                StatusMessage = "Theme Name can not be blank";
                return;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // The name lookup decides between create and update, so a new theme given the name of
            // an existing one updates that theme instead of adding a second.
            string themeID = GetThemeID(themeName);

            string themeIDstring = null;
            // Fresh lists mean the records capture the drawing as it is at this moment, including
            // objects added since the last save.
            RefreshObjectList();

            DocumentLock acLckDoc = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Open the Named objects dictionary
                DBDictionary thisDbd = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary CYVOTORThemeManagerDictionary = (DBDictionary)tr.GetObject(thisDbd.GetAt(CTDthemeDictionary), OpenMode.ForRead);

                // If theme does not exist - create it
                DBDictionary themeDictionary = null;
                // A new id is built from a random GUID: its 16 bytes encode to 24 Base64
                // characters ending in "==", and removing '/', '+' and '=' leaves at most 22
                // letters and digits, so the id is "T" followed by up to 22 characters.
                if (themeID == null)
                {
                    Guid themeGuid = System.Guid.NewGuid();
                    string base64 = Convert.ToBase64String(themeGuid.ToByteArray());
                    string base64NoSpecialChars = Regex.Replace(base64, "[/+=]", ""); // Removes /, +, and =  
                    themeIDstring = "T" + base64NoSpecialChars;
                    themeDictionary = new DBDictionary();
                    // The root dictionary was opened for read and must be upgraded before SetAt
                    // can add the new entry.
                    CYVOTORThemeManagerDictionary.UpgradeOpen();
                    CYVOTORThemeManagerDictionary.SetAt(themeIDstring, themeDictionary);
                    tr.AddNewlyCreatedDBObject(themeDictionary, true);
                    // The extension dictionary is created only after the new sub-dictionary has
                    // been added to the root dictionary and registered with the transaction; it
                    // will hold the Details record written below.
                    themeDictionary.UpgradeOpen();
                    themeDictionary.CreateExtensionDictionary();
                }
                else
                {
                    // if theme already exists, save the themeIDstring and read the theme dictionary.
                    themeIDstring = themeID;
                    // A linear search over the root dictionary's entries; themeDictionary stays
                    // null if the id taken from the loaded list is no longer in the drawing.
                    foreach (DBDictionaryEntry entry in CYVOTORThemeManagerDictionary)
                    {
                        if (entry.Key == themeID)
                        {
                            themeDictionary = (DBDictionary)tr.GetObject(entry.Value, OpenMode.ForWrite);
                            break;
                        }
                    }
                }
                // If we cannot find the theme dictionary - error message and stop 
                if (themeDictionary == null)
                {
                    // Returning here leaves the transaction uncommitted, so nothing of this save
                    // is written to the drawing.
                    StatusMessage = "Theme not found, ERROR";
                    return;
                }

                // Now we have the theme dictionary - get extension and save options
                ObjectId themeDescriptionId = themeDictionary.ExtensionDictionary;
                // Opened for read and upgraded in the next step, because SetAt needs write access.
                DBDictionary themeDescriptionDictionary = (DBDictionary)tr.GetObject(themeDescriptionId, OpenMode.ForRead);
                themeDescriptionDictionary.UpgradeOpen();

                Xrecord xRec = new Xrecord();

                // Same 27-value layout as in RenameTheme and as read back by GetThemes; the
                // property getters used here return the same values as the fields RenameTheme
                // reads.
                TypedValue[] data = new TypedValue[]
               {
                    new TypedValue((int)1000, themeName),
                    new TypedValue((int)1000, "ThemeDescription"),
                    new TypedValue((int)290, SaveViewports),
                    new TypedValue((int)290, SaveLayers),
                    new TypedValue((int)290, SaveLabels),
                    new TypedValue((int)290, SaveTables),
                    new TypedValue((int)290, SaveStyles),
                    new TypedValue((int)290, SaveRebuildState),
                    new TypedValue((int)290, SaveAlignments),
                    new TypedValue((int)290, SaveAssemblies),
                    new TypedValue((int)290, SaveSurfaces),
                    new TypedValue((int)290, SaveCogoPoints),
                    new TypedValue((int)290, SaveCogoPointGroups),
                    new TypedValue((int)290, SaveFeatureLines),
                    new TypedValue((int)290, SaveParcels),
                    new TypedValue((int)290, SaveSampleLines),
                    new TypedValue((int)290, SaveCorridors),
                    new TypedValue((int)290, SaveIntersections),
                    new TypedValue((int)290, SaveProfilesViews),
                    new TypedValue((int)290, SaveProjections),
                    new TypedValue((int)290, SaveProfiles),
                    new TypedValue((int)290, SaveSectionsViews),
                    new TypedValue((int)290, SaveSections),
                    new TypedValue((int)290, SavePipes),
                    new TypedValue((int)290, SaveStructures),
                    new TypedValue((int)290, SaveGradings),
                    new TypedValue((int)290, saveAcadObjects)
               };
                ResultBuffer buffer = new ResultBuffer(data);
                xRec.Data = buffer;
                themeDescriptionDictionary.SetAt("Details", xRec);
                tr.AddNewlyCreatedDBObject(xRec, true);
                // Per-object records are written in the same transaction after the Details record,
                // so the theme entry and its object records are committed together.
                SaveThemeToAllObjects(tr, themeIDstring);
                tr.Commit();
            }
            acLckDoc.Dispose();
            // RefreshPalette reloads the list, so GetThemeEntryFromName below finds the theme,
            // including one created in this call.
            RefreshPalette();

            // CreateNewTheme is cleared only after a save that reached this point, so the palette
            // stays in new-theme mode after an early return.
            if (CreateNewTheme == true)
            {
                StatusMessage = "Theme " + themeName + " has been saved";
                CreateNewTheme = false;
                // Assigning SelectedTheme runs SetSettingsFromTheme, which reloads the flags just
                // written, so the checkboxes keep their values.
                SelectedTheme = GetThemeEntryFromName(themeName);
            }
            else
            {
                StatusMessage = "Theme " + themeName + " has been updated";
                SelectedTheme = GetThemeEntryFromName(themeName);
            }
        }


        /// <summary>
        /// Builds one ObjectTheme per object in each enabled category from its snapshot and hands
        /// it to SaveThemeToObject; categories switched off keep any record already stored for this
        /// theme. Handles are turned into hexadecimal text with ToString, the form that the base-16
        /// parsing in the validators expects.
        /// </summary>
        public void SaveThemeToAllObjects(Transaction tr, string themeID)
        {
            if (SaveAlignments == true)
            {
                foreach (AlignmentStatic alignment in Alignments)
                {
                    // AutoRebuild is stored as false here; only surfaces and corridors store their
                    // real value, and only those two read it back during apply.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = alignment.StyleHandle.ToString(), LayerHandle = alignment.LayerHandle.ToString(), LayerColor = alignment.LayerColor, LayerOff = alignment.LayerOff, LayerFrozen = alignment.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, alignment.ObjectId, objectTheme);
                }
            }

            if (SaveAssemblies == true)
            {
                foreach (AssemblyStatic assembly in Assemblies)
                {
                    // Assemblies and corridors put their code set handle into the CodeSetHandle
                    // slot, which ApplyThemeToAllObjects assigns as CodeSetStyleId.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = assembly.StyleHandle.ToString(), LayerHandle = assembly.LayerHandle.ToString(), LayerColor = assembly.LayerColor, LayerOff = assembly.LayerOff, LayerFrozen = assembly.LayerFrozen, AutoRebuild = false, CodeSetHandle = assembly.CodeSetHandle };
                    SaveThemeToObject(tr, themeID, assembly.ObjectId, objectTheme);
                }
            }

            if (SaveSurfaces == true)
            {
                foreach (SurfaceStatic surface in Surfaces)
                {
                    // Surfaces keep their snapshot's AutoRebuild value so that apply can restore
                    // it when rebuild state is enabled.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = surface.StyleHandle.ToString(), LayerHandle = surface.LayerHandle.ToString(), LayerColor = surface.LayerColor, LayerOff = surface.LayerOff, LayerFrozen = surface.LayerFrozen, AutoRebuild = surface.AutoRebuild };
                    SaveThemeToObject(tr, themeID, surface.ObjectId, objectTheme);
                }
            }

            if (SaveCogoPoints == true)
            {
                foreach (CogoPointStatic point in CogoPoints)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = point.StyleHandle.ToString(), LayerHandle = point.LayerHandle.ToString(), LayerColor = point.LayerColor, LayerOff = point.LayerOff, LayerFrozen = point.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, point.ObjectId, objectTheme);
                }
            }

            if (SaveCogoPointGroups == true)
            {
                foreach (CogoPointGroupStatic pointGroup in CogoPointGroups)
                {
                    // Point groups reuse the CodeSetHandle slot for their point label style
                    // handle, which apply assigns as PointLabelStyleId.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = pointGroup.StyleHandle.ToString(), LayerHandle = pointGroup.LayerHandle.ToString(), LayerColor = pointGroup.LayerColor, LayerOff = pointGroup.LayerOff, LayerFrozen = pointGroup.LayerFrozen, AutoRebuild = false, CodeSetHandle = pointGroup.LabelStyleHandle.ToString() };
                    SaveThemeToObject(tr, themeID, pointGroup.ObjectId, objectTheme);
                }
            }
            if (SaveFeatureLines == true)
            {
                foreach (FeatureLineStatic featureLine in FeatureLines)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = featureLine.StyleHandle.ToString(), LayerHandle = featureLine.LayerHandle.ToString(), LayerColor = featureLine.LayerColor, LayerOff = featureLine.LayerOff, LayerFrozen = featureLine.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, featureLine.ObjectId, objectTheme);
                }
            }
            if (SaveParcels == true)
            {
                foreach (ParcelStatic parcel in Parcels)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = parcel.StyleHandle.ToString(), LayerHandle = parcel.LayerHandle.ToString(), LayerColor = parcel.LayerColor, LayerOff = parcel.LayerOff, LayerFrozen = parcel.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, parcel.ObjectId, objectTheme);
                }
            }
            if (SaveSampleLines == true)
            {
                foreach (SampleLineStatic sampleLine in SampleLines)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = sampleLine.StyleHandle.ToString(), LayerHandle = sampleLine.LayerHandle.ToString(), LayerColor = sampleLine.LayerColor, LayerOff = sampleLine.LayerOff, LayerFrozen = sampleLine.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, sampleLine.ObjectId, objectTheme);
                }
            }
            if (SaveCorridors == true)
            {
                foreach (CorridorStatic corridor in Corridors)
                {
                    // Corridors store both their AutoRebuild value and their code set handle.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = corridor.StyleHandle.ToString(), LayerHandle = corridor.LayerHandle.ToString(), LayerColor = corridor.LayerColor, LayerOff = corridor.LayerOff, LayerFrozen = corridor.LayerFrozen, AutoRebuild = corridor.AutoRebuild, CodeSetHandle = corridor.CodeSetHandle };
                    SaveThemeToObject(tr, themeID, corridor.ObjectId, objectTheme);
                }
            }
            if (SaveIntersections == true)
            {
                foreach (IntersectionStatic intersection in Intersections)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = intersection.StyleHandle.ToString(), LayerHandle = intersection.LayerHandle.ToString(), LayerColor = intersection.LayerColor, LayerOff = intersection.LayerOff, LayerFrozen = intersection.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, intersection.ObjectId, objectTheme);
                }
            }

            // PROFILE AND SECTION "VIEWS"

            if (SaveProfilesViews == true)
            {
                foreach (ProfileViewStatic profileView in ProfileViews)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = profileView.StyleHandle.ToString(), LayerHandle = profileView.LayerHandle.ToString(), LayerColor = profileView.LayerColor, LayerOff = profileView.LayerOff, LayerFrozen = profileView.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, profileView.ObjectId, objectTheme);
                }
            }
            if (SaveProfiles == true)
            {
                foreach (ProfileStatic profile in Profiles)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = profile.StyleHandle.ToString(), LayerHandle = profile.LayerHandle.ToString(), LayerColor = profile.LayerColor, LayerOff = profile.LayerOff, LayerFrozen = profile.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, profile.ObjectId, objectTheme);
                }
            }


            if (SaveSectionsViews == true)
            {
                foreach (SectionViewStatic sectionView in SectionViews)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = sectionView.StyleHandle.ToString(), LayerHandle = sectionView.LayerHandle.ToString(), LayerColor = sectionView.LayerColor, LayerOff = sectionView.LayerOff, LayerFrozen = sectionView.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, sectionView.ObjectId, objectTheme);
                }
            }
            if (SaveSections == true)
            {
                foreach (SectionStatic section in Sections)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = section.StyleHandle.ToString(), LayerHandle = section.LayerHandle.ToString(), LayerColor = section.LayerColor, LayerOff = section.LayerOff, LayerFrozen = section.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, section.ObjectId, objectTheme);
                }
            }
            // PIPES AND STRUCTURES
            if (SavePipes == true)
            {
                foreach (PipeStatic pipe in Pipes)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = pipe.StyleHandle.ToString(), LayerHandle = pipe.LayerHandle.ToString(), LayerColor = pipe.LayerColor, LayerOff = pipe.LayerOff, LayerFrozen = pipe.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, pipe.ObjectId, objectTheme);
                }
            }
            if (SaveStructures == true)
            {
                foreach (StructureStatic structure in Structures)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = structure.StyleHandle.ToString(), LayerHandle = structure.LayerHandle.ToString(), LayerColor = structure.LayerColor, LayerOff = structure.LayerOff, LayerFrozen = structure.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, structure.ObjectId, objectTheme);
                }
            }
            if (SaveLabels == true)
            {
                foreach (C3DObjectStatic label in Labels)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = label.StyleHandle.ToString(), LayerHandle = label.LayerHandle.ToString(), LayerColor = label.LayerColor, LayerOff = label.LayerOff, LayerFrozen = label.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, label.ObjectId, objectTheme);
                }
                foreach (SurfaceContourLabelGroupStatic surfaceLabel in LabelsSurfaceContours)
                {
                    // The minor contour label style goes into StyleHandle and the major one into
                    // CodeSetHandle; the apply branch for contour label groups reads them the same
                    // way.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = surfaceLabel.MinorContourStyleHandle.ToString(), LayerHandle = surfaceLabel.LayerHandle.ToString(), LayerColor = surfaceLabel.LayerColor, LayerOff = surfaceLabel.LayerOff, LayerFrozen = surfaceLabel.LayerFrozen, AutoRebuild = false, CodeSetHandle = surfaceLabel.MajorContourStyleHandle.ToString() };
                    SaveThemeToObject(tr, themeID, surfaceLabel.ObjectId, objectTheme);
                }
            }
            if (SaveTables == true)
            {
                foreach (C3DObjectStatic table in Tables)
                {
                    // Legend tables and point tables store their style and layer like the other
                    // categories; apply handles them under SaveTables.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = table.StyleHandle.ToString(), LayerHandle = table.LayerHandle.ToString(), LayerColor = table.LayerColor, LayerOff = table.LayerOff, LayerFrozen = table.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, table.ObjectId, objectTheme);
                }
                foreach (CogoPointTableStatic table in TablesCogoPoint)
                {
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = table.StyleHandle.ToString(), LayerHandle = table.LayerHandle.ToString(), LayerColor = table.LayerColor, LayerOff = table.LayerOff, LayerFrozen = table.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, table.ObjectId, objectTheme);
                }
            }
            // Non C3D Objects only layer
            if (SaveAcadObjects == true)
            {
                foreach (ACADobjectStatic acadObject in AcadObjects)
                {
                    // A null StyleHandle is written as the text "NONE" by SaveThemeToObject, so
                    // these records still have all eight positions.
                    ObjectTheme objectTheme = new ObjectTheme { StyleHandle = null, LayerHandle = acadObject.LayerHandle.ToString(), LayerColor = acadObject.LayerColor, LayerOff = acadObject.LayerOff, LayerFrozen = acadObject.LayerFrozen, AutoRebuild = false };
                    SaveThemeToObject(tr, themeID, acadObject.ObjectId, objectTheme);
                }
            }

        }


        /// <summary>
        /// Writes one object's record for a theme into its extension dictionary, creating the
        /// dictionary and the record when missing and replacing the record's data otherwise. The
        /// eight positions must match GetThemeStyle: 0 style handle, 1 layer handle, 2 ACI flag, 3
        /// ACI index or RGB text, 4 layer off, 5 layer frozen, 6 auto rebuild, 7 code set handle.
        /// </summary>
        public void SaveThemeToObject(Transaction tr, string themeID, ObjectId objectId, ObjectTheme objectTheme)
        {

            //get extension dictionary of the object entity
            DBObject entity = tr.GetObject(objectId, OpenMode.ForRead);
            ObjectId extensionDictionaryId = entity.ExtensionDictionary;
            if (extensionDictionaryId == ObjectId.Null) // If extension dictionary does not exist - create it
            {
                // The object is upgraded to write only when it needs a new extension dictionary;
                // otherwise it stays open for read.
                entity.UpgradeOpen();
                entity.CreateExtensionDictionary();
                extensionDictionaryId = entity.ExtensionDictionary;
            }
            DBDictionary extensionDictionary = (DBDictionary)tr.GetObject(extensionDictionaryId, OpenMode.ForRead);
            // Because the key includes the theme id, one object can carry records for several
            // themes side by side.
            string applicationID = CTDthemeDictionary + "_" + themeID;
            if (!extensionDictionary.Contains(applicationID))       // If do not have theme then create one
            {
                extensionDictionary.UpgradeOpen();
                Xrecord xRec = new Xrecord();

                // The array starts with placeholder values of the right group codes, and every
                // slot is then overwritten below.
                TypedValue[] data = new TypedValue[] { new TypedValue((int)1000, ""), new TypedValue((int)1000, ""), new TypedValue((int)1070, false), new TypedValue((int)1000, ""), new TypedValue((int)1070, false), new TypedValue((int)1070, false), new TypedValue((int)1070, false), new TypedValue((int)1005, "") };
                // A null handle is stored as "NONE" so position 0 always holds a string.
                if (objectTheme.StyleHandle != null)
                {
                    data[0] = new TypedValue((int)1000, objectTheme.StyleHandle.ToString());
                }
                else
                {
                    data[0] = new TypedValue((int)1000, "NONE");
                }

                if (objectTheme.LayerHandle != null)
                {
                    data[1] = new TypedValue((int)1000, objectTheme.LayerHandle.ToString());
                }
                else
                {
                    data[1] = new TypedValue((int)1000, "NONE");
                }

                if (objectTheme.LayerColor != null)
                {

                    // Convert.ToInt16 stores the ACI flag as 1 or 0 under group code 1070, which
                    // GetThemeStyle reads back with Convert.ToBoolean.
                    data[2] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerColor.IsByAci));
                    if (objectTheme.LayerColor.IsByAci == true)
                    {
                        data[3] = new TypedValue((int)1000, objectTheme.LayerColor.ColorIndex.ToString());
                    }
                    else
                    {
                        // Example: a true-color layer of red 255, green 128, blue 0 is stored as
                        // "255,128,0" with 0 in the ACI flag position, which GetThemeStyle splits
                        // back on the commas.
                        string colorRGB = objectTheme.LayerColor.Red.ToString() + "," + objectTheme.LayerColor.Green + "," + objectTheme.LayerColor.Blue.ToString();
                        data[3] = new TypedValue((int)1000, colorRGB);
                    }
                }
                else  // Default to ACI color 7
                {
                    // Without a captured color, ACI 7 is recorded so apply still has a color to
                    // set on the layer.
                    data[2] = new TypedValue((int)1070, Convert.ToInt16(true));
                    data[3] = new TypedValue((int)1000, "7");
                }

                data[4] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerOff));  // false = ON (visible) = default

                data[5] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerFrozen));  // false = THAW (unfrozen) = default

                data[6] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.AutoRebuild));  // for corridors and surfaces

                // The code set handle is stored under group code 1005, unlike the other string
                // slots, and may be null for categories that never set it.
                data[7] = new TypedValue((int)1005, objectTheme.CodeSetHandle);


                ResultBuffer buffer = new ResultBuffer(data);
                xRec.Data = buffer;
                extensionDictionary.SetAt(applicationID, xRec);
                tr.AddNewlyCreatedDBObject(xRec, true);
            }
            else       // If we do have theme - edit it
            {
                // When the record exists it is opened for write and its data replaced, keeping the
                // same Xrecord under the same key.
                Xrecord xRec = (Xrecord)tr.GetObject(extensionDictionary.GetAt(applicationID), OpenMode.ForWrite);
                TypedValue[] data = new TypedValue[] { new TypedValue((int)1000, ""), new TypedValue((int)1000, ""), new TypedValue((int)1070, false), new TypedValue((int)1000, ""), new TypedValue((int)1070, false), new TypedValue((int)1070, false), new TypedValue((int)1070, false), new TypedValue((int)1005, "") };
                if (objectTheme.StyleHandle != null)
                {
                    data[0] = new TypedValue((int)1000, objectTheme.StyleHandle.ToString());
                }
                else
                {
                    data[0] = new TypedValue((int)1000, "NONE");
                }

                if (objectTheme.LayerHandle != null)
                {
                    data[1] = new TypedValue((int)1000, objectTheme.LayerHandle.ToString());
                }
                else
                {
                    data[1] = new TypedValue((int)1000, "NONE");
                }

                if (objectTheme.LayerColor != null)
                {

                    data[2] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerColor.IsByAci));
                    if (objectTheme.LayerColor.IsByAci == true)
                    {
                        data[3] = new TypedValue((int)1000, objectTheme.LayerColor.ColorIndex.ToString());
                    }
                    else
                    {
                        string colorRGB = objectTheme.LayerColor.Red.ToString() + "," + objectTheme.LayerColor.Green + "," + objectTheme.LayerColor.Blue.ToString();
                        data[3] = new TypedValue((int)1000, colorRGB);
                    }
                }
                else  // Default to ACI color 7
                {
                    data[2] = new TypedValue((int)1070, Convert.ToInt16(true));
                    data[3] = new TypedValue((int)1000, "7");
                }

                data[4] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerOff));  // false = ON (visible) = default

                data[5] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.LayerFrozen));  // false = THAW (unfrozen) = default

                data[6] = new TypedValue((int)1070, Convert.ToInt16(objectTheme.AutoRebuild));  // for corridors and surfaces

                data[7] = new TypedValue((int)1005, objectTheme.CodeSetHandle);

                // Assigning Data replaces the whole buffer, so values from an earlier save of this
                // theme do not survive in the record.
                ResultBuffer buffer = new ResultBuffer(data);
                xRec.Data = buffer;
            }
        }


        /// <summary>
        /// Sets a layer's color, off state and frozen state from a stored record; it is called once
        /// per themed object, so a shared layer is written many times in one apply.
        /// </summary>
        public void EditLayerProperties(Transaction tr, ObjectId layerId, Autodesk.AutoCAD.Colors.Color layerColor, bool layerOff, bool layerFrozen)
        {
            using (LayerTableRecord layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForWrite))
            {
                if (layer.IsLocked == false)   // Must be unlocked
                {
                    // The name test is exact and case-sensitive: only layers named exactly "0" or
                    // "defpoints" are skipped here.
                    if (layer.Name != "0" && layer.Name != "defpoints")         // Do not change those layers
                    {
                        layer.Color = layerColor;
                        layer.IsOff = layerOff;
                        layer.IsFrozen = layerFrozen;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards disposal to the base palette view model through the explicit IDisposable
        /// implementation.
        /// </summary>
        void IDisposable.Dispose() => base.Dispose();

    }
}
