/*
 * Holds one saved theme as plain settable properties with no logic: three text fields and one bool
 * flag for each setting or object kind. The strings stay null and the flags stay false until
 * something sets them.
 */
namespace TordeLor.ThemeManager
{
    /// <summary>
    /// A saved theme as listed in the palette: its key in the theme dictionary, its name, and the
    /// object kinds and settings it was saved with.
    /// </summary>
    public class ThemeEntry
    {
        /// <summary>
        /// ThemeId is the dictionary key, not ThemeName. Nothing here checks either value for null
        /// or for uniqueness.
        /// </summary>
        public string ThemeId { get; set; }
        public string ThemeName { get; set; }
        public string ThemeDescription { get; set; }

        /// <summary>
        /// Each flag is independent and defaults to false, so an object initializer that leaves one
        /// out gives an entry where that flag reads as off.
        /// </summary>
        public bool SettingViewports { get; set; }
        public bool SettingStyles { get; set; }
        public bool SettingLayers { get; set; }
        public bool SettingLabels { get; set; }
        public bool SettingTables { get; set; }
        public bool SettingRebuildState { get; set; }
        public bool SettingAlignments { get; set; }
        public bool SettingAssemblies { get; set; }
        public bool SettingSurfaces { get; set; }
        public bool SettingCogoPoints { get; set; }
        public bool SettingCogoPointGroups { get; set; }
        public bool SettingFeatureLines { get; set; }
        public bool SettingParcels { get; set; }
        public bool SettingSampleLines { get; set; }
        public bool SettingCorridors { get; set; }
        public bool SettingIntersections { get; set; }
        public bool SettingProfileViews { get; set; }
        public bool SettingProjections { get; set; }
        public bool SettingProfiles { get; set; }
        public bool SettingSectionViews { get; set; }
        public bool SettingSections { get; set; }
        public bool SettingPipes { get; set; }
        public bool SettingStructures { get; set; }
        public bool SettingGradings { get; set; }
        public bool SettingAcadObjects { get; set; }
    }
}
