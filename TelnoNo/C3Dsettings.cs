using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using System;

/// <summary>
/// Static readers of the Civil 3D settings of whichever drawing is active at call time, so
/// switching drawings between calls changes the results.
/// </summary>
public class C3Dsettings
{
    /// <summary>
    /// objectName "DEFAULT" keeps the drawing's own modifier value; any other name takes its place.
    /// The comparison is ordinal and case-sensitive, so "default" counts as a name, and a null
    /// objectName throws.
    /// </summary>
    public static string GetC3DobjectLayerFormat(SettingsObjectLayerType settingsObjectLayerType, string objectName = "DEFAULT")
    {
        SettingsDrawing sdw = CivilApplication.ActiveDocument.Settings.DrawingSettings;
        // layer name
        string layerName = sdw.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).LayerName.ToString();
        // layer name modifier
        ObjectLayerModifierType layerModifier = sdw.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).Modifier;
        // modifier value
        string modifierValue = sdw.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).ModifierValue.ToString();
        // With any modifier other than Suffix or Prefix, the layer name is returned unchanged and
        // objectName is ignored.
        string layerNameFormat = layerName;
        if (layerModifier == ObjectLayerModifierType.Suffix)
        {
            if (objectName.Equals("DEFAULT"))
            {
                layerNameFormat = layerName + modifierValue;
            }
            else
            {
                // No separator is inserted: layer "C-ROAD" with suffix name "A1" gives "C-ROADA1".
                layerNameFormat = layerName + objectName;
            }
        }
        if (layerModifier == ObjectLayerModifierType.Prefix)
        {
            if (objectName.Equals("DEFAULT"))
            {
                // Example: modifier value "X-" and layer "C-ROAD" give "X-C-ROAD".
                layerNameFormat = modifierValue + layerName;
            }
            else
            {
                layerNameFormat = objectName + layerName;
            }
        }
        return layerNameFormat;
    }

    /// <summary>
    /// Get <C3D Default Style for profile>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleProfile()
    {
        // Takes the database from the MDI active document while the settings come from the Civil
        // active document; both are expected to be the same drawing.
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        // Read from the profile-layout command settings, so this is the style used when that
        // command creates profiles.
        SettingsProfile p1 = (SettingsProfile)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
        // Goes through the handle so the id is looked up in the database taken from the MDI active
        // document.
        Handle val = p1.StyleSettings.ProfileStyleId.Value.Handle;
        ObjectId mProfileStyleId = db.GetObjectId(false, val, 0);
        return mProfileStyleId;
    }

    /// <summary>
    /// Get <C3D Default Style for profile view>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleProfileViewId()
    {
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        SettingsProfileView p1 = (SettingsProfileView)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
        Handle val = p1.Styles.ProfileViewStyleId.Value.Handle;
        ObjectId mProfileViewStyleId = db.GetObjectId(false, val, 0);
        return mProfileViewStyleId;
    }

    /// <summary>
    /// Get <C3D Default Style for profile view>
    /// </summary>
    public static Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle GetC3DdefaultStyleProfileViewStyle()
    {
        // Returns null when the read fails and also when the id does not refer to a
        // ProfileViewStyle.
        Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle mProfileViewStyle = null;
        // Get the current Document
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        // Get the document Database
        Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
        // Get the document Editor
        Editor ed = doc.Editor;
        // Get the current C3D document
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        // Get the settings for profile view creation
        SettingsProfileView p1 = (SettingsProfileView)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
        // Get the profile view style
        ObjectId mProfileViewStyleId = p1.Styles.ProfileViewStyleId.Value;
        // Only the object read is guarded; errors from the settings lookups above reach the
        // caller.
        try
        {
            // Opened in the caller's transaction, so the style stays open as long as that
            // transaction does; with none active the read fails and null is returned. The as-cast
            // yields null on a type mismatch instead of throwing.
            mProfileViewStyle = db.TransactionManager.GetObject(mProfileViewStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle;
        }
        catch (System.Exception es)
        {
            // The error text goes to the command line and the caller only sees null.
            ed.WriteMessage(es.Message);
            return null;
        }
        return mProfileViewStyle;
    }

    /// <summary>
    /// Get <C3D Default Style for profile view band set>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleProfileViewBandSetId()
    {
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        SettingsProfileView p1 = (SettingsProfileView)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
        // Get the band set style
        Handle val = p1.Styles.ProfileViewBandStyleId.Value.Handle;
        // Get the ID
        ObjectId mProfileViewBandStyleId = db.GetObjectId(false, val, 0);
        return mProfileViewBandStyleId;
    }

    /// <summary>
    /// Get <C3D Default Style for profile view band set>
    /// </summary>
    public static Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle GetC3DdefaultStyleProfileViewBandSetStyle()
    {
        // Same rules as the profile view style reader: null on failure or on a type mismatch.
        Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle mProfileViewBandSetStyle = null;
        // Get the current Document
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        // Get the document Database
        Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
        // Get the document Editor
        Editor ed = doc.Editor;
        // Get the current C3D document
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        // Get the settings for profile view creation
        SettingsProfileView p1 = (SettingsProfileView)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
        // Get the band set style
        ObjectId mProfileViewBandStyleId = p1.Styles.ProfileViewBandStyleId.Value;
        // Exceptions from the settings reads above are not caught here.
        try
        {
            // Opened in the caller's transaction, as the profile view style above.
            mProfileViewBandSetStyle = db.TransactionManager.GetObject(mProfileViewBandStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle;
        }
        catch (System.Exception es)
        {
            ed.WriteMessage(es.Message);
            return null;
        }
        return mProfileViewBandSetStyle;
    }

    /// <summary>
    /// Get the Profile Name Format
    /// </summary>
    public static string GetProfileNameFormat(string objectName = "DEFAULT")
    {
        CivilDocument civilDoc1 = CivilApplication.ActiveDocument;
        // Get the settings for profile creation
        SettingsProfile profilePropSet = (SettingsProfile)civilDoc1.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
        // Returns the template text as stored in the profile-layout command settings.
        var format = profilePropSet.DefaultNameFormat.ProfileNameTemplate.Value.ToString();

        return format;
    }

    /// <summary>
    /// Get <C3D Default Style for alignment>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleAlignmentId()
    {
        // Get the object data
        Autodesk.AutoCAD.ApplicationServices.Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        // Getting projects settings
        SettingsAlignment p1 = (SettingsAlignment)civilDoc.Settings.GetSettings<SettingsCmdCreateAlignmentLayout>();
        Handle val = p1.StyleSettings.AlignmentStyleId.Value.Handle;
        // Looked up by handle in the database of the MDI active document.
        ObjectId mAlignmentStyleId = db.GetObjectId(false, val, 0);
        return mAlignmentStyleId;
    }

    /// <summary>
    /// Get <C3D Default Label Set for alignment>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleAlignmentLabelSetId()
    {
        // Get the object data
        Autodesk.AutoCAD.ApplicationServices.Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        // Getting projects settings
        SettingsAlignment p1 = (SettingsAlignment)civilDoc.Settings.GetSettings<SettingsCmdCreateAlignmentLayout>();
        // The label set comes from the same alignment-layout settings as the alignment style.
        Handle val = p1.StyleSettings.AlignmentLabelSetId.Value.Handle;
        ObjectId mAlignmentLabelSetId = db.GetObjectId(false, val, 0);
        return mAlignmentLabelSetId;
    }


    /// <summary>
    /// Get <C3D Default Label Set for profile>
    /// </summary>
    public static ObjectId GetC3DdefaultStyleProfileLabelSet()
    {
        Document doc = AcAp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        SettingsProfile p1 = (SettingsProfile)civilDoc.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
        // Taken from the profile-layout command settings, the same source as the default profile
        // style.
        Handle val = p1.StyleSettings.ProfileLabelSetId.Value.Handle;
        ObjectId mProfileLabelSetId = db.GetObjectId(false, val, 0);
        return mProfileLabelSetId;
    }

    /// <summary>
    /// Get layer name.
    /// </summary>
    public static string GetCorridorLayerFormat(string objectName = "DEFAULT")
    {
        // Gives the same result as GetC3DobjectLayerFormat with SettingsObjectLayerType.Corridor,
        // but compares the modifier by its enum member name.
        SettingsDrawing sdw = CivilApplication.ActiveDocument.Settings.DrawingSettings;
        // layer name
        string layerName = sdw.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).LayerName.ToString();
        // layer name modifier
        string layerModifier = sdw.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).Modifier.ToString();
        // modifier value
        string modifierValue = sdw.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).ModifierValue.ToString();
        string layerNameFormat = layerName;
        // Relies on the enum's ToString giving exactly "Suffix" or "Prefix"; any other name leaves
        // the plain layer name.
        if (layerModifier.Equals("Suffix"))
        {
            if (objectName.Equals("DEFAULT"))
            {
                layerNameFormat = layerName + modifierValue;
            }
            else
            {
                layerNameFormat = layerName + objectName;
            }
        }
        if (layerModifier.Equals("Prefix"))
        {
            if (objectName.Equals("DEFAULT"))
            {
                layerNameFormat = modifierValue + layerName;
            }
            else
            {
                layerNameFormat = objectName + layerName;
            }
        }
        return layerNameFormat;
    }

    public static string GetCorridorBaseLineNameFormat(string objectName = "DEFAULT")
    {
        CivilDocument civilDoc1 = CivilApplication.ActiveDocument;
        // Corridor settings are requested directly, with no command-settings cast.
        SettingsCorridor settingsC = civilDoc1.Settings.GetSettings<SettingsCorridor>();
        var format = settingsC.NameFormat.CorridorBaseline.Value.ToString();
        return format;
    }

    public static string GetCorridorRegionNameFormat(string objectName = "DEFAULT")
    {
        CivilDocument civilDoc1 = CivilApplication.ActiveDocument;
        SettingsCorridor settingsC = civilDoc1.Settings.GetSettings<SettingsCorridor>();
        var format = settingsC.NameFormat.CorridorRegion.Value.ToString();
        return format;
    }
}
