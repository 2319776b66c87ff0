// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.EditorInput): the command line. Each prompt takes
// its answer from an answer source (the host's input, or a test's queue): a point "x,y[,z]", a number, a word
// or keyword, a handle (hex) for an entity pick, handles separated by spaces (or "all") for a selection, an
// empty line for Enter, "*cancel*" for Esc. WriteMessage text goes to the host's output and is kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    /// <summary>Stand-in only: where prompt answers come from. Next returns null when there is no more input (taken as Esc).</summary>
    public interface IAnswerSource
    {
        string Next(string prompt);
    }

    /// <summary>Stand-in only: answers given in advance, one per prompt.</summary>
    public class QueuedAnswers : IAnswerSource
    {
        private readonly Queue<string> answers;
        public QueuedAnswers(params string[] answers) { this.answers = new Queue<string>(answers); }
        public void Add(string answer) => answers.Enqueue(answer);
        public int Remaining => answers.Count;
        public string Next(string prompt) => answers.Count == 0 ? null : answers.Dequeue();
    }

    public class Keyword
    {
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool IsReadOnly => false;
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> items = new List<Keyword>();
        public string Default { get; set; }
        public int Count => items.Count;
        public Keyword this[int i] => items[i];
        public void Add(string globalName) => Add(globalName, globalName, globalName, true, true);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName, true, true);
        public void Add(string globalName, string localName, string displayName) => Add(globalName, localName, displayName, true, true);
        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) =>
            items.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName, Visible = visible, Enabled = enabled });
        public void Clear() => items.Clear();
        public string GetDisplayString(bool showNoDefault) =>
            items.Count == 0 ? "" : "[" + string.Join("/", items.Where(k => k.Visible).Select(k => k.DisplayName)) + "]" + (Default != null && !showNoDefault ? " <" + Default + ">" : "");

        /// <summary>The keyword an answer names: a whole name, or a unique start of one, any case.</summary>
        internal Keyword Match(string answer)
        {
            if (string.IsNullOrEmpty(answer)) return null;
            var exact = items.FirstOrDefault(k => k.Enabled && (string.Equals(k.GlobalName, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, answer, StringComparison.OrdinalIgnoreCase)));
            if (exact != null) return exact;
            var starts = items.Where(k => k.Enabled && (k.LocalName ?? "").StartsWith(answer, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0] : null;
        }
        public IEnumerator<Keyword> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class PromptOptions
    {
        protected PromptOptions() { }
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; } = "";
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
        public bool IsReadOnly => false;
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            var m = Regex.Match(messageAndKeywords, @"\[([^\]]*)\]");
            Message = messageAndKeywords;
            AppendKeywordsToMessage = false;
            var locals = m.Success ? m.Groups[1].Value.Split('/') : new string[0];
            var globals = globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < globals.Length; i++) Keywords.Add(globals[i], i < locals.Length ? locals[i] : globals[i]);
        }
        internal virtual string FullMessage => AppendKeywordsToMessage && Keywords.Count > 0 ? Message + " " + Keywords.GetDisplayString(false) + ": " : Message;
    }

    public class PromptEditorOptions : PromptOptions
    {
        protected PromptEditorOptions() { }
        protected PromptEditorOptions(string message) : base(message) { }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        private string defaultValue = "";
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public bool UseDefaultValue { get; set; }
    }

    public abstract class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        private double defaultValue;
        public PromptDoubleOptions(string message) : base(message) { }
        public PromptDoubleOptions(string messageAndKeywords, string globalKeywords) : base("") { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        internal override string FullMessage => UseDefaultValue && !Message.Contains("<") ? base.FullMessage.TrimEnd(' ', ':') + " <" + DefaultValue + ">: " : base.FullMessage;
    }

    public class PromptIntegerOptions : PromptNumericalOptions
    {
        private int defaultValue;
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool Only2d { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool LimitsChecked { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<(Type type, bool exact)> allowed = new List<(Type, bool)>();
        internal string rejectMessage = "Invalid selection.";
        public PromptEntityOptions(string message) : base(message) { }
        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        public void SetRejectMessage(string message) => rejectMessage = message;
        public void AddAllowedClass(Type type, bool exactMatch) => allowed.Add((type, exactMatch));
        public void RemoveAllowedClass(Type type) => allowed.RemoveAll(a => a.type == type);
        internal bool Allows(Type t) => allowed.Count == 0 || allowed.Any(a => a.exact ? a.type == t : a.type.IsAssignableFrom(t));
    }

    public class PromptNestedEntityOptions : PromptEntityOptions
    {
        public PromptNestedEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions : PromptOptions
    {
        public PromptSelectionOptions() { }
        public string MessageForAdding { get; set; } = "Select objects: ";
        public string MessageForRemoval { get; set; } = "Remove objects: ";
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool AllowSubSelections { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
        public bool RejectPaperspaceViewport { get; set; }
        public bool ForceSubSelections { get; set; }
        /// <summary>
        /// This stub never raises this event, even when a keyword is typed at the selection prompt;
        /// AutoCAD raises it for keyword input during selection.
        /// </summary>
        public event SelectionTextInputEventHandler KeywordInput;
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);
    public class SelectionTextInputEventArgs : EventArgs { public string Input { get; set; } }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        /// <summary>The typed text or keyword; null when the answer was a pick, a value or Enter.</summary>
        public string StringResult { get; internal set; }
        internal PromptResult(PromptStatus status, string text = null) { Status = status; StringResult = text; }
        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public class PromptPointResult : PromptResult
    {
        public Point3d Value { get; internal set; }
        internal PromptPointResult(PromptStatus s, string text = null) : base(s, text) { }
    }

    public class PromptDoubleResult : PromptResult
    {
        public double Value { get; internal set; }
        internal PromptDoubleResult(PromptStatus s, string text = null) : base(s, text) { }
    }

    public class PromptIntegerResult : PromptResult
    {
        public int Value { get; internal set; }
        internal PromptIntegerResult(PromptStatus s, string text = null) : base(s, text) { }
    }

    public class PromptEntityResult : PromptResult
    {
        public ObjectId ObjectId { get; internal set; }
        public Point3d PickedPoint { get; internal set; }
        internal PromptEntityResult(PromptStatus s, string text = null) : base(s, text) { }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        internal PromptNestedEntityResult(PromptStatus s) : base(s) { }
        /// <summary>
        /// This stub always gives an empty array, unlike AutoCAD, which returns the block
        /// references that contain the picked nested entity.
        /// </summary>
        public ObjectId[] GetContainers() => new ObjectId[0];
        /// <summary>
        /// This stub always gives the identity matrix, unlike AutoCAD, which gives the transform of
        /// the picked nested entity through its containing blocks.
        /// </summary>
        public Matrix3d Transform => Matrix3d.Identity;
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; internal set; }
        public SelectionSet Value { get; internal set; }
        internal PromptSelectionResult(PromptStatus s, SelectionSet v) { Status = s; Value = v; }
    }

    public enum SelectionMethod { NonGraphical = 0, PickPoint = 1, Window = 2, Crossing = 3, Fence = 4, SubEntity = 5, Unavailable = 6 }

    public class SelectedObject
    {
        public ObjectId ObjectId { get; }
        /// <summary>
        /// Every object reports PickPoint in this stub, whatever answer chose it, unlike AutoCAD,
        /// which reports the way each object was actually selected (window, crossing, fence and so
        /// on).
        /// </summary>
        public SelectionMethod SelectionMethod => SelectionMethod.PickPoint;
        public SelectedObject(ObjectId id) { ObjectId = id; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<ObjectId> ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToList(); }
        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids);
        public int Count => ids.Count;
        public SelectedObject this[int index] => new SelectedObject(ids[index]);
        public ObjectId[] GetObjectIds() => ids.ToArray();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(i => new SelectedObject(i)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void CopyTo(SelectedObject[] array, int index) => ids.Select(i => new SelectedObject(i)).ToList().CopyTo(array, index);
    }

    public class SelectionFilter
    {
        private readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }
        public TypedValue[] GetFilter() => values;

        /// <summary>Whether an entity passes the filter: type (0), layer (8), block name (2), combined with -4 operators.</summary>
        internal bool Matches(Entity e)
        {
            int i = 0;
            return Group(e, ref i, "AND", null);
        }

        private bool Group(Entity e, ref int i, string op, string close)
        {
            var results = new List<bool>();
            while (i < values.Length)
            {
                var tv = values[i++];
                if (tv.TypeCode == -4)
                {
                    string s = ((string)tv.Value).Trim().ToUpperInvariant();
                    if (s.StartsWith("<")) results.Add(Group(e, ref i, s.Substring(1), s.Substring(1) + ">"));
                    else if (s == close) break;
                    continue;
                }
                results.Add(Test(e, tv));
            }
            switch (op)
            {
                case "OR": return results.Any(r => r);
                case "NOT": return !results.All(r => r);
                case "XOR": return results.Count(r => r) == 1;
                default: return results.All(r => r);
            }
        }

        private static bool Test(Entity e, TypedValue tv)
        {
            string v = tv.Value?.ToString() ?? "";
            switch (tv.TypeCode)
            {
                case 0: return Wildcard(e.GetRXClass().DxfName, v);
                case 8: return Wildcard(e.Layer, v);
                case 2: return e is BlockReference b && Wildcard(b.Name, v);
                case 62: return e.ColorIndex == Convert.ToInt32(tv.Value);
                case 67: return (Convert.ToInt32(tv.Value) == 1) == !SymbolUtilityServices.IsBlockModelSpaceName(e.BlockName);
                // Layout-name (410) filters pass every entity in this stub, unlike AutoCAD, which
                // keeps only entities on the named layout.
                case 410: return true;
                // Any other group code also passes every entity here, so filters on codes this
                // stub does not test select more than AutoCAD would.
                default: return true;
            }
        }

        /// <summary>The host's wildcards: comma-separated patterns with * ? # @ and a leading ~ for "not".</summary>
        internal static bool Wildcard(string text, string pattern)
        {
            foreach (var part in pattern.Split(','))
            {
                bool negate = part.StartsWith("~");
                string p = negate ? part.Substring(1) : part;
                // In this stub a period matches only a literal period, and a reverse quote does
                // not escape the next character. In AutoCAD's wildcards a period matches any
                // non-alphanumeric character and a reverse quote makes the next character literal.
                string rx = "^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\#", "[0-9]").Replace("@", "[A-Za-z]").Replace("\\[", "[").Replace("\\]", "]") + "$";
                bool m = Regex.IsMatch(text ?? "", rx, RegexOptions.IgnoreCase);
                if (m != negate) return true;
            }
            return false;
        }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        public InputPointContext Context { get; }
        public PointMonitorEventArgs(InputPointContext context) { Context = context; }
        /// <summary>
        /// Tooltip text is dropped in this stub, unlike AutoCAD, which shows it next to the cursor.
        /// </summary>
        public void AppendToolTipText(string text) { }
    }

    public class InputPointContext
    {
        public Point3d RawPoint { get; }
        public Point3d ComputedPoint { get; }
        public InputPointContext(Point3d p) { RawPoint = p; ComputedPoint = p; }
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class Editor
    {
        private readonly Document document;
        internal Editor(Document document) { this.document = document; }

        /// <summary>Stand-in only: where every prompt takes its answer.</summary>
        public static IAnswerSource Answers { get; set; } = new QueuedAnswers();
        /// <summary>Stand-in only: answers queued by SendStringToExecute, used before Answers.</summary>
        internal static readonly LinkedList<string> Pending = new LinkedList<string>();
        /// <summary>Stand-in only: everything written to the command line.</summary>
        public static StringBuilder Transcript { get; } = new StringBuilder();
        /// <summary>Stand-in only: the host's output, which also gets the command-line text.</summary>
        public static TextWriter Echo { get; set; }
        /// <summary>Stand-in only: the objects selected before a command starts (the pickfirst set).</summary>
        public List<ObjectId> PickFirst { get; } = new List<ObjectId>();
        internal bool usePickSet;

        public Document Document => document;
        /// <summary>
        /// This stub reports the editor as always quiescent and never dragging, unlike AutoCAD,
        /// where these follow whether a command or drag is in progress.
        /// </summary>
        public bool IsQuiescent => true;
        public bool IsDragging => false;
        public bool UseCommandLineInterface => true;
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public event PointMonitorEventHandler PointMonitor;
        public event EventHandler EnteringQuiescentState;
        public event EventHandler LeavingQuiescentState;
        public event SelectionAddedEventHandler SelectionAdded;

        public static void Write(string text)
        {
            Transcript.Append(text);
            Echo?.Write(text);
        }

        public void WriteMessage(string message) => Write(message);
        public void WriteMessage(string message, params object[] parameter) => Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));

        private static string NextAnswer(string prompt)
        {
            Write(prompt);
            string a;
            if (Pending.Count > 0) { a = Pending.First.Value; Pending.RemoveFirst(); }
            else a = Answers?.Next(prompt);
            Write((a ?? "*Cancel*") + "\n");
            return a;
        }

        private static bool IsCancel(string a) => a == null || a.Trim().Equals("*cancel*", StringComparison.OrdinalIgnoreCase);

        internal static bool TryParsePoint(string a, out Point3d p)
        {
            p = Point3d.Origin;
            var parts = a.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        private static bool TryNumber(string a, out double d) => double.TryParse(a.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);

        private PromptResult KeywordResult(PromptOptions o, string a, Func<PromptStatus, string, PromptResult> make)
        {
            var k = o.Keywords.Match(a.Trim());
            return k == null ? null : make(PromptStatus.Keyword, k.GlobalName);
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string a = NextAnswer(options.FullMessage);
                if (IsCancel(a)) return new PromptPointResult(PromptStatus.Cancel);
                if (a.Trim() == "")
                {
                    if (options.Keywords.Default != null) return new PromptPointResult(PromptStatus.Keyword, options.Keywords.Default);
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None);
                    continue;
                }
                if (TryParsePoint(a, out var p))
                {
                    PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(p)));
                    return new PromptPointResult(PromptStatus.OK) { Value = p };
                }
                if (KeywordResult(options, a, (s, t) => new PromptPointResult(s, t)) is PromptPointResult kr) return kr;
                if (options.AllowArbitraryInput) return new PromptPointResult(PromptStatus.Keyword, a);
                Write("Invalid point.\n");
            }
        }

        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);
        /// <summary>
        /// The base point is ignored in this stub. AutoCAD uses it to draw the rubber-band
        /// rectangle from that corner.
        /// </summary>
        public PromptPointResult GetCorner(string message, Point3d basePoint) => GetPoint(new PromptPointOptions(message));

        private PromptDoubleResult GetNumber(PromptNumericalOptions options, double defaultValue, bool integer)
        {
            while (true)
            {
                string a = NextAnswer(options.FullMessage);
                if (IsCancel(a)) return new PromptDoubleResult(PromptStatus.Cancel);
                if (a.Trim() == "")
                {
                    if (options.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK) { Value = defaultValue };
                    if (options.Keywords.Default != null) return new PromptDoubleResult(PromptStatus.Keyword, options.Keywords.Default);
                    if (options.AllowNone) return new PromptDoubleResult(PromptStatus.None);
                    continue;
                }
                if (TryNumber(a, out double d) && (!integer || d == Math.Floor(d)))
                {
                    if (d == 0 && !options.AllowZero) { Write("Value must be nonzero.\n"); continue; }
                    if (d < 0 && !options.AllowNegative) { Write("Value must be positive.\n"); continue; }
                    return new PromptDoubleResult(PromptStatus.OK) { Value = d };
                }
                if (KeywordResult(options, a, (s, t) => new PromptDoubleResult(s, t)) is PromptDoubleResult kr) return kr;
                if (options.AllowArbitraryInput) return new PromptDoubleResult(PromptStatus.Keyword, a);
                Write(integer ? "Requires an integer value.\n" : "Requires numeric value.\n");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));
        public PromptDoubleResult GetDouble(PromptDoubleOptions options) => GetNumber(options, options.DefaultValue, false);
        public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));
        /// <summary>
        /// This stub only reads a typed number. AutoCAD also lets the user pick two points and
        /// returns the distance between them.
        /// </summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options) => GetNumber(options, options.DefaultValue, false);
        /// <summary>
        /// This stub returns the typed number unchanged, so "90" gives 90. AutoCAD reads the angle
        /// in the drawing's angle units and returns radians, so "90" in degrees gives about 1.5708.
        /// </summary>
        public PromptDoubleResult GetAngle(string message) => GetNumber(new PromptDoubleOptions(message), 0, false);
        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            var r = GetNumber(options, options.DefaultValue, true);
            return new PromptIntegerResult(r.Status, r.StringResult) { Value = (int)r.Value };
        }

        public PromptResult GetKeywords(string messageAndKeywords, params string[] globalKeywords)
        {
            var o = new PromptKeywordOptions(messageAndKeywords);
            foreach (var k in globalKeywords) o.Keywords.Add(k);
            return GetKeywords(o);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string a = NextAnswer(options.FullMessage);
                if (IsCancel(a)) return new PromptResult(PromptStatus.Cancel);
                if (a.Trim() == "")
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None);
                    continue;
                }
                var k = options.Keywords.Match(a.Trim());
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, a);
                Write("Invalid option keyword.\n");
            }
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));
        public PromptResult GetString(PromptStringOptions options)
        {
            string a = NextAnswer(options.FullMessage);
            if (IsCancel(a)) return new PromptResult(PromptStatus.Cancel);
            if (a == "" && options.UseDefaultValue) return new PromptResult(PromptStatus.OK, options.DefaultValue);
            var k = options.Keywords.Match(a.Trim());
            if (k != null) return new PromptResult(PromptStatus.Keyword, k.GlobalName);
            return new PromptResult(PromptStatus.OK, options.AllowSpaces ? a : a.Split(' ')[0]);
        }

        private DBObject Lookup(string handle)
        {
            var db = document.Database;
            if (long.TryParse(handle.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && db.Objects.TryGetValue(h, out var o) && !o.IsErased) return o;
            return null;
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string a = NextAnswer(options.FullMessage);
                if (IsCancel(a)) return new PromptEntityResult(PromptStatus.Cancel);
                if (a.Trim() == "")
                {
                    if (options.Keywords.Default != null) return new PromptEntityResult(PromptStatus.Keyword, options.Keywords.Default);
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None);
                    return new PromptEntityResult(PromptStatus.Error);
                }
                if (Lookup(a) is Entity e)
                {
                    if (!options.Allows(e.GetType())) { Write(options.rejectMessage + "\n"); continue; }
                    Point3d picked = Point3d.Origin;
                    try { picked = e is Curve c ? c.StartPoint : e.ExtentPoints().FirstOrDefault(); } catch (System.Exception) { }
                    return new PromptEntityResult(PromptStatus.OK) { ObjectId = e.ObjectId, PickedPoint = picked };
                }
                var k = options.Keywords.Match(a.Trim());
                if (k != null) return new PromptEntityResult(PromptStatus.Keyword, k.GlobalName);
                // A point picks nothing, but the cursor has moved there.
                if (TryParsePoint(a, out var cursor)) PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(cursor)));
                Write("No object found.\n");
            }
        }

        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            var r = GetEntity(options);
            return new PromptNestedEntityResult(r.Status) { ObjectId = r.ObjectId, PickedPoint = r.PickedPoint, StringResult = r.StringResult };
        }
        public PromptNestedEntityResult GetNestedEntity(string message) => GetNestedEntity(new PromptNestedEntityOptions(message));

        /// <summary>The entities of the drawing's layouts, in handle order.</summary>
        internal IEnumerable<Entity> LayoutEntities() =>
            document.Database.Objects.Values.OfType<Entity>().Where(e => !e.IsErased && e.OwnerId.Target is BlockTableRecord b && b.IsLayout).OrderBy(e => e.Handle.Value);

        private PromptSelectionResult Result(IEnumerable<ObjectId> ids)
        {
            var list = ids.Distinct().ToList();
            return list.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list));
        }

        private IEnumerable<ObjectId> Filtered(IEnumerable<ObjectId> ids, SelectionFilter filter) =>
            ids.Where(id => id.Target is Entity e && !e.IsErased && (filter == null || filter.Matches(e)));

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            if (usePickSet && PickFirst.Count > 0)
            {
                var implied = Filtered(PickFirst, filter).ToList();
                PickFirst.Clear();
                return Result(implied);
            }
            var chosen = new List<ObjectId>();
            while (true)
            {
                string a = NextAnswer(options.MessageForAdding ?? "Select objects: ");
                if (IsCancel(a)) return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (a.Trim() == "") break;
                if (a.Trim().Equals("all", StringComparison.OrdinalIgnoreCase)) chosen.AddRange(LayoutEntities().Select(e => e.ObjectId));
                else
                {
                    var k = options.Keywords.Match(a.Trim());
                    if (k != null && Lookup(a) == null) return new PromptSelectionResult(PromptStatus.Keyword, null);
                    foreach (var h in a.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (Lookup(h) is Entity e) chosen.Add(e.ObjectId);
                        else Write("*Invalid selection* " + h + "\n");
                    }
                }
                var found = Filtered(chosen, filter).Distinct().ToList();
                Write(found.Count + " found\n");
                if (options.SingleOnly && found.Count > 0) break;
            }
            return Result(Filtered(chosen, filter));
        }

        public PromptSelectionResult SelectImplied()
        {
            var ids = PickFirst.Where(id => id.IsValid && !id.IsErased).ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            PickFirst.Clear();
            if (selectedObjects != null) PickFirst.AddRange(selectedObjects);
            document.RaiseImpliedSelectionChanged();
        }
        public void SetImpliedSelection(SelectionSet selectionSet) => SetImpliedSelection(selectionSet?.GetObjectIds());

        public PromptSelectionResult SelectAll() => SelectAll(null);
        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(Filtered(LayoutEntities().Select(e => e.ObjectId), filter));
        public PromptSelectionResult SelectLast() => Result(LayoutEntities().Select(e => e.ObjectId).Reverse().Take(1));
        /// <summary>
        /// This stub always returns Error, unlike AutoCAD, which returns the previous selection set
        /// when there is one.
        /// </summary>
        public PromptSelectionResult SelectPrevious() => new PromptSelectionResult(PromptStatus.Error, null);

        private static bool Inside(Point3d p, Point3d a, Point3d b) =>
            p.X >= Math.Min(a.X, b.X) - 1e-9 && p.X <= Math.Max(a.X, b.X) + 1e-9 && p.Y >= Math.Min(a.Y, b.Y) - 1e-9 && p.Y <= Math.Max(a.Y, b.Y) + 1e-9;

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) => SelectWindow(pt1, pt2, null);
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) =>
            Result(Filtered(LayoutEntities().Where(e => e.ExtentPoints().Any() && e.ExtentPoints().All(p => Inside(p, pt1, pt2))).Select(e => e.ObjectId), filter));
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectCrossingWindow(pt1, pt2, null);
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) =>
            Result(Filtered(LayoutEntities().Where(e => e.ExtentPoints().Any(p => Inside(p, pt1, pt2))).Select(e => e.ObjectId), filter));
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon) => SelectCrossingPolygon(polygon, null);
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Result(Filtered(LayoutEntities().Where(e => e.ExtentPoints().Any(p => InPolygon(p, polygon))).Select(e => e.ObjectId), filter));
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) => SelectWindowPolygon(polygon, null);
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Result(Filtered(LayoutEntities().Where(e => e.ExtentPoints().Any() && e.ExtentPoints().All(p => InPolygon(p, polygon))).Select(e => e.ObjectId), filter));
        public PromptSelectionResult SelectFence(Point3dCollection fence) => SelectFence(fence, null);
        public PromptSelectionResult SelectFence(Point3dCollection fence, SelectionFilter filter)
        {
            var line = new Polyline();
            for (int i = 0; i < fence.Count; i++) line.AddVertexAt(i, new Point2d(fence[i].X, fence[i].Y), 0, 0, 0);
            return Result(Filtered(LayoutEntities().Where(e => { var pts = new Point3dCollection(); line.IntersectWith(e, Intersect.OnBothOperands, pts, IntPtr.Zero, IntPtr.Zero); return pts.Count > 0; }).Select(e => e.ObjectId), filter));
        }

        internal static bool InPolygon(Point3d p, Point3dCollection poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) inside = !inside;
            return inside;
        }

        public ViewTableRecord GetCurrentView()
        {
            // The view here is built from the drawing extents, with width and height at least 1.
            // AutoCAD returns the view actually shown in the active viewport.
            var ext = document.Database.GetExtents();
            return new ViewTableRecord
            {
                CenterPoint = new Point2d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2),
                Width = Math.Max(1, ext.MaxPoint.X - ext.MinPoint.X), Height = Math.Max(1, ext.MaxPoint.Y - ext.MinPoint.Y)
            };
        }
        /// <summary>
        /// This stub only stores the view. AutoCAD also changes what the active viewport displays.
        /// </summary>
        public void SetCurrentView(ViewTableRecord value) => CurrentView = value;
        /// <summary>Stand-in only: the view last set.</summary>
        public ViewTableRecord CurrentView { get; private set; }
        /// <summary>
        /// These calls do nothing in this stub. In AutoCAD they regenerate the drawing, refresh the
        /// screen, sync tiled viewports, switch spaces, toggle forced pick and show the command
        /// prompt.
        /// </summary>
        public void Regen() { }
        public void UpdateScreen() { }
        public void UpdateTiledViewportsFromDatabase() { }
        public void UpdateTiledViewportsInDatabase() { }
        public void SwitchToModelSpace() { }
        public void SwitchToPaperSpace() { }
        public void TurnForcedPickOn() { }
        public void TurnForcedPickOff() { }
        public void PostCommandPrompt() { }
        public void Command(params object[] parameter) => CommandRegistry.RunTokens(document, parameter.Select(p => p is Point3d pt ? pt.X.ToString(CultureInfo.InvariantCulture) + "," + pt.Y.ToString(CultureInfo.InvariantCulture) + "," + pt.Z.ToString(CultureInfo.InvariantCulture) : Convert.ToString(p, CultureInfo.InvariantCulture)).ToList());
        public System.Threading.Tasks.Task CommandAsync(params object[] parameter) { Command(parameter); return System.Threading.Tasks.Task.FromResult(0); }
        /// <summary>
        /// This stub copies the pixel X and Y straight into world X and Y. AutoCAD maps the screen
        /// point through the current view.
        /// </summary>
        public Point3d PointToWorld(System.Drawing.Point pt) => new Point3d(pt.X, pt.Y, 0);
    }

    public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);
    public class SelectionAddedEventArgs : EventArgs { }
}
