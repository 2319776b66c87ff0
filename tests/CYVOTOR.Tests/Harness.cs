using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYVOTOR.Tests
{
    /// <summary>Does the host's part for a test: loads the plug-in once, opens a fresh drawing, queues the editor's answers.</summary>
    public static class Harness
    {
        private static bool loaded;

        /// <summary>A new, empty drawing as the active document, with no queued answers and an empty transcript.</summary>
        public static Document NewDrawing()
        {
            Application.DocumentManager.CloseAll();
            Editor.Transcript.Clear();
            Editor.Answers = new QueuedAnswers();
            Document doc = Application.DocumentManager.Add("");
            if (!loaded)
            {
                // As the host does at start-up: the plug-in loads with a drawing open.
                loaded = true;
                CommandRegistry.Load(typeof(PaletteViewModel).Assembly);
                Editor.Transcript.Clear();
            }
            return doc;
        }

        /// <summary>Opens a drawing file from tests/data as the active document.</summary>
        public static Document OpenDrawing(string name)
        {
            NewDrawing();
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "data", name);
            return Application.DocumentManager.Open(path);
        }

        /// <summary>Queues the answers the next prompts will read, in order.</summary>
        public static void Answer(params string[] answers) => Editor.Answers = new QueuedAnswers(answers);

        /// <summary>Runs a command by name as the host does, with the given answers to its prompts.</summary>
        public static string Run(string command, params string[] answers)
        {
            Answer(answers);
            int start = Editor.Transcript.Length;
            CommandRegistry.Run(command);
            return Editor.Transcript.ToString(start, Editor.Transcript.Length - start);
        }

        public static string Output => Editor.Transcript.ToString();

        /// <summary>Adds an entity to model space in its own transaction and returns its handle as typed at a prompt.</summary>
        public static string Add(Database db, Entity entity)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                ms.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
            }
            return entity.Handle.ToString();
        }
    }
}
