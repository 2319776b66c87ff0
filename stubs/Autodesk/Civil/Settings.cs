// Stand-in for the CAD host's .NET API (Autodesk.Civil.Settings): drawing and command settings, kept in the drawing.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.Settings
{
    /// <summary>
    /// Settings read and write values in a shared settings store through keys built from dotted
    /// prefixes, passing each key a default. Every nested group (object layers, unit zone, styles,
    /// name formats) is built fresh on each read and bound to its parent's prefix plus a segment
    /// such as "Styles.", so all instances reach the same keys. The default layer is "C-" plus the
    /// upper-cased object type, for example C-PIPENETWORK. The default drawing units come from the
    /// drawing's Insunits: feet, US survey feet or inches give Feet, and anything else gives
    /// Meters.
    /// </summary>
    public enum DrawingUnitType { Feet = 1, Meters = 2 }

    public enum SettingsObjectLayerType
    {
        Alignment = 0, AlignmentLabeling = 1, AlignmentReferences = 2, Corridor = 3, CorridorSection = 4, FeatureLine = 5,
        ProfileLayoutLines = 6, Profile = 7, ProfileView = 8, Surface = 9, VolumeSurface = 10, TinSurface = 11, Parcel = 12,
        PipeNetwork = 13, Pipe = 14, Structure = 15, Point = 16, PointTable = 17, SampleLine = 18, SectionView = 19, Assembly = 20
    }
    public enum ObjectLayerModifierType { None = 0, Prefix = 1, Suffix = 2, Equals = 3 }

    public class ObjectLayerSetting
    {
        private readonly SettingsStore store;
        private readonly string prefix;
        internal ObjectLayerSetting(SettingsStore store, string prefix, string layer) { this.store = store; this.prefix = prefix; defaultLayer = layer; }
        private readonly string defaultLayer;
        public PropertyLayer LayerName => new PropertyLayer(store, prefix + "Layer", defaultLayer);
        public ObjectLayerModifierType Modifier { get => store.Get(prefix + "Modifier", ObjectLayerModifierType.None); set => store.Set(prefix + "Modifier", value); }
        public string ModifierValue { get => store.Get(prefix + "ModifierValue", ""); set => store.Set(prefix + "ModifierValue", value); }
        public bool Locked { get; set; }
    }

    public class PropertyLayer : Property<string>
    {
        internal PropertyLayer(SettingsStore s, string k, string d) : base(s, k, d) { }
    }

    public class SettingsObjectLayers : TreeOidWrapper
    {
        public ObjectLayerSetting GetObjectLayerSetting(SettingsObjectLayerType settingsType) =>
            new ObjectLayerSetting(Store, Prefix + settingsType + ".", "C-" + settingsType.ToString().ToUpperInvariant());
    }

    public class SettingsUnitZone : TreeOidWrapper
    {
        public DrawingUnitType DrawingUnits { get => Store.Get(Prefix + "DrawingUnits", Store.Database.Insunits == UnitsValue.Feet || Store.Database.Insunits == UnitsValue.USSurveyFeet || Store.Database.Insunits == UnitsValue.Inches ? DrawingUnitType.Feet : DrawingUnitType.Meters); set => Store.Set(Prefix + "DrawingUnits", value); }
        public bool ScaleObjectsFromOtherDrawings { get; set; }
        public double DrawingScale { get => Store.Get(Prefix + "DrawingScale", 1000.0); set => Store.Set(Prefix + "DrawingScale", value); }
        public string CoordinateSystemCode { get => Store.Get(Prefix + "CoordinateSystemCode", ""); set => Store.Set(Prefix + "CoordinateSystemCode", value); }
    }

    public class SettingsTransformation : TreeOidWrapper
    {
        public double GridScaleFactor { get => Store.Get(Prefix + "GridScaleFactor", 1.0); set => Store.Set(Prefix + "GridScaleFactor", value); }
        public double Rotation { get => Store.Get(Prefix + "Rotation", 0.0); set => Store.Set(Prefix + "Rotation", value); }
    }

    public class SettingsDrawing : TreeOidWrapper
    {
        public SettingsObjectLayers ObjectLayerSettings { get { var s = new SettingsObjectLayers(); s.Bind(Store, Prefix + "ObjectLayers."); return s; } }
        public SettingsUnitZone UnitZoneSettings { get { var s = new SettingsUnitZone(); s.Bind(Store, Prefix + "UnitZone."); return s; } }
        public SettingsTransformation TransformationSettings { get { var s = new SettingsTransformation(); s.Bind(Store, Prefix + "Transformation."); return s; } }
    }

    public class SettingsStyles : TreeOidWrapper
    {
        public PropertyObjectId AlignmentStyleId => Id("AlignmentStyleId");
        public PropertyObjectId AlignmentLabelSetId => Id("AlignmentLabelSetId");
        public PropertyObjectId ProfileStyleId => Id("ProfileStyleId");
        public PropertyObjectId ProfileLabelSetId => Id("ProfileLabelSetId");
        public PropertyObjectId ProfileViewStyleId => Id("ProfileViewStyleId");
        public PropertyObjectId ProfileViewBandStyleId => Id("ProfileViewBandStyleId");
        public PropertyObjectId SurfaceStyleId => Id("SurfaceStyleId");
        public PropertyObjectId CorridorStyleId => Id("CorridorStyleId");
    }

    public class SettingsNameFormat : TreeOidWrapper
    {
        public PropertyString CorridorBaseline => Text("CorridorBaseline", "Baseline (<[Next Counter(CP)]>)");
        public PropertyString CorridorRegion => Text("CorridorRegion", "RG - <[Baseline Profile Name]> - (<[Next Counter(CP)]>)");
        public PropertyString Corridor => Text("Corridor", "Corridor - (<[Next Counter(CP)]>)");
        public PropertyString ProfileNameTemplate => Text("ProfileNameTemplate", "<[Parent Alignment(CP)]> - <[Next Counter(CP)]>");
        public PropertyString AlignmentNameTemplate => Text("AlignmentNameTemplate", "Alignment - (<[Next Counter(CP)]>)");
    }

    public abstract class SettingsForFeature : TreeOidWrapper
    {
        private SettingsStyles Sub() { var s = new SettingsStyles(); s.Bind(Store, Prefix + "Styles."); return s; }
        public SettingsStyles StyleSettings => Sub();
        public SettingsStyles Styles => Sub();
    }

    public class SettingsAlignment : SettingsForFeature { }
    public class SettingsCmdCreateAlignmentLayout : SettingsAlignment { }
    public class SettingsProfile : SettingsForFeature
    {
        public SettingsNameFormat DefaultNameFormat { get { var s = new SettingsNameFormat(); s.Bind(Store, Prefix + "NameFormat."); return s; } }
    }
    public class SettingsCmdCreateProfileLayout : SettingsProfile { }
    public class SettingsProfileView : SettingsForFeature { }
    public class SettingsCmdCreateProfileView : SettingsProfileView { }
    public class SettingsCorridor : SettingsForFeature
    {
        public SettingsNameFormat NameFormat { get { var s = new SettingsNameFormat(); s.Bind(Store, Prefix + "NameFormat."); return s; } }
    }
    public class SettingsSurface : SettingsForFeature { }
}
