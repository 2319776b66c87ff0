// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.ApplicationServices): one document manager with an
// active document, system variables, alerts written as text, and the command registry that runs the
// [CommandMethod] handlers of the loaded plug-in by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public enum DocumentLockMode { NotLocked = 0, AutoWrite = 1, NotLockedAutoWrite = 2, Read = 4, ProtectedAutoWrite = 8, Write = 16, ExclusiveWrite = 32 }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public Document Document { get; }
        public DocumentCollectionEventArgs(Document document) { Document = document; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void ExecuteInApplicationContextCallback(object userData);

    public class CommandEventArgs : EventArgs
    {
        public string GlobalCommandName { get; }
        public CommandEventArgs(string name) { GlobalCommandName = name; }
    }
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class Document
    {
        private readonly Editor editor;
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            editor = new Editor(this);
        }
        public Database Database { get; }
        public Editor Editor => editor;
        public string Name { get; internal set; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public Hashtable UserData { get; } = new Hashtable();
        public bool IsActive => Application.DocumentManager.MdiActiveDocument == this;
        public bool IsReadOnly { get; internal set; }
        public bool IsDisposed { get; internal set; }
        public string CommandInProgress { get; internal set; } = "";
        public event EventHandler ImpliedSelectionChanged;
        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        /// <summary>
        /// In this stub CommandCancelled is never raised, not even when a command throws, and
        /// BeginDocumentClose is never raised either. AutoCAD raises them when a command is
        /// cancelled and before a drawing closes.
        /// </summary>
        public event CommandEventHandler CommandCancelled;
        public event EventHandler BeginDocumentClose;

        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        internal void RaiseCommandWillStart(string name) => CommandWillStart?.Invoke(this, new CommandEventArgs(name));
        internal void RaiseCommandEnded(string name) => CommandEnded?.Invoke(this, new CommandEventArgs(name));

        /// <summary>
        /// Both overloads ignore their arguments and return a lock that does nothing. In AutoCAD
        /// the document stays locked until the returned DocumentLock is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock();

        /// <summary>Queues text for the command line, as if typed: it runs when no command is running.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // Here the text runs before this method returns whenever no command is running.
            // AutoCAD queues the text and runs it only later, once it is free. echoCommand and
            // wrapUpInactiveDoc are ignored here.
            if (activate) Application.DocumentManager.MdiActiveDocument = this;
            CommandRegistry.Send(this, command);
        }

        public void CloseAndDiscard() => Application.DocumentManager.Close(this);
        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.Current);
            Application.DocumentManager.Close(this);
        }
        /// <summary>
        /// Null in this stub, where AutoCAD returns the document's COM object.
        /// </summary>
        public object AcadDocument => null;
        public Windows.Window Window => new Windows.Window();
    }

    public class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> documents = new List<Document>();
        private Document active;
        private int untitled;

        public Document MdiActiveDocument
        {
            get => active;
            set
            {
                if (active == value) return;
                active = value;
                DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(value));
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }
        public Document CurrentDocument => active;
        public int Count => documents.Count;
        /// <summary>
        /// Always false here, even inside ExecuteInApplicationContext callbacks. AutoCAD reports
        /// true while code runs in the application context.
        /// </summary>
        public bool IsApplicationContext => false;
        public bool DocumentActivationEnabled { get; set; } = true;

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        /// <summary>
        /// This stub never raises DocumentToBeActivated or DocumentToBeDeactivated. AutoCAD raises
        /// them around a change of the active drawing.
        /// </summary>
        public event DocumentCollectionEventHandler DocumentToBeActivated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event EventHandler DocumentDestroyed;

        private Document Adopt(Database db, string name)
        {
            var doc = new Document(db, name);
            documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Opens a drawing file (the stand-in's JSON drawing) as a document and makes it active.</summary>
        public Document Open(string fileName) => Open(fileName, false, null);
        public Document Open(string fileName, bool forReadOnly) => Open(fileName, forReadOnly, null);
        public Document Open(string fileName, bool forReadOnly, string password)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, true, password);
            var doc = Adopt(db, Path.GetFullPath(fileName));
            doc.IsReadOnly = forReadOnly;
            return doc;
        }

        /// <summary>A new drawing (the template, when it is a drawing file, is copied).</summary>
        public Document Add(string templateFileName)
        {
            Database db;
            if (!string.IsNullOrEmpty(templateFileName) && File.Exists(templateFileName))
            {
                db = new Database(false, true);
                db.ReadDwgFile(templateFileName, FileShare.Read, true, null);
            }
            else db = new Database(true, false);
            return Adopt(db, "Drawing" + (++untitled) + ".dwg");
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            documents.Remove(doc);
            doc.IsDisposed = true;
            if (active == doc) MdiActiveDocument = documents.LastOrDefault();
            DocumentDestroyed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stand-in only: closes every document.</summary>
        public void CloseAll()
        {
            foreach (var d in documents.ToList()) Close(d);
        }

        public Document GetDocument(Database db) => documents.FirstOrDefault(d => d.Database == db);
        public void ExecuteInApplicationContext(ExecuteInApplicationContextCallback callback, object data) => callback(data);
        public System.Threading.Tasks.Task ExecuteInCommandContextAsync(Func<object, System.Threading.Tasks.Task> callback, object data) => callback(data);
        public IEnumerator<Document> GetEnumerator() => documents.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Application
    {
        private static readonly List<EventHandler> idle = new List<EventHandler>();
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["FILEDIA"] = (short)1, ["CMDDIA"] = (short)1, ["ATTDIA"] = (short)0, ["ATTREQ"] = (short)1, ["EXPERT"] = (short)0,
            ["SDI"] = (short)0, ["CMDECHO"] = (short)1, ["OSMODE"] = (short)4133, ["PICKFIRST"] = (short)1, ["PROXYNOTICE"] = (short)1,
            ["XLOADCTL"] = (short)2, ["NOMUTT"] = (short)0, ["DEMANDLOAD"] = (short)3, ["ACADVER"] = "25.0s (LMS Tech)",
            ["LOGFILEMODE"] = (short)0, ["REGENMODE"] = (short)1, ["UCSFOLLOW"] = (short)0, ["TRAYICONS"] = (short)1,
            ["XREFNOTIFY"] = (short)2, ["RECOVERYMODE"] = (short)2, ["QAFLAGS"] = (short)0, ["BACKGROUNDPLOT"] = (short)2,
            ["SECURELOAD"] = (short)1, ["ISAVEPERCENT"] = (short)50, ["TILEMODE"] = (short)1,
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>Stand-in only: the text of every alert shown.</summary>
        public static List<string> Alerts { get; } = new List<string>();
        /// <summary>Stand-in only: the context menus added per class.</summary>
        public static Dictionary<RXClass, List<ContextMenuExtension>> ObjectContextMenus { get; } = new Dictionary<RXClass, List<ContextMenuExtension>>();
        /// <summary>Stand-in only: what showing a modal WinForms dialog does (a test may replace it).</summary>
        public static Func<System.Windows.Forms.Form, System.Windows.Forms.DialogResult> ModalDialogHandler { get; set; } = f => f.ShowDialog();
        public static string Version => "25.0";
        public static Windows.Window MainWindow { get; } = new Windows.Window();
        /// <summary>
        /// Always true here, where AutoCAD returns false while a command or other operation is in
        /// progress.
        /// </summary>
        public static bool IsQuiescent => true;
        /// <summary>
        /// Null here, where AutoCAD returns its COM application object.
        /// </summary>
        public static object AcadApplication => null;

        public static event EventHandler Idle
        {
            add { lock (idle) idle.Add(value); }
            remove { lock (idle) idle.Remove(value); }
        }

        /// <summary>Stand-in only: the host has become idle (after a command, or when the host loop waits).</summary>
        public static void RaiseIdle()
        {
            List<EventHandler> handlers;
            lock (idle) handlers = idle.ToList();
            foreach (var h in handlers) h(null, EventArgs.Empty);
        }

        public static object GetSystemVariable(string name)
        {
            var doc = DocumentManager.MdiActiveDocument;
            var db = doc?.Database;
            switch (name.ToUpperInvariant())
            {
                case "DWGNAME": return doc == null ? "" : Path.GetFileName(doc.Name);
                case "DWGPREFIX": return doc == null || !Path.IsPathRooted(doc.Name) ? Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar : Path.GetDirectoryName(doc.Name) + Path.DirectorySeparatorChar;
                case "CLAYER": return db?.Clayer.Target is LayerTableRecord l ? l.Name : "0";
                case "INSUNITS": return (short)(db?.Insunits ?? UnitsValue.Meters);
                case "MEASUREMENT": return (short)(db?.Measurement ?? MeasurementValue.Metric);
                case "LUNITS": return (short)(db?.Lunits ?? 2);
                case "LUPREC": return (short)(db?.Luprec ?? 4);
                case "AUNITS": return (short)(db?.Aunits ?? 0);
                case "AUPREC": return (short)(db?.Auprec ?? 0);
                case "CANNOSCALE": return db?.Cannoscale?.Name ?? "1:1";
                case "CTAB": return LayoutManager.Current.CurrentLayout;
                case "LTSCALE": return db?.Ltscale ?? 1.0;
                // Always 1 here, whether or not the drawing changed. AutoCAD reports 0 for an
                // unmodified drawing.
                case "DBMOD": return (short)1;
            }
            lock (variables)
            {
                if (variables.TryGetValue(name, out var v)) return v;
            }
            throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown system variable " + name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            var db = DocumentManager.MdiActiveDocument?.Database;
            switch (name.ToUpperInvariant())
            {
                case "CLAYER":
                    var lt = (LayerTable)db.LayerTableId.Target;
                    db.Clayer = lt[(string)value];
                    return;
                case "INSUNITS": db.Insunits = (UnitsValue)Convert.ToInt32(value); return;
                case "MEASUREMENT": db.Measurement = (MeasurementValue)Convert.ToInt32(value); return;
                case "LUNITS": db.Lunits = Convert.ToInt32(value); return;
                case "LUPREC": db.Luprec = Convert.ToInt32(value); return;
                case "CANNOSCALE": db.header["CANNOSCALE"] = (string)value; return;
                case "CTAB": LayoutManager.Current.CurrentLayout = (string)value; return;
            }
            lock (variables)
            {
                if (!variables.ContainsKey(name)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown system variable " + name);
                variables[name] = value;
            }
        }

        /// <summary>
        /// Records the text and writes it to the command line instead of showing AutoCAD's modal
        /// message box, so nothing waits for the user.
        /// </summary>
        public static void ShowAlertDialog(string message)
        {
            Alerts.Add(message);
            Editor.Write("\n** " + message + " **\n");
        }

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) => ModalDialogHandler(formToShow);
        /// <summary>
        /// The owner and persistSizeAndPosition arguments are ignored here. AutoCAD parents the
        /// dialog to the owner and can restore the dialog's saved size and position.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow) => ModalDialogHandler(formToShow);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow, bool persistSizeAndPosition) => ModalDialogHandler(formToShow);
        public static void ShowModelessDialog(System.Windows.Forms.Form formToShow) => formToShow.Show();
        public static void ShowModelessDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow) => formToShow.Show();
        public static bool? ShowModalWindow(System.Windows.Window window) => window.ShowDialog();
        /// <summary>
        /// The owner handle is ignored here as well.
        /// </summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window) => window.ShowDialog();
        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();

        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension menuExtension)
        {
            if (!ObjectContextMenus.TryGetValue(runtimeClass, out var list)) ObjectContextMenus[runtimeClass] = list = new List<ContextMenuExtension>();
            list.Add(menuExtension);
        }

        public static void RemoveObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension menuExtension)
        {
            if (ObjectContextMenus.TryGetValue(runtimeClass, out var list)) list.Remove(menuExtension);
        }

        public static void AddDefaultContextMenuExtension(ContextMenuExtension menuExtension) => AddObjectContextMenuExtension(RXClass.GetClass(typeof(object)), menuExtension);
        public static void RemoveDefaultContextMenuExtension(ContextMenuExtension menuExtension) => RemoveObjectContextMenuExtension(RXClass.GetClass(typeof(object)), menuExtension);
        /// <summary>
        /// UpdateScreen and Quit do nothing here. In AutoCAD they redraw the display and close the
        /// application.
        /// </summary>
        public static void UpdateScreen() { }
        public static void Quit() { }
    }

    /// <summary>
    /// Stand-in only: the host's command table. It holds the [CommandMethod] handlers of loaded assemblies
    /// by global name, and the host's own commands; it runs a command as typed at the command line.
    /// </summary>
    public static class CommandRegistry
    {
        private class Entry
        {
            public MethodInfo Method;
            public CommandMethodAttribute Attribute;
        }

        private static readonly Dictionary<string, Entry> commands = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Action<Document>> hostCommands = new Dictionary<string, Action<Document>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(Document, Type), object> instances = new Dictionary<(Document, Type), object>();
        private static readonly Queue<(Document, string)> queued = new Queue<(Document, string)>();
        private static int depth;

        /// <summary>The exception the last command ended with, if any.</summary>
        public static System.Exception LastError { get; private set; }
        public static IEnumerable<string> Names => commands.Keys.ToList();
        public static List<IExtensionApplication> Extensions { get; } = new List<IExtensionApplication>();

        /// <summary>Registers the commands of an assembly and starts its extension application, as the host does on NETLOAD.</summary>
        public static void Load(Assembly assembly)
        {
            Register(assembly);
            var attr = assembly.GetCustomAttributes(typeof(ExtensionApplicationAttribute), false).Cast<ExtensionApplicationAttribute>().FirstOrDefault();
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var apps = attr != null ? new[] { attr.Type } : types.Where(IsExtensionApplication).OrderBy(t => t.FullName).ToArray();
            foreach (var t in apps)
            {
                var app = (IExtensionApplication)Activator.CreateInstance(t, true);
                Extensions.Add(app);
                // As the host does, a failing Initialize is reported and the assembly's commands stay loaded.
                try { app.Initialize(); }
                catch (System.Exception e) { Editor.Write("\n" + t.FullName + ".Initialize failed: " + e.Message + "\n"); }
            }
        }

        private static bool IsExtensionApplication(Type t)
        {
            // A type whose fields need assemblies this machine lacks (WPF under Mono) cannot be loaded: it is no extension application.
            try { return typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface; }
            catch (System.Exception) { return false; }
        }

        public static void Register(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
            {
                MethodInfo[] methods;
                try { methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static); }
                catch (System.Exception) { continue; }
                foreach (var m in methods)
                {
                    object[] attributes;
                    try { attributes = m.GetCustomAttributes(typeof(CommandMethodAttribute), false); }
                    catch (System.Exception) { continue; }
                    foreach (CommandMethodAttribute a in attributes)
                        commands[a.GlobalName] = new Entry { Method = m, Attribute = a };
                }
            }
        }

        /// <summary>A command of the host itself, run by name like the plug-in's.</summary>
        public static void RegisterHostCommand(string name, Action<Document> action) => hostCommands[name] = action;

        public static bool IsCommand(string name) => commands.ContainsKey(Clean(name)) || hostCommands.ContainsKey(Clean(name));

        private static string Clean(string name) => name.Trim().TrimStart('_', '.', '-', '\'', '+');

        /// <summary>Runs one command by name in the active document; its prompts read the answer source.</summary>
        public static bool Run(string name)
        {
            var doc = Application.DocumentManager.MdiActiveDocument ?? throw new InvalidOperationException("No drawing is open");
            bool found = RunOne(doc, name);
            Drain();
            Application.RaiseIdle();
            return found;
        }

        private static bool RunOne(Document doc, string typed)
        {
            string name = Clean(typed);
            LastError = null;
            if (commands.TryGetValue(name, out var entry))
            {
                depth++;
                doc.CommandInProgress = entry.Attribute.GlobalName;
                doc.Editor.usePickSet = (entry.Attribute.Flags & CommandFlags.UsePickSet) != 0;
                doc.RaiseCommandWillStart(entry.Attribute.GlobalName);
                try
                {
                    object target = null;
                    if (!entry.Method.IsStatic)
                    {
                        var key = (doc, entry.Method.DeclaringType);
                        if (!instances.TryGetValue(key, out target)) instances[key] = target = Activator.CreateInstance(entry.Method.DeclaringType, true);
                    }
                    entry.Method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    LastError = e.InnerException;
                    Editor.Write("\nUnhandled exception in " + entry.Attribute.GlobalName + ": " + e.InnerException?.GetType().Name + ": " + e.InnerException?.Message + "\n");
                }
                finally
                {
                    depth--;
                    doc.Editor.usePickSet = false;
                    doc.Editor.PickFirst.Clear();
                    doc.CommandInProgress = "";
                    doc.RaiseCommandEnded(entry.Attribute.GlobalName);
                }
                return true;
            }
            if (hostCommands.TryGetValue(name, out var host))
            {
                depth++;
                try { host(doc); }
                catch (System.Exception e) { LastError = e; Editor.Write("\n" + e.Message + "\n"); }
                finally { depth--; }
                return true;
            }
            Editor.Write("Unknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.\n");
            return false;
        }

        internal static void Send(Document doc, string text)
        {
            queued.Enqueue((doc, text));
            if (depth == 0) Drain();
        }

        private static void Drain()
        {
            while (queued.Count > 0)
            {
                var (doc, text) = queued.Dequeue();
                RunTokens(doc, Tokens(text));
            }
        }

        /// <summary>Splits typed text where the command line does: at spaces and line ends.</summary>
        private static List<string> Tokens(string text)
        {
            var result = new List<string>();
            var current = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (c == ' ' || c == '\n' || c == '\r') { result.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            if (current.Length > 0) result.Add(current.ToString());
            return result;
        }

        /// <summary>Runs a command whose answers follow it in the list; the answers are used before other input.</summary>
        internal static void RunTokens(Document doc, List<string> tokens)
        {
            if (tokens.Count == 0) return;
            var answers = tokens.Skip(1).ToList();
            for (int i = answers.Count - 1; i >= 0; i--) Editor.Pending.AddFirst(answers[i]);
            int before = Editor.Pending.Count - answers.Count;
            RunOne(doc, tokens[0]);
            // What the command did not read is dropped, except a trailing Enter that ends the typed line.
            while (Editor.Pending.Count > before) Editor.Pending.RemoveFirst();
        }

        // The host's own commands, known from the start.
        private static readonly bool civilCommands = Civil.DatabaseServices.SurfaceLegendTableCommand.Register();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
        public static object GetSystemVariable(string name) => ApplicationServices.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => ApplicationServices.Application.SetSystemVariable(name, value);
        public static void ShowAlertDialog(string message) => ApplicationServices.Application.ShowAlertDialog(message);
        public static event EventHandler Idle
        {
            add => ApplicationServices.Application.Idle += value;
            remove => ApplicationServices.Application.Idle -= value;
        }
        /// <summary>
        /// Does nothing in this stub, where AutoCAD would redraw the display.
        /// </summary>
        public static void UpdateScreen() { }
    }
}
