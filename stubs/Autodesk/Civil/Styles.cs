// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices.Styles): style classes, their display
// components and the style collections of a drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>
    /// Each display style keeps its components in one dictionary keyed by view and component name,
    /// such as "Plan.Border". A component is made with the DisplayStyle defaults the first time it
    /// is asked for, and the same object is returned on later requests. StylesRoot and the two
    /// nested roots create a new StyleCollection on every property read, tied to the drawing and to
    /// a collection name. Find goes through the entries that CivilDocumentRoot.Styles gives for the
    /// drawing and returns the first entry of that name whose object is of the requested class. It
    /// throws ArgumentException when there is no such entry.
    /// </summary>
    public enum SurfaceDisplayStyleType { Points = 0, Triangles = 1, Border = 2, MajorContour = 3, MinorContour = 4, UserContours = 5, Directions = 6, Elevations = 7, Slopes = 8, SlopeArrows = 9, Watersheds = 10, Gridded = 11 }
    public enum ProfileDisplayStyleProfileType { Line = 0, Curve = 1, SymmetricalParabola = 2, AsymmetricalParabola = 3 }
    public enum ProfileViewDisplayStyleType { Frame = 0, GridHorizontal = 1, GridVertical = 2, GridAxes = 3 }
    public enum AlignmentDisplayStyleType { Arrow = 0, Line = 1, Curve = 2, Spiral = 3 }

    /// <summary>How one component of an object is shown: visibility, layer, colour, linetype.</summary>
    public class DisplayStyle
    {
        public bool Visible { get; set; } = true;
        public string Layer { get; set; } = "0";
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public string Linetype { get; set; } = "ByLayer";
        public double LinetypeScale { get; set; } = 1;
        public LineWeight Lineweight { get; set; } = LineWeight.ByLayer;
    }

    public class ProfileDisplayStyle : DisplayStyle { }

    /// <summary>A style with display components for the plan, model (and other) views, kept by component.</summary>
    public abstract class DisplayStyleBase : StyleBase
    {
        internal Dictionary<string, DisplayStyle> components = new Dictionary<string, DisplayStyle>();
        internal DisplayStyle Component(string view, Enum type) => Component<DisplayStyle>(view, type);

        internal T Component<T>(string view, Enum type) where T : DisplayStyle, new()
        {
            string key = view + "." + type;
            if (!components.TryGetValue(key, out var d)) components[key] = d = new T();
            return (T)d;
        }
    }

    public class SurfaceStyle : DisplayStyleBase
    {
        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType type) => Component("Plan", type);
        public DisplayStyle GetDisplayStyleModel(SurfaceDisplayStyleType type) => Component("Model", type);
        public DisplayStyle GetDisplayStyleSection(SurfaceDisplayStyleType type) => Component("Section", type);
        public SurfaceContourStyle ContourStyle { get; } = new SurfaceContourStyle();
    }

    public class SurfaceContourStyle
    {
        public double MajorContourInterval { get; set; } = 5;
        public double MinorContourInterval { get; set; } = 1;
    }

    public class ProfileStyle : DisplayStyleBase
    {
        public ProfileDisplayStyle GetDisplayStyleProfile(ProfileDisplayStyleProfileType type) => Component<ProfileDisplayStyle>("Profile", type);
    }

    public class GraphStyle
    {
        public double VerticalExaggeration { get; set; } = 10;
        public double VerticalScale { get; set; } = 1;
    }

    public class ProfileViewStyle : DisplayStyleBase
    {
        internal GraphStyle graphStyle = new GraphStyle();
        public GraphStyle GraphStyle => graphStyle;
        public DisplayStyle GetDisplayStylePlan(ProfileViewDisplayStyleType type) => Component("Plan", type);
    }

    public class SectionViewStyle : ProfileViewStyle { }
    public class AlignmentStyle : DisplayStyleBase
    {
        public DisplayStyle GetDisplayStylePlan(AlignmentDisplayStyleType type) => Component("Plan", type);
        public DisplayStyle GetDisplayStyleModel(AlignmentDisplayStyleType type) => Component("Model", type);
    }
    public class CorridorStyle : StyleBase { }
    public class CodeSetStyle : StyleBase { }
    public class AssemblyStyle : StyleBase { }
    public class FeatureLineStyle : StyleBase { }
    public class SiteStyle : StyleBase { }
    public class ParcelStyle : StyleBase { internal GraphStyle graphStyle = new GraphStyle(); public GraphStyle GraphStyle => graphStyle; }
    public class PipeStyle : StyleBase { }
    public class StructureStyle : StyleBase { }
    public class PointStyle : StyleBase { }
    public class PointGroupStyle : StyleBase { }
    public class SampleLineStyle : StyleBase { }
    public class SectionStyle : StyleBase { }
    public class IntersectionStyle : StyleBase { }
    public class MarkerStyle : StyleBase { }
    public class LabelStyle : StyleBase { }
    public class LabelSetStyle : StyleBase { }
    public class AlignmentLabelSetStyle : LabelSetStyle { }
    public class ProfileLabelSetStyle : LabelSetStyle { }
    public class ProfileViewBandSetStyle : StyleBase { }
    public class BandStyle : StyleBase { }
    public class ColumnStyle
    {
        public string HeaderString { get; set; } = "";
        public ColumnStyle() { }
        public ColumnStyle(string header) { HeaderString = header; }
    }

    public class TableStyle : StyleBase
    {
        internal List<ColumnStyle> columns = new List<ColumnStyle>();
        public string Title { get; set; } = "";
        public ColumnStyleCollection ColumnStyles => new ColumnStyleCollection(this);
    }

    public class ColumnStyleCollection : IEnumerable<ColumnStyle>
    {
        private readonly TableStyle table;
        internal ColumnStyleCollection(TableStyle t) { table = t; }
        public int Count => table.columns.Count;
        public ColumnStyle this[int i] => table.columns[i];
        public void Add(ColumnStyle c) => table.columns.Add(c);
        public IEnumerator<ColumnStyle> GetEnumerator() => table.columns.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StyleCollection<T> : StyleCollectionBase where T : StyleBase
    {
        internal StyleCollection(Database db, string key) : base(db, key, typeof(T)) { }
    }

    public class LabelSetStylesRoot
    {
        private readonly Database db;
        internal LabelSetStylesRoot(Database db) { this.db = db; }
        public StyleCollection<AlignmentLabelSetStyle> AlignmentLabelSetStyles => new StyleCollection<AlignmentLabelSetStyle>(db, "AlignmentLabelSetStyles");
        public StyleCollection<ProfileLabelSetStyle> ProfileLabelSetStyles => new StyleCollection<ProfileLabelSetStyle>(db, "ProfileLabelSetStyles");
    }

    public class TableStylesRoot
    {
        private readonly Database db;
        internal TableStylesRoot(Database db) { this.db = db; }
        public StyleCollection<TableStyle> SurfaceElevationTableStyles => new StyleCollection<TableStyle>(db, "SurfaceElevationTableStyles");
        public StyleCollection<TableStyle> SurfaceSlopeTableStyles => new StyleCollection<TableStyle>(db, "SurfaceSlopeTableStyles");
        public StyleCollection<TableStyle> PointTableStyles => new StyleCollection<TableStyle>(db, "PointTableStyles");
    }

    public class StylesRoot
    {
        private readonly Database db;
        internal StylesRoot(Database db) { this.db = db; }
        public StyleCollection<SurfaceStyle> SurfaceStyles => new StyleCollection<SurfaceStyle>(db, "SurfaceStyles");
        public StyleCollection<AlignmentStyle> AlignmentStyles => new StyleCollection<AlignmentStyle>(db, "AlignmentStyles");
        public StyleCollection<ProfileStyle> ProfileStyles => new StyleCollection<ProfileStyle>(db, "ProfileStyles");
        public StyleCollection<ProfileViewStyle> ProfileViewStyles => new StyleCollection<ProfileViewStyle>(db, "ProfileViewStyles");
        public StyleCollection<ProfileViewBandSetStyle> ProfileViewBandSetStyles => new StyleCollection<ProfileViewBandSetStyle>(db, "ProfileViewBandSetStyles");
        public StyleCollection<CorridorStyle> CorridorStyles => new StyleCollection<CorridorStyle>(db, "CorridorStyles");
        public StyleCollection<CodeSetStyle> CodeSetStyles => new StyleCollection<CodeSetStyle>(db, "CodeSetStyles");
        public StyleCollection<AssemblyStyle> AssemblyStyles => new StyleCollection<AssemblyStyle>(db, "AssemblyStyles");
        public StyleCollection<FeatureLineStyle> FeatureLineStyles => new StyleCollection<FeatureLineStyle>(db, "FeatureLineStyles");
        public StyleCollection<SiteStyle> SiteStyles => new StyleCollection<SiteStyle>(db, "SiteStyles");
        public StyleCollection<ParcelStyle> ParcelStyles => new StyleCollection<ParcelStyle>(db, "ParcelStyles");
        public StyleCollection<PipeStyle> PipeStyles => new StyleCollection<PipeStyle>(db, "PipeStyles");
        public StyleCollection<StructureStyle> StructureStyles => new StyleCollection<StructureStyle>(db, "StructureStyles");
        public StyleCollection<PointStyle> PointStyles => new StyleCollection<PointStyle>(db, "PointStyles");
        public StyleCollection<PointGroupStyle> PointGroupStyles => new StyleCollection<PointGroupStyle>(db, "PointGroupStyles");
        public StyleCollection<SampleLineStyle> SampleLineStyles => new StyleCollection<SampleLineStyle>(db, "SampleLineStyles");
        public StyleCollection<SectionStyle> SectionStyles => new StyleCollection<SectionStyle>(db, "SectionStyles");
        public StyleCollection<SectionViewStyle> SectionViewStyles => new StyleCollection<SectionViewStyle>(db, "SectionViewStyles");
        public StyleCollection<IntersectionStyle> IntersectionStyles => new StyleCollection<IntersectionStyle>(db, "IntersectionStyles");
        public StyleCollection<MarkerStyle> MarkerStyles => new StyleCollection<MarkerStyle>(db, "MarkerStyles");
        public LabelSetStylesRoot LabelSetStyles => new LabelSetStylesRoot(db);
        public TableStylesRoot TableStyles => new TableStylesRoot(db);

        /// <summary>Stand-in only: the collection that holds styles of a class.</summary>
        internal static StyleCollectionBase CollectionOf(Database db, Type styleType, string key) => new StyleCollectionBase(db, key, styleType);

        /// <summary>Stand-in only: a style of the class by name, searched in every collection.</summary>
        internal static ObjectId Find(Database db, Type styleType, string name)
        {
            foreach (var e in CivilDocumentRoot.Styles(db))
                if (e.Value.Open(OpenMode.ForRead) is DBDictionary d && d.Contains(name) && styleType.IsInstanceOfType(d.GetAt(name).Open(OpenMode.ForRead))) return d.GetAt(name);
            throw new ArgumentException("No style named " + name);
        }
    }
}
