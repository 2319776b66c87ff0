// The host example, a stand-in for the CAD host program: it opens the drawing (or a new one), loads
// CYVOTOR.dll from beside it into the stand-in's command registry, starts the plug-in's extension
// application, then reads standard input as the host's command line.
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Host
{
    /// <summary>Reads the answers to prompts from standard input, one line each.</summary>
    internal class ConsoleAnswers : IAnswerSource
    {
        public string Next(string prompt) => Console.In.ReadLine();
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            Editor.Echo = Console.Out;
            Editor.Answers = new ConsoleAnswers();
            var docs = Application.DocumentManager;
            if (args.Length > 0 && !File.Exists(args[0]))
            {
                docs.Add("").Database.SaveAs(args[0], DwgVersion.Current);
                docs.CloseAll();
            }
            Document doc = args.Length > 0 ? docs.Open(args[0]) : docs.Add("");
            Console.WriteLine("Drawing: " + doc.Name);

            // As the host does at start-up: the plug-in loads with a drawing open.
            string here = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            CommandRegistry.Load(Assembly.LoadFrom(Path.Combine(here, "CYVOTOR.dll")));

            while (true)
            {
                Editor.Write("\nCommand: ");
                string line = Console.In.ReadLine();
                if (line == null) break;
                line = line.Trim();
                Editor.Write(line + "\n");
                if (line.Length == 0) continue;
                doc = docs.MdiActiveDocument;
                if (line.StartsWith("SAVE", StringComparison.OrdinalIgnoreCase) && (line.Length == 4 || line[4] == ' '))
                {
                    string path = line.Length > 5 ? line.Substring(5).Trim() : doc.Name;
                    doc.Database.SaveAs(path, DwgVersion.Current);
                    Editor.Write("Saved " + path + "\n");
                    continue;
                }
                CommandRegistry.Run(line);
            }
            Console.WriteLine();
            return 0;
        }
    }
}
