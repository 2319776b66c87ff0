/*
 * Records and restores how objects in the active drawing look, as named themes kept inside the
 * drawing itself. Each theme is a dictionary under a fixed key in the named objects dictionary,
 * with a "Details" Xrecord of settings in its extension dictionary. Each object gets its own
 * Xrecord of style handle, layer handle, layer state and secondary handle, keyed by the theme id.
 * RefreshObjectList fills the object lists first. SaveTheme, ApplyTheme and DeleteTheme then lock
 * the document and do all their work in one transaction, and RefreshPalette reloads the theme list
 * and selects a theme again by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using System.Text.RegularExpressions;

namespace TordeLor.ThemeManager
{
    /// <summary>
    /// Palette view model for theme management. It holds three groups of bound state: the object
    /// lists built from the drawing, the theme entries with the current selection, and one checkbox
    /// flag for each object kind or aspect. Those flags decide what is written when saving and what
    /// is changed when applying.
    /// </summary>
    public class ThemeManagerViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Only the Viewports property reads or writes this field. No method in this class fills
        /// it.
        /// </summary>
        private ViewTableRecord viewports;
        /// <summary>
        /// Each object list holds one entry per object, as RefreshObjectList read it. An entry
        /// carries the ObjectId and also the style handle, layer handle, layer colour, off and
        /// frozen state taken when the list was built. Save, apply and delete all walk these lists,
        /// so an object added to the drawing after the last refresh is not touched.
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
        /// This list type is shared by labels and legend tables. Each list is cast to a different
        /// Civil type when it is applied: LabelBase for labels and LegendTable for tables.
        /// </summary>
        private List<C3DObjectStatic> labels;
        /// <summary>
        /// Contour label groups are kept apart from other labels because each one stores two
        /// styles, minor and major, in the style and secondary slots of its record.
        /// </summary>
        private List<SurfaceContourLabelGroupStatic> labelsSurfaceContours;
        private List<C3DObjectStatic> tables;
        /// <summary>
        /// Point tables are kept apart from other tables because they are opened as PointTable when
        /// a theme is applied.
        /// </summary>
        private List<CogoPointTableStatic> tablesCogoPoint;
        /// <summary>
        /// This list holds the drawing entities that are not Civil objects. Only their layer and
        /// the layer's properties take part in a theme.
        /// </summary>
        private List<ACADobjectStatic> acadObjects;

        /// <summary>
        /// The theme entries shown in the palette. GetThemes rebuilds them from the drawing each
        /// time, so the same theme gets a new entry object on every refresh.
        /// </summary>
        private ObservableCollection<ThemeEntry> themes;
        /// <summary>
        /// Only the ThemeNames setter assigns this field. No method in this class fills it.
        /// </summary>
        private ObservableCollection<string> themeNames;
        /// <summary>
        /// The current selection. Its setter also copies the theme's stored flags into the
        /// checkboxes.
        /// </summary>
        private ThemeEntry selectedTheme;
        /// <summary>
        /// SaveTheme reads this text when CreateNewTheme is true. RenameTheme uses RenameThemeName
        /// in the same way.
        /// </summary>
        private string newThemeName;
        private string renameThemeName;

        /// <summary>
        /// RefreshPalette sets this to true exactly when at least one theme was loaded.
        /// </summary>
        private bool themesExist;
        /// <summary>
        /// NewThemeClick sets this to true and SaveTheme clears it after a save. While it is true,
        /// SaveTheme takes the name from NewThemeName instead of from the selected theme.
        /// </summary>
        private bool createNewTheme;

        private string statusMessage = "Sets styles in drawings and choose options below before creating theme";

        /// <summary>
        /// RefreshPalette assigns this field. The other methods reopen the storage dictionary
        /// through the named objects dictionary and do not use it.
        /// </summary>
        private DBDictionary themeDictionary;
        /// <summary>
        /// This is the key of the storage dictionary in the named objects dictionary. It is also
        /// the prefix of each object's record key, which has the form prefix + "_" + theme id.
        /// </summary>
        readonly string CTDthemeDictionary = "CYVOTORThemeManager";

        /// <summary>
        /// One flag per object kind or aspect. SaveStyles, SaveLayers, SaveLabels, SaveTables and
        /// SaveRebuildState control what is written and applied across all kinds. SaveViewports,
        /// SaveProjections and SaveGradings are only stored in the Details record and restored from
        /// it; no object loop in this class reads them.
        /// </summary>
        private bool saveViewports;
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
        private bool saveProjections;
        private bool saveProfiles;
        private bool saveSectionsViews;
        private bool saveSections;
        private bool savePipes;
        private bool saveStructures;
        private bool saveStyles;
        private bool saveLayers;
        private bool saveLabels;
        private bool saveTables;
        private bool saveRebuildState;
        private bool saveGradings;
        private bool saveAcadObjects;

        public ThemeManagerViewModel()
        {
            // At construction nothing is selected yet, so the toggle runs. With SaveStyles
            // starting false, that turns the listed settings on.
            if (SelectedTheme != null)
            {
                SetSettingsFromTheme();
            }
            else
            {
                ToggleAllSaveSettings();
            }
        }

        public ViewTableRecord Viewports
        {
            get => viewports;
            set { viewports = value; OnPropertyChanged(nameof(Viewports)); }
        }

        /// <summary>
        /// Each list setter raises PropertyChanged only when the whole list is replaced.
        /// List&lt;T&gt; sends no change notification of its own, so the view sees new contents
        /// only because RefreshObjectList assigns a new list each time.
        /// </summary>
        public List<AlignmentStatic> Alignments 
        { 
            get => alignments; 
            set { alignments = value; OnPropertyChanged(nameof(Alignments)); } 
        }
        
        public List<AssemblyStatic> Assemblies 
        { 
            get => assemblies; 
            set { assemblies = value; OnPropertyChanged(nameof(Assemblies)); } 
        }

        public List<SurfaceStatic> Surfaces 
        { 
            get => surfaces; 
            set { surfaces = value; OnPropertyChanged(nameof(Surfaces)); } 
        }
        
        public List<CogoPointStatic> CogoPoints 
        { 
            get => cogoPoints; 
            set { cogoPoints = value; OnPropertyChanged(nameof(CogoPoints)); } 
        }

        public List<CogoPointGroupStatic> CogoPointGroups 
        { 
            get => cogoPointGroups; 
            set { cogoPointGroups = value; OnPropertyChanged(nameof(CogoPointGroups)); } 
        }
        
        public List<FeatureLineStatic> FeatureLines 
        { 
            get => featureLines; 
            set { featureLines = value; OnPropertyChanged(nameof(FeatureLines)); } 
        }
        
        public List<ParcelStatic> Parcels 
        { 
            get => parcels; 
            set { parcels = value; OnPropertyChanged(nameof(Parcels)); } 
        }
        
        public List<SampleLineStatic> SampleLines 
        { 
            get => sampleLines; 
            set { sampleLines = value; OnPropertyChanged(nameof(SampleLines)); } 
        }
        
        public List<CorridorStatic> Corridors 
        { 
            get => corridors; 
            set { corridors = value; OnPropertyChanged(nameof(Corridors)); } 
        }
        
        public List<IntersectionStatic> Intersections 
        { 
            get => intersections; 
            set { intersections = value; OnPropertyChanged(nameof(Intersections)); } 
        }
        
        public List<ProfileViewStatic> ProfileViews 
        { 
            get => profileViews; 
            set { profileViews = value; OnPropertyChanged(nameof(ProfileViews)); } 
        }
        
        public List<ProfileStatic> Profiles 
        { 
            get => profiles; 
            set { profiles = value; OnPropertyChanged(nameof(Profiles)); } 
        }
        
        public List<SectionViewStatic> SectionViews 
        { 
            get => sectionViews; 
            set { sectionViews = value; OnPropertyChanged(nameof(SectionViews)); } 
        }
        
        public List<SectionStatic> Sections 
        { 
            get => sections; 
            set { sections = value; OnPropertyChanged(nameof(Sections)); } 
        }
        
        public List<PipeStatic> Pipes 
        { 
            get => pipes; 
            set { pipes = value; OnPropertyChanged(nameof(Pipes)); } 
        }
        
        public List<StructureStatic> Structures 
        { 
            get => structures; 
            set { structures = value; OnPropertyChanged(nameof(Structures)); } 
        }
        
        public List<C3DObjectStatic> Labels 
        { 
            get => labels; 
            set { labels = value; OnPropertyChanged(nameof(Labels)); } 
        }

        public List<SurfaceContourLabelGroupStatic> LabelsSurfaceContours 
        { 
            get => labelsSurfaceContours; 
            set { labelsSurfaceContours = value; OnPropertyChanged(nameof(LabelsSurfaceContours)); } 
        }

        public List<C3DObjectStatic> Tables 
        { 
            get => tables; 
            set { tables = value; OnPropertyChanged(nameof(Tables)); } 
        }

        public List<CogoPointTableStatic> TablesCogoPoint 
        { 
            get => tablesCogoPoint; 
            set { tablesCogoPoint = value; OnPropertyChanged(nameof(TablesCogoPoint)); } 
        }

        public List<ACADobjectStatic> AcadObjects
        {
            get => acadObjects;
            set { acadObjects = value; OnPropertyChanged(nameof(AcadObjects)); }
        }

        /// <summary>
        /// The view is bound to this collection. RefreshPalette replaces it only when it is null or
        /// empty. Otherwise it clears and refills the same instance.
        /// </summary>
        public ObservableCollection<ThemeEntry> Themes
        {
            get => themes;
            set { themes = value; OnPropertyChanged(nameof(Themes)); }
        }
        /// <summary>
        /// The field is assigned before SetSettingsFromTheme runs, so the copy reads the new theme.
        /// Assigning null leaves the checkboxes as they were.
        /// </summary>
        public ThemeEntry SelectedTheme
        {
            get => selectedTheme;
            set 
            {
                selectedTheme = value;
                OnPropertyChanged(nameof(SelectedTheme));
                //Update checkbox states when theme selection changes
                SetSettingsFromTheme();
            }
        }
        public string NewThemeName
        {
            get => newThemeName;
            set { newThemeName = value; OnPropertyChanged(nameof(NewThemeName)); }
        }
        public ObservableCollection<string> ThemeNames
        {
            get => themeNames;
            set { themeNames = value; OnPropertyChanged(nameof(ThemeNames)); }
        }
        public string RenameThemeName 
        { 
            get => renameThemeName; 
            set { renameThemeName = value; OnPropertyChanged(nameof(RenameThemeName)); } 
        }
        public bool ThemesExist
        {
            get => themesExist;
            set { themesExist = value; OnPropertyChanged(nameof(ThemesExist)); }
        }
        /// <summary>
        /// Setting this flag changes only the state. SaveTheme reads it to choose between creating
        /// a theme and updating one.
        /// </summary>
        public bool CreateNewTheme
        {
            get => createNewTheme;
            set { createNewTheme = value; OnPropertyChanged(nameof(CreateNewTheme)); }
        }
        public string StatusMessage
        {
            get => statusMessage;
            set { statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }
        
        /// <summary>
        /// Changing a checkbox only changes the view model. The drawing is written only when
        /// SaveTheme or RenameTheme builds a Details record from these values.
        /// </summary>
        public bool SaveViewports 
        { 
            get => saveViewports; 
            set { saveViewports = value; OnPropertyChanged(nameof(SaveViewports)); } 
        }

        public bool SaveAlignments 
        { 
            get => saveAlignments; 
            set { saveAlignments = value; OnPropertyChanged(nameof(SaveAlignments)); } 
        }

        public bool SaveAssemblies 
        { 
            get => saveAssemblies; 
            set { saveAssemblies = value; OnPropertyChanged(nameof(SaveAssemblies)); } 
        }

        public bool SaveSurfaces 
        { 
            get => saveSurfaces; 
            set { saveSurfaces = value; OnPropertyChanged(nameof(SaveSurfaces)); } 
        }

        public bool SaveCogoPoints 
        { 
            get => saveCogoPoints; 
            set { saveCogoPoints = value; OnPropertyChanged(nameof(SaveCogoPoints)); } 
        }

        public bool SaveCogoPointGroups 
        { 
            get => saveCogoPointGroups; 
            set { saveCogoPointGroups = value; OnPropertyChanged(nameof(SaveCogoPointGroups)); } 
        }

        public bool SaveFeatureLines 
        { 
            get => saveFeatureLines; 
            set { saveFeatureLines = value; OnPropertyChanged(nameof(SaveFeatureLines)); } 
        }

        public bool SaveParcels 
        { 
            get => saveParcels; 
            set { saveParcels = value; OnPropertyChanged(nameof(SaveParcels)); } 
        }

        public bool SaveSampleLines 
        {
            get => saveSampleLines;
            set { saveSampleLines = value; OnPropertyChanged(nameof(SaveSampleLines)); }
        }

        public bool SaveCorridors 
        { 
            get => saveCorridors; 
            set { saveCorridors = value; OnPropertyChanged(nameof(SaveCorridors)); } 
        }

        public bool SaveIntersections 
        { 
            get => saveIntersections; 
            set { saveIntersections = value; OnPropertyChanged(nameof(SaveIntersections)); } 
        }

        public bool SaveProfilesViews 
        { 
            get => saveProfilesViews; 
            set { saveProfilesViews = value; OnPropertyChanged(nameof(SaveProfilesViews)); } 
        }

        public bool SaveProjections 
        { 
            get => saveProjections; 
            set { saveProjections = value; OnPropertyChanged(nameof(SaveProjections)); } 
        }

        public bool SaveProfiles 
        { 
            get => saveProfiles; 
            set { saveProfiles = value; OnPropertyChanged(nameof(SaveProfiles)); } 
        }

        public bool SaveSectionsViews 
        { 
            get => saveSectionsViews; 
            set { saveSectionsViews = value; OnPropertyChanged(nameof(SaveSectionsViews)); } 
        }
        
        public bool SaveSections 
        { 
            get => saveSections; 
            set { saveSections = value; OnPropertyChanged(nameof(SaveSections)); } 
        }

        public bool SavePipes 
        { 
            get => savePipes; 
            set { savePipes = value; OnPropertyChanged(nameof(SavePipes)); } 
        }

        public bool SaveStructures 
        { 
            get => saveStructures; 
            set { saveStructures = value; OnPropertyChanged(nameof(SaveStructures)); } 
        }

        /// <summary>
        /// SaveStyles is also the reference state for ToggleAllSaveSettings.
        /// ApplyThemeValidateStyleId checks it before it reads any stored style handle.
        /// </summary>
        public bool SaveStyles 
        { 
            get => saveStyles; 
            set { saveStyles = value; OnPropertyChanged(nameof(SaveStyles)); } 
        }

        /// <summary>
        /// When this is false, ApplyThemeValidateLayer returns Null for every object, so no object
        /// is moved to another layer and no layer is edited.
        /// </summary>
        public bool SaveLayers 
        { 
            get => saveLayers; 
            set { saveLayers = value; OnPropertyChanged(nameof(SaveLayers)); } 
        }

        public bool SaveLabels 
        { 
            get => saveLabels;
            set { saveLabels = value; OnPropertyChanged(nameof(SaveLabels)); } 
        }

        public bool SaveTables 
        { 
            get => saveTables; 
            set { saveTables = value; OnPropertyChanged(nameof(SaveTables)); } 
        }

        public bool SaveRebuildState 
        { 
            get => saveRebuildState; 
            set { saveRebuildState = value; OnPropertyChanged(nameof(SaveRebuildState)); } 
        }
        public bool SaveGradings 
        { 
            get => saveGradings; 
            set { saveGradings = value; OnPropertyChanged(nameof(SaveGradings)); } 
        }
        
        public bool SaveAcadObjects 
        { 
            get => saveAcadObjects; 
            set { saveAcadObjects = value; OnPropertyChanged(nameof(SaveAcadObjects)); } 
        }

        /// <summary>
        /// Reloads the themes from the drawing and keeps the selection by name where it can. The
        /// storage dictionary is looked up through C3Dxdata before GetThemes reads it. The
        /// ThemesExist flag is updated at the end.
        /// </summary>
        public override void RefreshPalette()
        {
            //Regenerate all tables in dictionary
            themeDictionary = C3Dxdata.GetXdataDictionary(this.CTDthemeDictionary, true);
            // On the first load, or when the list is empty, a new collection is built. The first
            // theme is selected, and GetThemes has already sorted the list by name.
            if(Themes == null || Themes.Count == 0)
            {
                Themes = new ObservableCollection<ThemeEntry>(this.GetThemes());
                if(Themes.Count > 0)
                {
                    //Set selected as first item
                    SelectedTheme = Themes[0];
                }
            }
            else
            {
                // The previous selection is remembered by name only, because the entry objects are
                // replaced by the reload.
                ThemeEntry tempTheme;
                if(SelectedTheme == null)
                {
                    // With nothing selected, the first theme's name is kept so that some theme
                    // stays selected after the reload.
                    tempTheme = Themes[0];
                }
                else
                {
                    tempTheme = SelectedTheme;
                }
                string tempThemeName = tempTheme.ThemeName;
                // Clearing and refilling keeps the same ObservableCollection instance that the
                // view is bound to.
                Themes.Clear();
                foreach(ThemeEntry theme in GetThemes())
                {
                    Themes.Add(theme);
                }
                // GetThemes builds new entry objects, so the previous selection is found again by
                // name. If that name no longer exists, the selection becomes null.
                SelectedTheme = GetThemeEntryFromName(tempThemeName);
            }

            // For example, if a delete leaves zero themes, ThemesExist becomes false.
            if(Themes.Count < 1)
            {
                ThemesExist = false;
            }
            else
            {
                ThemesExist = true;
            }
        }

        /// <summary>
        /// Replaces every object list with a fresh read of the drawing. It runs before the document
        /// is locked in ApplyTheme, DeleteTheme and SaveTheme, so those loops work on the objects
        /// present at that moment. The getters for alignments, surfaces and feature lines take a
        /// boolean argument; the others take none.
        /// </summary>
        private void RefreshObjectList()
        {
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
        /// Copies 24 stored settings from the selected theme into the matching checkboxes.
        /// SaveProjections is not set here and keeps its current value. Each assignment raises its
        /// own PropertyChanged, so the view updates checkbox by checkbox.
        /// </summary>
        public void SetSettingsFromTheme()
        {
            // With no selection, the current checkbox values are kept.
            if(SelectedTheme == null) { return; }
            this.SaveViewports = SelectedTheme.SettingViewports;
            this.SaveStyles = SelectedTheme.SettingStyles;
            this.SaveLayers = SelectedTheme.SettingLayers;
            this.SaveLabels = SelectedTheme.SettingLabels;
            this.SaveTables = SelectedTheme.SettingTables;
            this.SaveRebuildState = SelectedTheme.SettingRebuildState;
            this.SaveAlignments = SelectedTheme.SettingAlignments;
            this.SaveAssemblies = SelectedTheme.SettingAssemblies;
            this.SaveSurfaces = SelectedTheme.SettingSurfaces;
            this.SaveCogoPoints = SelectedTheme.SettingCogoPoints;
            this.SaveCogoPointGroups = SelectedTheme.SettingCogoPointGroups;
            this.SaveFeatureLines = SelectedTheme.SettingFeatureLines;
            this.SaveParcels = SelectedTheme.SettingParcels;
            this.SaveSampleLines = SelectedTheme.SettingSampleLines;
            this.SaveCorridors = SelectedTheme.SettingCorridors;
            this.SaveIntersections = SelectedTheme.SettingIntersections;
            this.SaveProfilesViews = SelectedTheme.SettingProfileViews;
            this.SaveProfiles = SelectedTheme.SettingProfiles;
            this.SaveSectionsViews = SelectedTheme.SettingSectionViews;
            this.SaveSections = SelectedTheme.SettingSections;
            this.SavePipes = SelectedTheme.SettingPipes;
            this.SaveStructures = SelectedTheme.SettingStructures;
            this.SaveGradings = SelectedTheme.SettingGradings;
            this.SaveAcadObjects = SelectedTheme.SettingAcadObjects;
        }

        /// <summary>
        /// The expression body builds a new RelayCommand each time the property is read. The
        /// command simply forwards to the method.
        /// </summary>
        public RelayCommand ToggleAllSaveSettingsCommand => new RelayCommand(this.ToggleAllSaveSettings);

        public void ToggleAllSaveSettings()
        {
            // All listed settings take the opposite of the current SaveStyles value, so mixed
            // states become uniform. SaveViewports, SaveTables, SaveProjections and SaveGradings
            // are not touched here.
            bool state = !SaveStyles;
            SaveStyles = state;
            SaveLayers = state;
            SaveLabels = state;
            SaveRebuildState = state;
            SaveAlignments = state;
            SaveAssemblies = state;
            SaveSurfaces = state;
            SaveCogoPoints = state;
            SaveCogoPointGroups = state;
            SaveFeatureLines = state;
            SaveParcels = state;
            SaveSampleLines = state;
            SaveCorridors = state;
            SaveIntersections = state;
            SaveProfilesViews = state;
            SaveProfiles = state;
            SaveSectionsViews = state;
            SaveSections = state;
            SavePipes = state;
            SaveStructures = state;
            SaveAcadObjects = state;
        }

        /// <summary>
        /// Only the status text changes. RenameThemeName keeps whatever was typed.
        /// </summary>
        public RelayCommand RenameThemeCancelCommand => new RelayCommand(this.RenameThemeCancel);
        
        public void RenameThemeCancel()
        {
            StatusMessage = "Theme rename cancelled";
        }

        /// <summary>
        /// Only the prompt text changes. The rename itself happens in RenameTheme.
        /// </summary>
        public RelayCommand RenameThemeClickCommand => new RelayCommand(this.RenameThemeClick);

        public void RenameThemeClick()
        {
            StatusMessage = "Choose a new name for the theme...";
        }

        public RelayCommand RenameThemeCommand => new RelayCommand(this.RenameTheme);

        /// <summary>
        /// Renames the selected theme by writing a new Details record under the same theme id. The
        /// per-object records are keyed by id, not by name, so they stay valid without change. It
        /// checks for a selection, a non-null name and a unique name, then writes and commits, then
        /// reloads the palette.
        /// </summary>
        public void RenameTheme()
        {
            if (SelectedTheme == null)
            {
                StatusMessage = "Theme does not exist yet, please save it first";
                return;
            }
            // Only null is rejected here; an empty name passes this check.
            if (RenameThemeName == null)
            {
                StatusMessage = "New Theme name can not be blank";
                return;
            }
            
            string themeName;
            string themeId;

            // Names must be unique, because themes are found again by name after a refresh.
            foreach(ThemeEntry theme in Themes)
            {
                // The == comparison is ordinal and case-sensitive. For example, "Road" and "road"
                // count as different names, and the rename is allowed.
                if(theme.ThemeName == RenameThemeName)
                {
                    //Theme name already exists, do not proceed
                    StatusMessage = "Theme name already exists, please choose another name";
                    return;
                }
            }

            //Create a new entry and delete the old theme
            themeName = SelectedTheme.ThemeName;
            // The id is the key inside the storage dictionary and the suffix of every object's
            // record key. It stays the same during a rename.
            themeId = SelectedTheme.ThemeId;

            // The palette runs outside a command, so the document is locked before the database is
            // written. The lock is released by Dispose on each path.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock acLckDoc = doc.LockDocument();
            
            // Every read and write for the rename uses this one transaction. If it is disposed
            // without a commit, nothing is written.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Get main dictionary
                DBDictionary lSt = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);                
                //Get CYVOTOR theme storage dictionary
                DBDictionary CTDdict = (DBDictionary)tr.GetObject(lSt.GetAt(CTDthemeDictionary), OpenMode.ForRead);

                //Get theme exists
                if (CTDdict.Contains(themeId))
                {
                    //Open theme
                    ObjectId themeDictId = CTDdict.GetAt(themeId);
                    // The theme dictionary is opened only to reach its extension dictionary. The
                    // dictionary itself is not changed.
                    DBDictionary themeDict = (DBDictionary)tr.GetObject(themeDictId, OpenMode.ForRead);
                    //Get theme extension
                    ObjectId themeDictExtensionId = themeDict.ExtensionDictionary;
                    DBDictionary themeDictExtension = (DBDictionary)tr.GetObject(themeDictExtensionId, OpenMode.ForRead);
                            
                    // The extension dictionary was opened for read and must be upgraded before
                    // Remove and SetAt can change it.
                    themeDictExtension.UpgradeOpen();
                    // The old Details record is removed before a new one is stored under the same
                    // key. Only the name text changes on rename; the theme id key and the
                    // per-object records stay as they are.
                    themeDictExtension.Remove("Details");
                            
                    //Add theme details xrecord to extension dictionary
                    Xrecord details = new Xrecord();
                    // This must write the same field order as SaveTheme. The name slot gets the
                    // new name and the flags come from the current checkbox values.
                    ResultBuffer buffer = new ResultBuffer(new TypedValue[] {
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, RenameThemeName),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ThemeDescription"),
                        new TypedValue((int)DxfCode.Bool, this.saveViewports),
                        new TypedValue((int)DxfCode.Bool, this.saveLayers),
                        new TypedValue((int)DxfCode.Bool, this.saveLabels),
                        new TypedValue((int)DxfCode.Bool, this.saveTables),
                        new TypedValue((int)DxfCode.Bool, this.saveStyles),
                        new TypedValue((int)DxfCode.Bool, this.saveRebuildState),
                        new TypedValue((int)DxfCode.Bool, this.saveAlignments),
                        new TypedValue((int)DxfCode.Bool, this.saveAssemblies),
                        new TypedValue((int)DxfCode.Bool, this.saveSurfaces),
                        new TypedValue((int)DxfCode.Bool, this.saveCogoPoints),
                        new TypedValue((int)DxfCode.Bool, this.saveCogoPointGroups),
                        new TypedValue((int)DxfCode.Bool, this.saveFeatureLines),
                        new TypedValue((int)DxfCode.Bool, this.saveParcels),
                        new TypedValue((int)DxfCode.Bool, this.saveSampleLines),
                        new TypedValue((int)DxfCode.Bool, this.saveCorridors),
                        new TypedValue((int)DxfCode.Bool, this.saveIntersections),
                        new TypedValue((int)DxfCode.Bool, this.saveProfilesViews),
                        new TypedValue((int)DxfCode.Bool, this.saveProjections),
                        new TypedValue((int)DxfCode.Bool, this.saveProfiles),
                        new TypedValue((int)DxfCode.Bool, this.saveSectionsViews),
                        new TypedValue((int)DxfCode.Bool, this.saveSections),
                        new TypedValue((int)DxfCode.Bool, this.savePipes),
                        new TypedValue((int)DxfCode.Bool, this.saveStructures),
                        new TypedValue((int)DxfCode.Bool, this.saveGradings),
                        new TypedValue((int)DxfCode.Bool, this.saveAcadObjects) });
                    // The Xrecord is stored under "Details" first and then registered with the
                    // transaction. Without that registration it would not be written with the
                    // commit.
                    details.Data = buffer;
                    themeDictExtension.SetAt("Details", details);
                    tr.AddNewlyCreatedDBObject(details, true);
                    tr.Commit();

                    // The selected entry takes the new name, so the palette reloaded after the
                    // commit shows it and the selection follows it.
                    SelectedTheme.ThemeName = RenameThemeName;
                    // This runs after the commit, so GetThemes reads the new name. The selection
                    // is matched again through the name just assigned to SelectedTheme.
                    RefreshPalette();
                    acLckDoc.Dispose();

                    // themeName still holds the old name, read before the rename, so the message
                    // shows both the old and the new name.
                    StatusMessage = "Theme " + themeName + " has been renamed " + this.RenameThemeName;
                }
                else
                {
                    //Theme does not exist?
                    this.StatusMessage = "Theme does not exist, please save it first";
                    acLckDoc.Dispose();
                }
            }
        }

        public RelayCommand ApplyThemeCommand => new RelayCommand(this.ApplyTheme);

        /// <summary>
        /// Applies the selected theme to every object kind whose checkbox is on, using the current
        /// checkbox values rather than the flags stored in the theme. The object lists are rebuilt,
        /// then the document is locked and one transaction carries all the changes, which are
        /// committed together.
        /// </summary>
        public void ApplyTheme()
        {
            if (SelectedTheme == null)
            {
                StatusMessage = "Theme does not exist yet, please save it first";
                return;
            }

            // Only the id is needed to find each object's record.
            string themeId = SelectedTheme.ThemeId;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            //Update gets here
            RefreshObjectList();

            // The lock is taken after the lists are rebuilt and before the transaction starts.
            DocumentLock acLckDoc = doc.LockDocument();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // If ApplyThemeToAllObjects throws, the using block disposes the transaction
                // without a commit, and AutoCAD then discards every change made in it.
                this.ApplyThemeToAllObjects(tr, db, themeId);
                tr.Commit();
            }
            acLckDoc.Dispose();
            StatusMessage = "Theme " + SelectedTheme.ThemeName + " has been applied";
        }

        /// <summary>
        /// Turns the stored secondary handle text into an ObjectId. Callers use it for code set
        /// styles, point label styles and major contour label styles. No checkbox is checked here;
        /// each caller checks SaveStyles or SaveLabels itself. The text is parsed as hexadecimal,
        /// so for example "2A5" becomes 2×256 + 10×16 + 5 = 677.
        /// </summary>
        public ObjectId ApplyThemeValidateCodeSetStyleId(Database db, ObjectTheme objectTheme)
        {
            // Get codeset style id validation
            ObjectId codeSetStyleId = ObjectId.Null;
            try
            {
                // Convert the handle for string input to Int64
                codeSetStyleId = db.GetObjectId(false, new Handle(Convert.ToInt64(objectTheme.CodeSetHandle, 16)), 0);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught here. The id then stays Null, and the
                // caller leaves the property unchanged.
                Console.WriteLine("Error: " + ex.Message + ", Handle: " + objectTheme.CodeSetHandle);
            }
            // A handle that resolves to an erased object counts as missing, so the caller leaves
            // that property unchanged.
            if (codeSetStyleId != ObjectId.Null && !codeSetStyleId.IsErased)
            {
                return codeSetStyleId;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Same lookup as the secondary handle, but for the main style handle. It is read only when
        /// SaveStyles is on.
        /// </summary>
        public ObjectId ApplyThemeValidateStyleId(Database db, ObjectTheme objectTheme)
        {
            // When styles are switched off, this returns Null without reading the stored handle.
            if (SaveStyles)
            {
                ObjectId styleId = ObjectId.Null;
                try
                {
                    // Convert the handle for string input to Int64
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
            return ObjectId.Null;
        }

        /// <summary>
        /// Same lookup for the layer handle, read only when SaveLayers is on. The returned id is
        /// used both to move the object and to edit that layer's colour, off and frozen state.
        /// </summary>
        public ObjectId ApplyThemeValidateLayer(Database db, ObjectTheme objectTheme)
        {
            // When layers are switched off, this returns Null without reading the stored handle.
            if (SaveLayers)
            {
                ObjectId layerId = ObjectId.Null;
                try
                {
                    // Convert the handle for string input to Int64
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
            return ObjectId.Null;
        }

        /// <summary>
        /// Each object kind is processed only if its checkbox is set. The lists must have been
        /// filled by RefreshObjectList before this is called, inside the same transaction that the
        /// caller commits.
        /// </summary>
        public void ApplyThemeToAllObjects(Transaction tr, Database db, string themeID)
        {
            //Apply style to all detected objects in drawing
            if (this.SaveAlignments)
            {
                // Each alignment is handled in four steps: read its record, resolve the style,
                // open the alignment for write, then set its style and layer.
                foreach (AlignmentStatic alignment in Alignments)
                {
                    // If an object has no record for this theme, the returned handles are null.
                    // Its style and layer are then left as they are.
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, alignment.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // The object is opened for write even when nothing will be assigned to it.
                    Alignment objAlignment = (Alignment)tr.GetObject(alignment.ObjectId, OpenMode.ForWrite);

                    // The validator already returns Null when SaveStyles is off. This check
                    // repeats that condition at the point of assignment.
                    if (newStyleId != ObjectId.Null && SaveStyles) { objAlignment.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        objAlignment.LayerId = newLayerId;
                        // Layer state is written once for each object on that layer. When several
                        // objects share a layer, the last object processed sets its final colour,
                        // off and frozen state.
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveAssemblies)
            {
                foreach (AssemblyStatic assembly in Assemblies)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, assembly.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // The full type name is used so that Assembly is not confused with
                    // System.Reflection.Assembly.
                    Autodesk.Civil.DatabaseServices.Assembly objAssembly = (Autodesk.Civil.DatabaseServices.Assembly)tr.GetObject(
                        assembly.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { objAssembly.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        objAssembly.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                    // An assembly's code set style is controlled by SaveStyles; there is no
                    // separate checkbox for it.
                    ObjectId newCodeSetStyleId = this.ApplyThemeValidateCodeSetStyleId(db, objTheme);
                    if (newCodeSetStyleId != ObjectId.Null && SaveStyles)
                    {
                        objAssembly.CodeSetStyleId = newCodeSetStyleId; 
                    }
                }
            }
            if (this.SaveSurfaces)
            {
                // Surfaces are the only kind besides corridors that restore a rebuild setting, and
                // they restore it into AutoRebuild.
                foreach (SurfaceStatic surface in Surfaces)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, surface.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.Surface objSurface = (Autodesk.Civil.DatabaseServices.Surface)tr.GetObject(
                        surface.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { objSurface.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        objSurface.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                    // AutoRebuild is only set on surfaces that are not reference objects.
                    if (this.SaveRebuildState && !objSurface.IsReferenceObject)
                    {
                        objSurface.AutoRebuild = objTheme.AutoRebuild;
                    }
                }
            }
            if (this.SaveCogoPoints)
            {
                foreach (CogoPointStatic cp in CogoPoints)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, cp.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // COGO points only restore their style and layer.
                    Autodesk.Civil.DatabaseServices.CogoPoint cogopoint = (Autodesk.Civil.DatabaseServices.CogoPoint)
                        tr.GetObject(cp.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { cogopoint.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        cogopoint.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveCogoPointGroups)
            {
                foreach (CogoPointGroupStatic cpg in CogoPointGroups)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, cpg.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // For point groups, the theme's style goes to the group's point style. The
                    // layer is not changed for point groups.
                    Autodesk.Civil.DatabaseServices.PointGroup cogoPointGroup = (Autodesk.Civil.DatabaseServices.PointGroup)
                        tr.GetObject(cpg.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { cogoPointGroup.PointStyleId = newStyleId; }
                    // The point label style depends on SaveLabels, not SaveStyles, so label styles
                    // can be applied without point styles.
                    if (SaveLabels) 
                    {
                        // For point groups, the code set slot carries the point label style
                        // handle, as stored in SaveThemeToAllObjects.
                        ObjectId newLabelStyleId = this.ApplyThemeValidateCodeSetStyleId(db, objTheme);
                        if (newLabelStyleId != ObjectId.Null) { cogoPointGroup.PointLabelStyleId = newLabelStyleId; }
                    }
                }
            }
            if (this.SaveFeatureLines)
            {
                foreach (FeatureLineStatic fealine in FeatureLines)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, fealine.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.FeatureLine feaLine = (Autodesk.Civil.DatabaseServices.FeatureLine)
                            tr.GetObject(fealine.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles)
                    {
                        // The style is assigned only when it differs from the current one, so an
                        // unchanged feature line is not modified.
                        if (feaLine.StyleId != newStyleId)
                        {
                            feaLine.StyleId = newStyleId;
                        }
                    }
                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        feaLine.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveParcels)
            {
                foreach (ParcelStatic parcel in Parcels)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, parcel.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // Parcels follow the common pattern: the style, then the layer and its
                    // properties.
                    Autodesk.Civil.DatabaseServices.Parcel par = (Autodesk.Civil.DatabaseServices.Parcel)tr.GetObject(
                        parcel.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { par.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        par.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveSampleLines)
            {
                foreach (SampleLineStatic samLine in SampleLines)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, samLine.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // Sample lines follow the same pattern as parcels.
                    Autodesk.Civil.DatabaseServices.SampleLine sampleLine = (Autodesk.Civil.DatabaseServices.SampleLine)
                            tr.GetObject(samLine.ObjectId, OpenMode.ForWrite);
                    
                    if (newStyleId != ObjectId.Null && SaveStyles) { sampleLine.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        sampleLine.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveCorridors)
            {
                foreach (CorridorStatic corridor in Corridors)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, corridor.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // The stored AutoRebuild value is written to RebuildAutomatic on the corridor,
                    // as described by the check below.
                    Autodesk.Civil.DatabaseServices.Corridor corr = (Autodesk.Civil.DatabaseServices.Corridor)tr.GetObject(
                        corridor.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { corr.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        corr.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                    // Rebuild state is only written on corridors that are not reference objects.
                    if (this.SaveRebuildState && !corr.IsReferenceObject)
                    {
                        corr.RebuildAutomatic = objTheme.AutoRebuild;
                    }
                    // The corridor's code set style is applied last, and only while SaveStyles is
                    // on.
                    ObjectId newCodeSetStyleId = this.ApplyThemeValidateCodeSetStyleId(db, objTheme);
                    if (newCodeSetStyleId != ObjectId.Null && SaveStyles) 
                    { 
                        corr.CodeSetStyleId = newCodeSetStyleId;
                    }
                }
            }
            if (this.SaveIntersections)
            {
                foreach (IntersectionStatic intersection in Intersections)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, intersection.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    // Intersections, profile views, profiles, section views, sections, pipes and
                    // structures all use the same style and layer steps as parcels.
                    Autodesk.Civil.DatabaseServices.Intersection intersect = (Autodesk.Civil.DatabaseServices.Intersection)tr.GetObject(
                        intersection.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { intersect.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        intersect.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveProfilesViews)
            {
                foreach (ProfileViewStatic pview in ProfileViews)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, pview.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.ProfileView pView = (Autodesk.Civil.DatabaseServices.ProfileView)tr.GetObject(
                        pview.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { pView.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        pView.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveProfiles)
            {
                foreach (ProfileStatic profile in Profiles)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, profile.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.Profile pro = (Autodesk.Civil.DatabaseServices.Profile)tr.GetObject(
                        profile.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { pro.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        pro.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveSectionsViews)
            {
                foreach (SectionViewStatic sview in SectionViews)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, sview.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.SectionView sectView = (Autodesk.Civil.DatabaseServices.SectionView)tr.GetObject(
                        sview.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { sectView.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        sectView.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveSections)
            {
                foreach (SectionStatic section in Sections)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, section.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.Section sect = (Autodesk.Civil.DatabaseServices.Section)tr.GetObject(
                        section.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { sect.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        sect.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SavePipes)
            {
                foreach (PipeStatic pipe in Pipes)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, pipe.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.Pipe p = (Autodesk.Civil.DatabaseServices.Pipe)tr.GetObject(
                        pipe.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { p.StyleId = newStyleId; }
                    
                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        p.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveStructures)
            {
                foreach (StructureStatic s in Structures)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, s.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.Structure str = (Autodesk.Civil.DatabaseServices.Structure)tr.GetObject(s.ObjectId, OpenMode.ForWrite);
                    
                    if (newStyleId != ObjectId.Null && SaveStyles) { str.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        str.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveLabels)
            {
                // Every entry in Labels is opened as LabelBase, the common base for the label
                // types collected here.
                foreach(C3DObjectStatic l in Labels)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, l.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    LabelBase lab = (LabelBase)tr.GetObject(l.ObjectId, OpenMode.ForWrite);

                    if (newStyleId != ObjectId.Null && SaveStyles) { lab.StyleId = newStyleId; }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        lab.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
                // Contour label groups are applied in the same pass as other labels and depend on
                // the same SaveLabels flag.
                foreach (SurfaceContourLabelGroupStatic labelContour in LabelsSurfaceContours)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, labelContour.ObjectId);
                    Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup label = (Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup)
                        tr.GetObject(labelContour.ObjectId, OpenMode.ForWrite);

                    // The group is opened for write before its styles are resolved. An unresolved
                    // handle leaves that style as it was.
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    if (newStyleId != ObjectId.Null && SaveStyles)
                    {
                        // For contour label groups, the style slot holds the minor contour label
                        // style and the code set slot holds the major one. This matches how
                        // SaveThemeToAllObjects stores them.
                        label.MinorContourLabelStyleId = newStyleId; 
                    }
                    ObjectId newCodeSetStyleId = this.ApplyThemeValidateCodeSetStyleId(db, objTheme);
                    if (newCodeSetStyleId != ObjectId.Null && SaveStyles)
                    {
                        label.MajorContourLabelStyleId = newCodeSetStyleId;
                    }
                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        label.LayerId = newLayerId;
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveTables)
            {
                // Legend tables depend on SaveTables rather than on one object-kind flag.
                foreach (C3DObjectStatic l in Tables)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, l.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    LegendTable table = (LegendTable)tr.GetObject(l.ObjectId, OpenMode.ForWrite);

                    // The table style is set only when it differs from the current one. Any
                    // failure while setting it is ignored so the remaining tables are still
                    // processed.
                    if (newStyleId != ObjectId.Null && newStyleId != table.StyleId && SaveStyles)
                    {
                        try
                        {
                            table.StyleId = newStyleId;
                        }
                        catch { }
                    }

                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    // There is no SaveLayers check here. ApplyThemeValidateLayer returns Null when
                    // SaveLayers is off, so the layer is still applied only while layers are on.
                    if (newLayerId != ObjectId.Null)
                    {
                        // The layer colour and visibility are still edited even when moving the
                        // table to the layer fails.
                        try //In some cases the layer can not be updated
                        {
                            table.LayerId = newLayerId;
                        }
                        catch { }
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
                // Point tables follow the same steps as legend tables, with both the style and the
                // layer assignment guarded.
                foreach (CogoPointTableStatic l in TablesCogoPoint)
                {
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, l.ObjectId);
                    ObjectId newStyleId = this.ApplyThemeValidateStyleId(db, objTheme);
                    Autodesk.Civil.DatabaseServices.PointTable table = (Autodesk.Civil.DatabaseServices.PointTable)
                        tr.GetObject(l.ObjectId, OpenMode.ForWrite);
                    if (newStyleId != ObjectId.Null && newStyleId != table.StyleId && SaveStyles)
                    {
                        try
                        {
                            table.StyleId = newStyleId;
                        } 
                        catch { }
                    }
                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    if (newLayerId != ObjectId.Null)
                    {
                        try //In some cases the layer can not be updated
                        {
                            table.LayerId = newLayerId;
                        }
                        catch { }
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
            if (this.SaveAcadObjects)
            {
                // Non-Civil entities have no style, so only their layer is restored.
                foreach(ACADobjectStatic l in AcadObjects)
                {
                    // The record is read before the entity is opened. An entity without a record
                    // gives a null layer handle.
                    ObjectTheme objTheme = this.GetThemeStyle(tr, themeID, l.ObjectId);
                    //No style for these
                    ObjectId newLayerId = this.ApplyThemeValidateLayer(db, objTheme);
                    Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(l.ObjectId, OpenMode.ForWrite);
                    if (newLayerId != ObjectId.Null && SaveLayers)
                    {
                        // If the entity cannot be moved to the layer, the error is ignored and the
                        // layer's properties are edited anyway.
                        try
                        {
                            ent.LayerId = newLayerId;
                        } catch { }
                        this.EditLayerProperties(tr, newLayerId, objTheme.LayerColor, objTheme.LayerOff, objTheme.LayerFrozen);
                    }
                }
            }
        }

        public RelayCommand DeleteThemeCommand => new RelayCommand(this.DeleteTheme);

        /// <summary>
        /// Deletes the selected theme. The theme's entry is removed from the storage dictionary,
        /// and the theme's record is removed from every object in the freshly built lists, all in
        /// one transaction. The palette is then reloaded and a new selection is made.
        /// </summary>
        public void DeleteTheme()
        {
            if (SelectedTheme == null)
            {
                StatusMessage = "Theme does not exist yet, nothing deleted";
                return;
            }
            
            // The id and the name are read before anything changes, because the reload later
            // replaces SelectedTheme.
            string themeID = SelectedTheme.ThemeId;
            string themeName = SelectedTheme.ThemeName;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            //Update gets here
            this.RefreshObjectList();

            // Locking comes after the object lists are built, as in ApplyTheme.
            DocumentLock acLckDoc = doc.LockDocument();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Get main dictionary
                DBDictionary lSt = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);                
                //Get CYVOTOR theme storage dictionary
                DBDictionary CTDdict = (DBDictionary)tr.GetObject(lSt.GetAt(this.CTDthemeDictionary), OpenMode.ForRead);

                //Get theme exists
                if (CTDdict.Contains(themeID))
                {
                    //Delete theme
                    CTDdict.UpgradeOpen();
                    // Removing the entry from the storage dictionary drops the theme itself. The
                    // records on objects are cleared next.
                    CTDdict.Remove(themeID);
                }
                else
                {
                    //Theme does not exist
                    StatusMessage = "Theme does not exist, nothing deleted";
                    // On this path nothing has been changed, so the commit only closes the
                    // transaction before the early return.
                    tr.Commit();
                    acLckDoc.Dispose();
                    return;
                }

                // Per-object records are removed in the same transaction as the theme entry, so
                // both are committed together.
                this.DeleteThemeOnObjects(tr, themeID);
                // The storage entry and the object records are committed together, so the drawing
                // never keeps one without the other.
                tr.Commit();
            }
            acLckDoc.Dispose();
            StatusMessage = "Theme " + themeName + " deleted";
            //Update palette command
            RefreshPalette();
            // After a delete, the first remaining theme becomes the selection, if there is one.
            if (Themes.Count > 0)
            {
                //Set selected as first item
                SelectedTheme = Themes[0];
            }
        }

        /// <summary>
        /// Removes this theme's record from every listed object, whatever the checkboxes say. This
        /// also clears kinds that were not part of the theme. The lists must have been refreshed in
        /// the same operation.
        /// </summary>
        public void DeleteThemeOnObjects(Transaction tr, string themeID)
        {
            foreach(AlignmentStatic alignment in Alignments)
            {
                this.DeleteThemeStyle(tr, themeID, alignment.ObjectId);
            }
            
            foreach(AssemblyStatic assembly in Assemblies)
            {
                this.DeleteThemeStyle(tr, themeID, assembly.ObjectId);
            }
            
            foreach(SurfaceStatic surface in Surfaces)
            {
                this.DeleteThemeStyle(tr, themeID, surface.ObjectId);
            }
            
            foreach(CogoPointStatic cp in CogoPoints)
            {
                this.DeleteThemeStyle(tr, themeID, cp.ObjectId);
            }
            
            foreach(CogoPointGroupStatic cpg in CogoPointGroups)
            {
                this.DeleteThemeStyle(tr, themeID, cpg.ObjectId);
            }
            
            foreach(FeatureLineStatic flpoint in FeatureLines)
            {
                this.DeleteThemeStyle(tr, themeID, flpoint.ObjectId);
            }
            
            foreach(ParcelStatic par in Parcels)
            {
                this.DeleteThemeStyle(tr, themeID, par.ObjectId);
            }

            foreach(SampleLineStatic sampLing in SampleLines)
            {
                this.DeleteThemeStyle(tr, themeID, sampLing.ObjectId);
            }
            
            foreach(CorridorStatic corridor in Corridors)
            {
                this.DeleteThemeStyle(tr, themeID, corridor.ObjectId);
            }
            
            foreach(IntersectionStatic intersection in Intersections)
            {
                this.DeleteThemeStyle(tr, themeID, intersection.ObjectId);
            }

            foreach(ProfileViewStatic proView in ProfileViews)
            {
                this.DeleteThemeStyle(tr, themeID, proView.ObjectId);
            }

            foreach(ProfileStatic prof in Profiles)
            {
                this.DeleteThemeStyle(tr, themeID, prof.ObjectId);
            }

            foreach(SectionViewStatic sv in SectionViews)
            {
                this.DeleteThemeStyle(tr, themeID, sv.ObjectId);
            }

            foreach(SectionStatic sec in Sections)
            {
                this.DeleteThemeStyle(tr, themeID, sec.ObjectId);
            }

            foreach(PipeStatic pipe in Pipes)
            {
                this.DeleteThemeStyle(tr, themeID, pipe.ObjectId);
            }
            
            foreach(StructureStatic structure in Structures)
            {
                this.DeleteThemeStyle(tr, themeID, structure.ObjectId);
            }
            
            foreach(C3DObjectStatic label in Labels)
            {
                this.DeleteThemeStyle(tr, themeID, label.ObjectId);
            }
            
            foreach(SurfaceContourLabelGroupStatic labelSurfContour in LabelsSurfaceContours)
            {
                this.DeleteThemeStyle(tr, themeID, labelSurfContour.ObjectId);
            }
            
            foreach(C3DObjectStatic table in Tables)
            {
                this.DeleteThemeStyle(tr, themeID, table.ObjectId);
            }

            foreach(CogoPointTableStatic table in TablesCogoPoint)
            {
                this.DeleteThemeStyle(tr, themeID, table.ObjectId);
            }
            
            foreach(ACADobjectStatic entity in AcadObjects)
            {
                this.DeleteThemeStyle(tr, themeID, entity.ObjectId);
            }
        }

        /// <summary>
        /// Removes one object's record for the given theme id. It returns false when the object
        /// cannot be opened or has no extension dictionary. It returns true otherwise, even when
        /// there was no record to remove.
        /// </summary>
        public bool DeleteThemeStyle(Transaction tr, string SelectedThemeID, ObjectId objectId)
        {
            ObjectId dictId = ObjectId.Null;
            try
            {
                // Opening a stale id can throw, so that case returns false instead of stopping the
                // whole delete.
                dictId = tr.GetObject(objectId, OpenMode.ForRead).ExtensionDictionary;
            }
            catch { return false; }
            
            // An object that was never saved in any theme has no extension dictionary, so there is
            // nothing to remove.
            if (dictId == ObjectId.Null)
            {
                return false;
            }
            //Get this dictionary
            DBDictionary curDict = (DBDictionary)tr.GetObject(dictId, OpenMode.ForWrite);
            //Check if theme exists on this object and remove it
            string themeDictName = CTDthemeDictionary + "_" + SelectedThemeID;
            // The theme's record is removed from each object's extension dictionary. Objects
            // without an extension dictionary, or that cannot be opened, are skipped and return
            // false.
            if (curDict.Contains(themeDictName))
            {
                // For example, with id "TAbc" the key removed is "CYVOTORThemeManager_TAbc".
                // Records of other themes on the same object stay in place.
                curDict.Remove(themeDictName);
            }

            return true;
        }

        /// <summary>
        /// Adds the empty storage dictionary to the named objects dictionary when it is missing. If
        /// it already exists, only the commit runs. This method takes no document lock.
        /// </summary>
        public void CreateThemeDictionary()
        {
            //Creates top level dictionary
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;            
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Get main dictionary
                DBDictionary lSt = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                //Create CYVOTOR theme storage dictionary if it does not exist       
                if (!lSt.Contains(CTDthemeDictionary))
                {
                    // The named objects dictionary is upgraded only when something is added, so a
                    // drawing that already has the dictionary is only read.
                    lSt.UpgradeOpen();
                    DBDictionary newdictionary = new DBDictionary();
                    lSt.SetAt(CTDthemeDictionary, newdictionary);
                    // The new dictionary must be added to the transaction after SetAt, or it will
                    // not be written to the drawing.
                    tr.AddNewlyCreatedDBObject(newdictionary, true);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Builds one ThemeEntry for each key in the storage dictionary. It reads the name,
        /// description and flags from that theme's Details record. The list is returned sorted by
        /// name, and callers rely on this order when they select the first theme.
        /// </summary>
        public List<ThemeEntry> GetThemes()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;            
            Database db = doc.Database;
            List<ThemeEntry> tempThemes = new List<ThemeEntry>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The dictionary comes from C3Dxdata, while each theme's own objects are opened
                // through the transaction started here.
                DBDictionary themeDict = C3Dxdata.GetXdataDictionary(this.CTDthemeDictionary, true); 

                // Each key in the storage dictionary is a theme id. Each value is that theme's
                // dictionary.
                foreach (DBDictionaryEntry theme in themeDict)
                {
                    //Get theme id and theme name here
                    string ThemeID = theme.Key;
                    // This is a placeholder name that the check below compares against.
                    string ThemeName = "INVALIDINVALIDINVALID";

                    ThemeEntry newTheme = new ThemeEntry();
                    //Get theme extension
                    ObjectId themeDictId = (tr.GetObject(theme.Value, OpenMode.ForRead) as DBDictionary).ExtensionDictionary;
                    DBDictionary themeDictExtension = (DBDictionary)tr.GetObject(themeDictId, OpenMode.ForRead);
                    //Open xrecord from extension dictionary
                    TypedValue[] typedValues = (tr.GetObject(themeDictExtension.GetAt("Details"), OpenMode.ForRead) as Xrecord).Data.AsArray();
                    if (typedValues.Length != 26)
                    {
                        // Each index below maps to a position in the Details layout that SaveTheme
                        // writes.
                        newTheme.ThemeId = ThemeID;
                        // The name and the description are stored as text. The remaining slots are
                        // flags that Convert.ToBoolean turns back into bools.
                        newTheme.ThemeName = typedValues[0].Value.ToString();
                        newTheme.ThemeDescription = typedValues[1].Value.ToString();
                        newTheme.SettingViewports = Convert.ToBoolean(typedValues[2].Value);
                        newTheme.SettingLayers = Convert.ToBoolean(typedValues[3].Value);
                        newTheme.SettingLabels = Convert.ToBoolean(typedValues[4].Value);
                        newTheme.SettingTables = Convert.ToBoolean(typedValues[5].Value);
                        newTheme.SettingStyles = Convert.ToBoolean(typedValues[6].Value);
                        newTheme.SettingRebuildState = Convert.ToBoolean(typedValues[7].Value);
                        newTheme.SettingAlignments = Convert.ToBoolean(typedValues[8].Value);
                        newTheme.SettingAssemblies = Convert.ToBoolean(typedValues[9].Value);
                        newTheme.SettingSurfaces = Convert.ToBoolean(typedValues[10].Value);
                        newTheme.SettingCogoPoints = Convert.ToBoolean(typedValues[11].Value);
                        newTheme.SettingCogoPointGroups = Convert.ToBoolean(typedValues[12].Value);
                        newTheme.SettingFeatureLines = Convert.ToBoolean(typedValues[13].Value);
                        newTheme.SettingParcels = Convert.ToBoolean(typedValues[14].Value);
                        newTheme.SettingSampleLines = Convert.ToBoolean(typedValues[15].Value);
                        newTheme.SettingCorridors = Convert.ToBoolean(typedValues[16].Value);
                        newTheme.SettingIntersections = Convert.ToBoolean(typedValues[17].Value);
                        newTheme.SettingProfileViews = Convert.ToBoolean(typedValues[18].Value);
                        newTheme.SettingProjections = Convert.ToBoolean(typedValues[19].Value);
                        newTheme.SettingProfiles = Convert.ToBoolean(typedValues[20].Value);
                        newTheme.SettingSectionViews = Convert.ToBoolean(typedValues[21].Value);
                        newTheme.SettingSections = Convert.ToBoolean(typedValues[22].Value);
                        newTheme.SettingPipes = Convert.ToBoolean(typedValues[23].Value);
                        newTheme.SettingStructures = Convert.ToBoolean(typedValues[24].Value);
                        newTheme.SettingGradings = Convert.ToBoolean(typedValues[25].Value);
                        newTheme.SettingAcadObjects = Convert.ToBoolean(typedValues[26].Value);

                        // The entry is added to the list that is sorted and returned below.
                        tempThemes.Add(newTheme);

                        if(ThemeName != "INVALIDINVALIDINVALID") 
                        {
                            tempThemes.Add(new ThemeEntry()
                            {
                                ThemeId = ThemeID,
                                ThemeName = ThemeName,
                                ThemeDescription = "TODO"
                            });
                        }
                    }
                }
            }
            // The list is sorted by name with string.Compare, which is culture-aware, so the
            // palette order follows the user's culture rather than ordinal order.
            tempThemes.Sort((x, y) => string.Compare(x.ThemeName, y.ThemeName));
            // Nothing here holds the transaction open after the loop. The list stands on its own.
            return tempThemes;
        }

        /// <summary>
        /// The first loaded theme whose name matches exactly decides the result. SaveTheme uses
        /// this to choose between creating a theme and updating one.
        /// </summary>
        public string GetThemeID(string themeName)
        {
            // This returns null when no loaded theme has this name.
            foreach (ThemeEntry b in themes)
            {
                if (b.ThemeName == themeName)
                {
                    return b.ThemeId;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the entry object itself, so assigning it to SelectedTheme selects it in the
        /// view.
        /// </summary>
        public ThemeEntry GetThemeEntryFromName(string themeName)
        {
            // This returns null when no loaded theme has this name.
            foreach (ThemeEntry b in Themes)
            {
                if (b.ThemeName == themeName)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one object's record for a theme into an ObjectTheme. A default ObjectTheme comes
        /// back when the object has no extension dictionary or no record for this theme. The
        /// handles are then null and every apply step skips that object's style and layer.
        /// </summary>
        public ObjectTheme GetThemeStyle(Transaction tr, string SelectedThemeID, ObjectId objectId)
        {
            //Get theme style name
            ObjectId dictId = tr.GetObject(objectId, OpenMode.ForRead).ExtensionDictionary;
            ObjectTheme objTheme = new ObjectTheme(){};
            if (dictId == ObjectId.Null)
            {
                return new ObjectTheme(){};
            }
            //Get this dictionary
            DBDictionary curDict = (DBDictionary)tr.GetObject(dictId, OpenMode.ForRead);
            //Check if theme exists on this object get style
            string themeDictName = CTDthemeDictionary + "_" + SelectedThemeID;
            // The key has the same form used by SaveThemeToObject and DeleteThemeStyle.
            if (curDict.Contains(themeDictName))
            {
                TypedValue[] typedValues = (tr.GetObject(curDict.GetAt(themeDictName), OpenMode.ForRead) as Xrecord).Data.AsArray();
                // An Xrecord with no values gives a default ObjectTheme. Its handles are then
                // null, so nothing is applied from it.
                if (typedValues.Length == 0)
                {
                    return new ObjectTheme() { };
                }
                // When no handle was stored, these slots hold the "NONE" text written by
                // SaveThemeToObject.
                objTheme.StyleHandle = typedValues[0].Value.ToString();
                objTheme.LayerHandle = typedValues[1].Value.ToString();

                // The indices here must match the layout written by SaveThemeToObject.
                if (Convert.ToBoolean(typedValues[2].Value) == true)
                {
                    // A true flag means slot 3 holds an ACI index as text, for example "7".
                    // Otherwise it holds "R,G,B", which is split into three bytes.
                    objTheme.LayerColor = Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(typedValues[3].Value));
                }
                else
                {
                    string[] colors = typedValues[3].Value.ToString().Split(',');
                    objTheme.LayerColor = Color.FromRgb(Convert.ToByte(colors[0]), Convert.ToByte(colors[1]), Convert.ToByte(colors[2]));
                }
                // Slots 4 to 6 were written as 0 or 1 in an Int16. Convert.ToBoolean turns 0 into
                // false and 1 into true.
                objTheme.LayerOff = Convert.ToBoolean(typedValues[4].Value);
                objTheme.LayerFrozen = Convert.ToBoolean(typedValues[5].Value);
                objTheme.AutoRebuild = Convert.ToBoolean(typedValues[6].Value);
                // The null-conditional operator keeps a null secondary handle as null instead of
                // throwing.
                objTheme.CodeSetHandle = typedValues[7].Value?.ToString();
                return objTheme;
            }
            return new ObjectTheme(){};
        }

        public RelayCommand NewThemeCancelCommand => new RelayCommand(this.NewThemeCancel);

        /// <summary>
        /// Only the status text changes.
        /// </summary>
        public void NewThemeCancel()
        {
            StatusMessage = "No theme created...";
        }

        public RelayCommand NewThemeClickCommand => new RelayCommand(this.NewThemeClick);

        /// <summary>
        /// Switches SaveTheme into create mode, so the next save takes its name from NewThemeName.
        /// </summary>
        public void NewThemeClick()
        {
            StatusMessage = "Type Name for New Theme and press confirm...";
            this.CreateNewTheme = true;
        }

        public RelayCommand NewThemeCommand => new RelayCommand(this.NewTheme);

        /// <summary>
        /// Whether a theme is created or updated is decided inside SaveTheme by the mode and the
        /// name lookup.
        /// </summary>
        public void NewTheme()
        {
            SaveTheme();
        }

        public RelayCommand SaveThemeCommand => new RelayCommand(this.SaveTheme);

        /// <summary>
        /// Writes the current checkbox values and the present look of the objects into a theme. The
        /// theme is found by name among the loaded entries; if no entry matches, a new id and
        /// dictionary are created. It then replaces the Details record and writes one record per
        /// object of each enabled kind, commits, reloads the palette and selects the theme by name.
        /// </summary>
        public void SaveTheme()
        {
            string themeName;
            if (this.CreateNewTheme)
            {
                themeName = NewThemeName;
            }
            else
            {
                // When not creating a new theme, this needs a selected theme.
                themeName = SelectedTheme?.ThemeName;
            }

            // Only null is rejected. An empty NewThemeName passes this check and becomes a theme
            // name.
            if (themeName == null)
            {
                this.StatusMessage = "Theme Name can not be blank";
                return;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // The theme id is looked up by name among the loaded themes. A null id means a new
            // theme is created, otherwise the existing one is overwritten.
            string themeId = GetThemeID(themeName);
            string newThemeId = null;
            //Update gets here
            RefreshObjectList();
            DocumentLock acLckDoc = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //Get main dictionary
                DBDictionary lSt = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);                
                //Get CYVOTOR theme storage dictionary
                DBDictionary CTDdict = (DBDictionary)tr.GetObject(lSt.GetAt(this.CTDthemeDictionary), OpenMode.ForRead);

                DBDictionary themeDict = null;
                // A null id means no loaded theme has this name.
                if (themeId == null)
                {
                    //Create unique theme name
                    Guid tempId = Guid.NewGuid();
                    // ToByteArray returns the GUID's 16 bytes, which are then encoded as Base64
                    // text.
                    string tempBase64 = Convert.ToBase64String(tempId.ToByteArray());
                    // Base64 of the 16 GUID bytes is 24 characters ending in "==". Removing "/",
                    // "+" and "=" leaves at most 22 letters and digits, so the theme key is a
                    // plain dictionary name. For example, "T" plus 22 characters gives a
                    // 23-character key.
                    tempBase64 = Regex.Replace(tempBase64, "[/+=]", "");
                    // The "T" prefix means the key never starts with a digit, whatever the GUID
                    // bytes are.
                    newThemeId = "T" + tempBase64;

                    themeDict = new DBDictionary();
                    // The storage dictionary is opened for read above and must be upgraded before
                    // the new theme is added to it.
                    CTDdict.UpgradeOpen();
                    CTDdict.SetAt(newThemeId, themeDict);
                    // The new theme dictionary must be registered with the transaction, or it is
                    // not written with the commit.
                    tr.AddNewlyCreatedDBObject(themeDict, true);

                    themeDict.UpgradeOpen();
                    // The theme's Details record lives in the new dictionary's extension
                    // dictionary, so that dictionary is created here.
                    themeDict.CreateExtensionDictionary();
                }
                else
                {
                    // When updating, the existing id is kept, so the existing object records are
                    // overwritten in place under the same keys.
                    newThemeId = themeId;
                    //Get theme exists
                    foreach (DBDictionaryEntry theme in CTDdict)
                    {
                        // The theme is found again by key inside the storage dictionary and opened
                        // for write.
                        if (theme.Key == themeId)
                        {
                            themeDict = (DBDictionary)tr.GetObject(theme.Value, OpenMode.ForWrite);
                            break;
                        }
                    }
                }

                // themeDict is null only when the loaded id has no entry in the storage
                // dictionary. The method then returns without a commit, so nothing from this
                // transaction is written.
                if (themeDict == null)
                {
                    StatusMessage = "Theme not found, ERROR";
                    return;
                }
                //Get theme extension
                ObjectId themeDictSettingsExtensionId = themeDict.ExtensionDictionary;
                // For a new theme, this is the extension dictionary created just above.
                DBDictionary themeDictExtension = (DBDictionary)tr.GetObject(themeDictSettingsExtensionId, OpenMode.ForRead);
                
                themeDictExtension.UpgradeOpen();
                //Add theme details xrecord to extension dictionary
                Xrecord details = new Xrecord();
                // Details layout: 0 name, 1 description text, then 25 flags in a fixed order.
                // GetThemes reads the flags by index and RenameTheme writes the same order, so all
                // three lists must stay aligned.
                ResultBuffer buffer = new ResultBuffer(new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, themeName),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ThemeDescription"),
                    new TypedValue((int)DxfCode.Bool, this.SaveViewports),
                    new TypedValue((int)DxfCode.Bool, this.SaveLayers),
                    new TypedValue((int)DxfCode.Bool, this.SaveLabels),
                    new TypedValue((int)DxfCode.Bool, this.SaveTables),
                    new TypedValue((int)DxfCode.Bool, this.SaveStyles),
                    new TypedValue((int)DxfCode.Bool, this.SaveRebuildState),
                    new TypedValue((int)DxfCode.Bool, this.SaveAlignments),
                    new TypedValue((int)DxfCode.Bool, this.SaveAssemblies),
                    new TypedValue((int)DxfCode.Bool, this.SaveSurfaces),
                    new TypedValue((int)DxfCode.Bool, this.SaveCogoPoints),
                    new TypedValue((int)DxfCode.Bool, this.SaveCogoPointGroups),
                    new TypedValue((int)DxfCode.Bool, this.SaveFeatureLines),
                    new TypedValue((int)DxfCode.Bool, this.SaveParcels),
                    new TypedValue((int)DxfCode.Bool, this.SaveSampleLines),
                    new TypedValue((int)DxfCode.Bool, this.SaveCorridors),
                    new TypedValue((int)DxfCode.Bool, this.SaveIntersections),
                    new TypedValue((int)DxfCode.Bool, this.SaveProfilesViews),
                    new TypedValue((int)DxfCode.Bool, this.SaveProjections),
                    new TypedValue((int)DxfCode.Bool, this.SaveProfiles),
                    new TypedValue((int)DxfCode.Bool, this.SaveSectionsViews),
                    new TypedValue((int)DxfCode.Bool, this.SaveSections),
                    new TypedValue((int)DxfCode.Bool, this.SavePipes),
                    new TypedValue((int)DxfCode.Bool, this.SaveStructures),
                    new TypedValue((int)DxfCode.Bool, this.SaveGradings),
                    new TypedValue((int)DxfCode.Bool, this.SaveAcadObjects)});
                details.Data = buffer;
                // SetAt on an existing "Details" key replaces that entry, so updating a theme
                // leaves one Details record.
                themeDictExtension.SetAt("Details", details);
                // The Xrecord is registered after it has been stored, so the commit writes it.
                tr.AddNewlyCreatedDBObject(details, true);

                //Grab all objects and save to theme
                this.SaveThemeToAllObjects(tr, newThemeId);
                tr.Commit();
            }
            acLckDoc.Dispose();
            // Reloading the list also rebuilds the theme entries, so the theme is selected again
            // by name below.
            RefreshPalette();

            // Both branches select by name, because the reload built new entry objects. Only the
            // create branch also leaves create mode.
            if (CreateNewTheme)
            {
                StatusMessage = "Theme " + themeName + " has been saved";
                CreateNewTheme = false;
                SelectedTheme = GetThemeEntryFromName(themeName);
            }
            else
            {
                StatusMessage = "Theme " + themeName + " has been updated";
                SelectedTheme = GetThemeEntryFromName(themeName);
            }
        }

        /// <summary>
        /// Writes one record for each object of every enabled kind, taken from the snapshot in that
        /// object's list entry. Kinds whose checkbox is off are skipped. Any record they got from
        /// an earlier save of the same theme stays unchanged.
        /// </summary>
        public void SaveThemeToAllObjects(Transaction tr, string themeID)
        {
            if (this.SaveAlignments)
            {
                foreach (AlignmentStatic alignment in Alignments)
                {
                    // Style and layer handles are stored as text. Kinds without a rebuild option
                    // always store false for AutoRebuild.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = alignment.StyleHandle.ToString(),
                        LayerHandle = alignment.LayerHandle.ToString(),
                        LayerColor = alignment.LayerColor,
                        LayerOff = alignment.LayerOff,
                        LayerFrozen = alignment.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, alignment.ObjectId, objectTheme);
                }
            }
            if (this.SaveAssemblies)
            {
                foreach (AssemblyStatic assembly in Assemblies)
                {
                    // The assembly's code set handle is passed through as it is. For kinds without
                    // one, CodeSetHandle stays null.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = assembly.StyleHandle.ToString(),
                        LayerHandle = assembly.LayerHandle.ToString(),
                        LayerColor = assembly.LayerColor,
                        LayerOff = assembly.LayerOff,
                        LayerFrozen = assembly.LayerFrozen,
                        AutoRebuild = false,
                        CodeSetHandle = assembly.CodeSetHandle
                    };
                    this.SaveThemeToObject(tr, themeID, assembly.ObjectId, objectTheme);
                }
            }
            if (this.SaveSurfaces)
            {
                foreach (SurfaceStatic surface in Surfaces)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = surface.StyleHandle.ToString(),
                        LayerHandle = surface.LayerHandle.ToString(),
                        LayerColor = surface.LayerColor,
                        LayerOff = surface.LayerOff,
                        LayerFrozen = surface.LayerFrozen,
                        AutoRebuild = surface.AutoRebuild
                    };
                    this.SaveThemeToObject(tr, themeID, surface.ObjectId, objectTheme);
                }
            }
            if (this.SaveCogoPoints)
            {
                foreach (CogoPointStatic point in CogoPoints)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = point.StyleHandle.ToString(),
                        LayerHandle = point.LayerHandle.ToString(),
                        LayerColor = point.LayerColor,
                        LayerOff = point.LayerOff,
                        LayerFrozen = point.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, point.ObjectId, objectTheme);
                }
            }
            if (this.SaveCogoPointGroups)
            {
                foreach (CogoPointGroupStatic pointg in CogoPointGroups)
                {
                    // The point group's label style handle is stored in the secondary slot.
                    // ApplyThemeToAllObjects reads it back as PointLabelStyleId.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = pointg.StyleHandle.ToString(),
                        LayerHandle = pointg.LayerHandle.ToString(),
                        LayerColor = pointg.LayerColor,
                        LayerOff = pointg.LayerOff,
                        LayerFrozen = pointg.LayerFrozen,
                        AutoRebuild = false,
                        CodeSetHandle = pointg.LabelStyleHandle.ToString()
                    };
                    this.SaveThemeToObject(tr, themeID, pointg.ObjectId, objectTheme);
                }
            }
            if (this.SaveFeatureLines)
            {
                foreach (FeatureLineStatic fealine in FeatureLines)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = fealine.StyleHandle.ToString(),
                        LayerHandle = fealine.LayerHandle.ToString(),
                        LayerColor = fealine.LayerColor,
                        LayerOff = fealine.LayerOff,
                        LayerFrozen = fealine.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, fealine.ObjectId, objectTheme);
                }
            }
            if (this.SaveParcels)
            {
                foreach (ParcelStatic parcel in Parcels)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = parcel.StyleHandle.ToString(),
                        LayerHandle = parcel.LayerHandle.ToString(),
                        LayerColor = parcel.LayerColor,
                        LayerOff = parcel.LayerOff,
                        LayerFrozen = parcel.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, parcel.ObjectId, objectTheme);
                }
            }
            if (this.SaveSampleLines)
            {
                foreach (SampleLineStatic sampLine in SampleLines)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = sampLine.StyleHandle.ToString(),
                        LayerHandle = sampLine.LayerHandle.ToString(),
                        LayerColor = sampLine.LayerColor,
                        LayerOff = sampLine.LayerOff,
                        LayerFrozen = sampLine.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, sampLine.ObjectId, objectTheme);
                }
            }
            if (this.SaveCorridors)
            {
                foreach (CorridorStatic corridor in Corridors)
                {
                    // Corridors and surfaces are the only kinds that store their own rebuild flag.
                    // All others store false.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = corridor.StyleHandle.ToString(),
                        LayerHandle = corridor.LayerHandle.ToString(),
                        LayerColor = corridor.LayerColor,
                        LayerOff = corridor.LayerOff,
                        LayerFrozen = corridor.LayerFrozen,
                        AutoRebuild = corridor.AutoRebuild,
                        CodeSetHandle = corridor.CodeSetHandle
                    };
                    this.SaveThemeToObject(tr, themeID, corridor.ObjectId, objectTheme);
                }
            }
            if (this.SaveIntersections)
            {
                foreach (IntersectionStatic intersection in Intersections)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = intersection.StyleHandle.ToString(),
                        LayerHandle = intersection.LayerHandle.ToString(),
                        LayerColor = intersection.LayerColor,
                        LayerOff = intersection.LayerOff,
                        LayerFrozen = intersection.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, intersection.ObjectId, objectTheme);
                }
            }
            if (this.SaveProfilesViews)
            {
                foreach (ProfileViewStatic pview in ProfileViews)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = pview.StyleHandle.ToString(),
                        LayerHandle = pview.LayerHandle.ToString(),
                        LayerColor = pview.LayerColor,
                        LayerOff = pview.LayerOff,
                        LayerFrozen = pview.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, pview.ObjectId, objectTheme);
                }
            }
            if (this.SaveProfiles)
            {
                foreach (ProfileStatic profile in Profiles)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = profile.StyleHandle.ToString(),
                        LayerHandle = profile.LayerHandle.ToString(),
                        LayerColor = profile.LayerColor,
                        LayerOff = profile.LayerOff,
                        LayerFrozen = profile.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, profile.ObjectId, objectTheme);
                }
            }
            if (this.SaveSectionsViews)
            {
                foreach (SectionViewStatic sview in SectionViews)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = sview.StyleHandle.ToString(),
                        LayerHandle = sview.LayerHandle.ToString(),
                        LayerColor = sview.LayerColor,
                        LayerOff = sview.LayerOff,
                        LayerFrozen = sview.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, sview.ObjectId, objectTheme);
                }
            }
            if (this.SaveSections)
            {
                foreach (SectionStatic section in Sections)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = section.StyleHandle.ToString(),
                        LayerHandle = section.LayerHandle.ToString(),
                        LayerColor = section.LayerColor,
                        LayerOff = section.LayerOff,
                        LayerFrozen = section.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, section.ObjectId, objectTheme);
                }
            }
            if (this.SavePipes)
            {
                foreach (PipeStatic pipe in Pipes)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = pipe.StyleHandle.ToString(),
                        LayerHandle = pipe.LayerHandle.ToString(),
                        LayerColor = pipe.LayerColor,
                        LayerOff = pipe.LayerOff,
                        LayerFrozen = pipe.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, pipe.ObjectId, objectTheme);
                }
            }
            if (this.SaveStructures)
            {
                foreach (StructureStatic s in Structures)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = s.StyleHandle.ToString(),
                        LayerHandle = s.LayerHandle.ToString(),
                        LayerColor = s.LayerColor,
                        LayerOff = s.LayerOff,
                        LayerFrozen = s.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, s.ObjectId, objectTheme);
                }
            }
            if (this.SaveLabels)
            {
                foreach(C3DObjectStatic l in Labels)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = l.StyleHandle.ToString(),
                        LayerHandle = l.LayerHandle.ToString(),
                        LayerColor = l.LayerColor,
                        LayerOff = l.LayerOff,
                        LayerFrozen = l.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, l.ObjectId, objectTheme);
                }
                foreach (SurfaceContourLabelGroupStatic labelContour in LabelsSurfaceContours)
                {
                    // The minor contour label style takes the main style slot and the major one
                    // takes the secondary slot.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = labelContour.MinorContourStyleHandle.ToString(),
                        LayerHandle = labelContour.LayerHandle.ToString(),
                        LayerColor = labelContour.LayerColor,
                        LayerOff = labelContour.LayerOff,
                        LayerFrozen = labelContour.LayerFrozen,
                        AutoRebuild = false,
                        CodeSetHandle = labelContour.MajorContourStyleHandle.ToString()
                    };
                    this.SaveThemeToObject(tr, themeID, labelContour.ObjectId, objectTheme);
                }
            }
            if (this.SaveTables)
            {
                foreach (C3DObjectStatic l in Tables)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = l.StyleHandle.ToString(),
                        LayerHandle = l.LayerHandle.ToString(),
                        LayerColor = l.LayerColor,
                        LayerOff = l.LayerOff,
                        LayerFrozen = l.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, l.ObjectId, objectTheme);
                }
                foreach (CogoPointTableStatic table in TablesCogoPoint)
                {
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = table.StyleHandle.ToString(),
                        LayerHandle = table.LayerHandle.ToString(),
                        LayerColor = table.LayerColor,
                        LayerOff = table.LayerOff,
                        LayerFrozen = table.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, table.ObjectId, objectTheme);
                }
            }
            if (this.SaveAcadObjects)
            {
                foreach(ACADobjectStatic l in AcadObjects)
                {
                    // A null StyleHandle is written as "NONE" by SaveThemeToObject.
                    ObjectTheme objectTheme = new ObjectTheme()
                    {
                        StyleHandle = null,
                        LayerHandle = l.LayerHandle.ToString(),
                        LayerColor = l.LayerColor,
                        LayerOff = l.LayerOff,
                        LayerFrozen = l.LayerFrozen,
                        AutoRebuild = false
                    };
                    this.SaveThemeToObject(tr, themeID, l.ObjectId, objectTheme);
                }
            }
        }

        /// <summary>
        /// Creates or overwrites one object's record for a theme in the object's extension
        /// dictionary. It creates that dictionary first if the object has none. Both branches build
        /// the same eight-value layout, so a record always has the shape GetThemeStyle expects.
        /// </summary>
        public void SaveThemeToObject(Transaction tr, string themeID, ObjectId objectId, ObjectTheme objectTheme)
        {
            //Get object extension dictionary
            DBObject curObject = tr.GetObject(objectId, OpenMode.ForRead);
            // The object is opened for read first. It is upgraded only when a dictionary has to be
            // created.
            ObjectId dictId = curObject.ExtensionDictionary;
            if (dictId == ObjectId.Null)
            {
                // The object has to be open for write before an extension dictionary can be
                // created on it.
                curObject.UpgradeOpen();
                curObject.CreateExtensionDictionary();
                // The id is read again, because it was Null before the dictionary existed.
                dictId = curObject.ExtensionDictionary;
            }
            
            //Get this dictionary
            DBDictionary curDict = (DBDictionary)tr.GetObject(dictId, OpenMode.ForRead);
            //Check if theme exists on this object
            string themeDictName = CTDthemeDictionary + "_" + themeID;
            
            // The first save of a theme creates the record. Later saves overwrite its data in
            // place under the same key.
            if (!curDict.Contains(themeDictName))
            {
                // The object's dictionary is upgraded only when a new key has to be added.
                curDict.UpgradeOpen();
                Xrecord theme = new Xrecord();
                // Per-object record layout: 0 style handle, 1 layer handle, 2 colour-is-ACI flag,
                // 3 colour (ACI index or "R,G,B"), 4 layer off, 5 layer frozen, 6 auto rebuild, 7
                // code set or secondary style handle. GetThemeStyle reads these same indices, so
                // the two must change together.
                TypedValue[] values = new TypedValue[8];
                // The "NONE" text keeps slot 0 present when an object has no style, so the later
                // indices do not shift.
                if (objectTheme.StyleHandle != null)
                {
                    values[0] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.StyleHandle.ToString());
                }
                else
                {
                    values[0] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "NONE");
                }

                if (objectTheme.LayerHandle != null)
                {
                    values[1] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.LayerHandle.ToString());
                }
                else
                {
                    values[1] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "NONE");
                }

                // This null check covers snapshot entries that carry no colour.
                if (objectTheme.LayerColor != null)
                {
                    // The ACI flag is stored as 0 or 1 in an Int16. The reader turns it back into
                    // a bool with Convert.ToBoolean.
                    values[2] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerColor.IsByAci));
                    if (objectTheme.LayerColor.IsByAci)
                    {
                        values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.LayerColor.ColorIndex.ToString());
                    }
                    else
                    {
                        // A true colour is stored as text, for example 255,128,0. The reader
                        // splits this on commas into three bytes.
                        string colorString = objectTheme.LayerColor.Red.ToString() + "," 
                            + objectTheme.LayerColor.Green.ToString() + "," 
                            + objectTheme.LayerColor.Blue.ToString();
                        values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, colorString);
                    }
                }
                else
                {
                    //Set as byLayer
                    values[2] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(true));
                    // When an object has no layer colour recorded, the record gets ACI 7 with the
                    // ACI flag set.
                    values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "7");
                }
                // Bools are stored as 0 or 1 in Int16 slots. For example, a frozen layer gives 1
                // in slot 5.
                values[4] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerOff));
                values[5] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerFrozen));
                values[6] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.AutoRebuild));
                // The secondary handle is written with the handle group code. For kinds without
                // one, it is null.
                values[7] = new TypedValue((int)DxfCode.ExtendedDataHandle, objectTheme.CodeSetHandle);
                ResultBuffer resultBuffer = new ResultBuffer(values);
                theme.Data = resultBuffer;
                // The record is stored under the theme key and then registered with the
                // transaction, so the commit writes it.
                curDict.SetAt(themeDictName, theme);
                tr.AddNewlyCreatedDBObject(theme, true);
            }
            else
            {
                // The existing record is opened for write and its whole Data is replaced. No old
                // value from an earlier save is kept.
                Xrecord theme = (Xrecord)tr.GetObject(curDict.GetAt(themeDictName), OpenMode.ForWrite);
                // This builds the same eight slots in the same order as the creation branch above.
                TypedValue[] values = new TypedValue[8];
                if (objectTheme.StyleHandle != null)
                {
                    values[0] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.StyleHandle.ToString());
                }
                else
                {
                    values[0] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "NONE");
                }

                if (objectTheme.LayerHandle != null)
                {
                    values[1] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.LayerHandle.ToString());
                }
                else
                {
                    values[1] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "NONE");
                }

                if (objectTheme.LayerColor != null)
                {
                    values[2] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerColor.IsByAci));
                    if (objectTheme.LayerColor.IsByAci)
                    {
                        values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, objectTheme.LayerColor.ColorIndex.ToString());
                    }
                    else
                    {
                        string colorString = objectTheme.LayerColor.Red.ToString() + ","
                            + objectTheme.LayerColor.Green.ToString() + ","
                            + objectTheme.LayerColor.Blue.ToString();
                        values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, colorString);
                    }
                }
                else
                {
                    //Set as byLayer
                    values[2] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(true));
                    values[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, "7");
                }
                values[4] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerOff));
                values[5] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.LayerFrozen));
                values[6] = new TypedValue((int)DxfCode.ExtendedDataInteger16, Convert.ToInt16(objectTheme.AutoRebuild));
                values[7] = new TypedValue((int)DxfCode.ExtendedDataHandle, objectTheme.CodeSetHandle);
                ResultBuffer resultBuffer = new ResultBuffer(values);
                theme.Data = resultBuffer;
            }
        }

        /// <summary>
        /// Applies a stored colour, off state and frozen state to one layer record. Every apply
        /// loop calls it after moving an object to that layer.
        /// </summary>
        public void EditLayerProperties(Transaction tr, ObjectId layerId, Color layerColor, bool layerOff, bool layerFrozen)
        {
            // The layer record is only edited while it is opened for write inside the caller's
            // transaction. Nothing is committed here.
            using (LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForWrite))
            {
                // Locked layers and the layers named "0" and "defpoints" are never recoloured,
                // switched off or frozen. The name comparison is exact and case-sensitive.
                if (!ltr.IsLocked && ltr.Name != "0" && ltr.Name != "defpoints")
                {
                    // For example, a layer named "DEFPOINTS" in capitals does not match the exact
                    // "defpoints" comparison, so it is edited like any other layer.
                    ltr.Color = layerColor;
                    ltr.IsOff = layerOff;
                    ltr.IsFrozen = layerFrozen;
                }
            }
        }

        /// <summary>
        /// This explicit implementation passes disposal on to the palette base class.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposal is passed on to the palette base class.
            base.Dispose();
        }
    }
}
