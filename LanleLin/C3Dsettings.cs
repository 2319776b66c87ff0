/*
 * Reads the active document's Civil 3D drawing settings and command settings and turns them into
 * layer names, name templates, style ids or style objects. A layer name is built from an object
 * layer setting's base name plus its prefix or suffix modifier. Style ids read from command
 * settings are resolved to an ObjectId in the active AutoCAD database through their handle. Every
 * method fetches the active documents again on each call and keeps no state, so results follow
 * whichever drawing is active. The two methods that return style objects open them for read
 * through the database's transaction manager.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;


namespace LanleLin
{
    public class C3Dsettings
    {
        //*********  SETTINGS FUNCTIONS *************
        public static string GetC3DobjectLayerFormat(
            SettingsObjectLayerType settingsObjectLayerType,
            string objectName = "DEFAULT")
        {
            // DRAWING SETTINGS
            CivilDocument doc = CivilApplication.ActiveDocument;
            SettingsDrawing drwSett = doc.Settings.DrawingSettings;
            string baseLayerName = drwSett.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).LayerName.ToString();
            ObjectLayerModifierType modifierType = drwSett.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).Modifier;
            string modifierValue = drwSett.ObjectLayerSettings.GetObjectLayerSetting(settingsObjectLayerType).ModifierValue.ToString();
            string layerNameFormated = baseLayerName;
            // With a Suffix modifier, the configured modifier value is appended unless objectName
            // is something other than the literal "DEFAULT", which is the parameter's default. In
            // that case objectName is appended instead. For example, base "C-ROAD" with value "-A"
            // gives "C-ROAD-A", while objectName "X" gives "C-ROADX". A null objectName throws on
            // the Equals call.
            if (modifierType == ObjectLayerModifierType.Suffix)
            {
                if (objectName.Equals("DEFAULT"))
                {
                    layerNameFormated = baseLayerName + modifierValue;
                }
                else
                {
                    layerNameFormated = baseLayerName + objectName;
                }
            }
            // The Prefix branch mirrors the suffix one but puts the text before the base name. Any
            // other modifier type leaves the base layer name unchanged.
            if (modifierType == ObjectLayerModifierType.Prefix)
            {
                if (objectName.Equals("DEFAULT"))
                {
                    layerNameFormated = modifierValue + baseLayerName;
                }
                else
                {
                    layerNameFormated = objectName + baseLayerName;
                }
            }
            return layerNameFormated;
        }

        //*********  SETTINGS PROFILE VIEW *************
        public static ObjectId GetC3DdefaultStyleProfile()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            SettingsCmdCreateProfileLayout settingsProfLayout = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
            // Only the handle of the stored style id is kept, and it is resolved back against the
            // active drawing's database. The false argument asks GetObjectId not to create a new
            // id when the handle is unknown.
            Handle handle = settingsProfLayout.StyleSettings.ProfileStyleId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }
        public static ObjectId GetC3DdefaultStyleProfileViewId()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            SettingsCmdCreateProfileView settingsProfileView = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
            // Same handle lookup as in GetC3DdefaultStyleProfile, here applied to the profile view
            // style from the create profile view command settings.
            Handle handle = settingsProfileView.Styles.ProfileViewStyleId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }
        public static ProfileViewStyle GetC3DdefaultStyleProfileViewStyle()
        {
            ProfileViewStyle profVwstyle = null;
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsCmdCreateProfileView settingsProfView = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
            // Unlike the Id methods, this uses the id from the settings as it is, without the
            // handle round trip through the database.
            ObjectId styleId = settingsProfView.Styles.ProfileViewStyleId.Value;
            try
            {
                // The style is opened in the caller's transaction, so it stays open as long as
                // that transaction does; with none active the read fails and null is returned.
                profVwstyle = db.TransactionManager.GetObject(styleId, OpenMode.ForRead) as ProfileViewStyle;
            }
            catch (Exception ex)
            {
                // The error text goes to the active editor's command line, so the caller only
                // learns of the failure through the null result.
                ed.WriteMessage(ex.Message);
                return null;
            }

            return profVwstyle;
        }
        public static ObjectId GetC3DdefaultStyleProfileViewBandSetId()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            SettingsCmdCreateProfileView settingsProfView = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
            // Same handle lookup, applied to the band set style stored in the create profile view
            // command settings.
            Handle handle = settingsProfView.Styles.ProfileViewBandStyleId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }
        public static ProfileViewBandSetStyle GetC3DdefaultStyleProfileViewBandSetStyle()
        {
            ProfileViewBandSetStyle bandSetStyle = null;
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsCmdCreateProfileView settingsProfView = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileView>();
            ObjectId styleId = settingsProfView.Styles.ProfileViewBandStyleId.Value;
            try
            {
                // Opened in the caller's transaction, as the profile view style above. The cast
                // with "as" yields null when the id does not point to a ProfileViewBandSetStyle,
                // so callers must handle null here as well as after the catch.
                bandSetStyle = db.TransactionManager.GetObject(styleId, OpenMode.ForRead) as ProfileViewBandSetStyle;
            }
            catch (Exception ex)
            {
                ed.WriteMessage(ex.Message);
                return null;
            }

            return bandSetStyle;
        }
        //*********  SETTINGS PROFILE *************
        public static string GetProfileNameFormat(string objectName = "DEFAULT")
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsCmdCreateProfileLayout settingsProfLayout = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
            // Returns the template text exactly as stored in the profile layout command settings,
            // without filling in any of its fields.
            string profileNameFormat = settingsProfLayout.DefaultNameFormat.ProfileNameTemplate.Value.ToString();
            return profileNameFormat;
        }

        //*********  SETTINGS ALIGNEMENT *************
        public static ObjectId GetC3DdefaultStyleAlignmentId()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            SettingsCmdCreateAlignmentLayout settAlignement = civilDoc.Settings.GetSettings<SettingsCmdCreateAlignmentLayout>();
            // Same handle lookup, applied to the default alignment style of the create alignment
            // layout command settings.
            Handle handle = settAlignement.StyleSettings.AlignmentStyleId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }
        public static ObjectId GetC3DdefaultStyleAlignmentLabelSetId()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            SettingsCmdCreateAlignmentLayout settAlignement = civilDoc.Settings.GetSettings<SettingsCmdCreateAlignmentLayout>();
            // The alignment label set id comes from the same alignment layout settings object and
            // is resolved the same way.
            Handle handle = settAlignement.StyleSettings.AlignmentLabelSetId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }
        public static ObjectId GetC3DdefaultStyleProfileLabelSet()
        {
            // DOCUMENT
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // DRAWING SETTINGS
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectId styleId = ObjectId.Null;
            // Whatever the variable name suggests, this reads the profile layout command settings,
            // the same type GetC3DdefaultStyleProfile reads, and takes its profile label set id.
            SettingsCmdCreateProfileLayout settAlignement = civilDoc.Settings.GetSettings<SettingsCmdCreateProfileLayout>();
            Handle handle = settAlignement.StyleSettings.ProfileLabelSetId.Value.Handle;
            styleId = db.GetObjectId(false, handle, 0);
            return styleId;
        }

        //*********  SETTINGS AUTRE Objet ************* 


        public static string GetCorridorLayerFormat(string objectName = "DEFAULT")
        {
            // DRAWING SETTINGS
            CivilDocument doc = CivilApplication.ActiveDocument;
            SettingsDrawing drwSett = doc.Settings.DrawingSettings;
            string baseLayerName = drwSett.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).LayerName.ToString();
            string modifierType = drwSett.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).Modifier.ToString();
            string modifierValue = drwSett.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Corridor).ModifierValue.ToString();
            string layerNameFormated = baseLayerName;
            // Here the modifier is compared by its enum name as text rather than by the enum
            // value. The branches run only when ToString gives exactly "Suffix" or "Prefix".
            // Otherwise the logic matches GetC3DobjectLayerFormat for the Corridor layer type.
            if (modifierType.Equals( "Suffix"))
            {
                if (objectName.Equals("DEFAULT"))
                {
                    layerNameFormated = baseLayerName + modifierValue;
                }
                else
                {
                    layerNameFormated = baseLayerName + objectName;
                }
            }
            if (modifierType.Equals("Prefix"))
            {
                if (objectName.Equals("DEFAULT"))
                {
                    layerNameFormated = modifierValue + baseLayerName;
                }
                else
                {
                    layerNameFormated = objectName + baseLayerName;
                }
            }
            return layerNameFormated;
        }

        public static string GetCorridorBaseLineNameFormat(string objectName = "DEFAULT")
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsCorridor settCorridor = civilDoc.Settings.GetSettings<SettingsCorridor>();
            // Returns the corridor baseline name template from the corridor settings as raw text,
            // with no fields filled in.
            string corridorBaseLineNameFormat = settCorridor.NameFormat.CorridorBaseline.Value.ToString();
            return corridorBaseLineNameFormat;
        }
        public static string GetCorridorRegionNameFormat(string objectName = "DEFAULT")
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            SettingsCorridor settCorridor = civilDoc.Settings.GetSettings<SettingsCorridor>();
            // Same approach for the corridor region name template.
            string corridorRegionNameFormat = settCorridor.NameFormat.CorridorRegion.Value.ToString();
            return corridorRegionNameFormat;
        }
    }
}
