using System.Drawing;
using System.IO;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using TordeLor.SectionExporter;
using TordeLor.FinalExporter;


namespace DaldaVel
{
    public class ExportTools
    {
        //The palette set objects for ribbon palette instances
        private static LanleLin.PaletteSetWithCloseEvent BatchExportSectionsPalette = null;

        /// <summary>
        /// Toggles the palette: the first call creates and shows it, a call while it is visible
        /// hides and disposes it, and a call while it is hidden replaces it with a new instance.
        /// </summary>
        [CommandMethod("BatchSectionExport")]
        public void BatchExportSections()
        {
            // Nothing is created or toggled unless the entitlement check passes.
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            else
            {
				//New Dialog
                if (BatchExportSectionsPalette == null)
                {
                    SectionExporterPaletteSet themeManager = new SectionExporterPaletteSet
                    {
                        Size = new Size(800, 500),
                        Name = "Batch Export Sections"
                    };

                    themeManager.Visible = true;
                    BatchExportSectionsPalette = themeManager;
                }
				//close
                else if (BatchExportSectionsPalette.Visible)
                {
                    BatchExportSectionsPalette.Visible = false;
                    // The reference is cleared after disposal so the next call takes the create
                    // branch.
                    BatchExportSectionsPalette.Dispose();
                    BatchExportSectionsPalette = null;
                }
                else
                {
                    //New Dialog
                    SectionExporterPaletteSet themeManager = new SectionExporterPaletteSet
                    {
                        Size = new Size(800, 500),
                        Name = "Batch Export Sections"
                    };

                    themeManager.Visible = true;
                    BatchExportSectionsPalette = themeManager;
                    BatchExportSectionsPalette.Visible = true;
                }
            }
        }

        private static LanleLin.PaletteSetWithCloseEvent FinalExporterPalette = null;

        /// <summary>
        /// Toggles the final exporter palette as BatchExportSections toggles its own.
        /// </summary>
        public void FinalExporter()
        {
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            if (FinalExporterPalette != null && FinalExporterPalette.Visible)
            {
                FinalExporterPalette.Visible = false;
                FinalExporterPalette.Dispose();
                FinalExporterPalette = null;
            }
            else
            {
                FinalExporterPalette = new FinalExporterPaletteSet { Size = new Size(800, 600) };
                FinalExporterPalette.Visible = true;
            }
        }

        /// <summary>
        /// Writes each paper space layout of the active drawing to its own file in the drawing's
        /// folder, named after the drawing and the layout. It works on a copy of the drawing, so
        /// unsaved changes are exported and the open drawing is left as it is.
        /// </summary>
        public void ExportLayouts()
        {
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string folder = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX");
            try
            {
                // A session command runs outside the drawing's command context, so it locks the
                // drawing itself.
                using (doc.LockDocument())
                using (Database copy = doc.Database.Wblock())
                {
                    var exporter = new DrawingExporter(folder, message => ed.WriteMessage("\n" + message));
                    exporter.SaveAsMultipleLayoutFiles(copy, new DrawingFile(Path.Combine(folder, Path.GetFileName(doc.Name))));
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage($"\nError exporting layouts: {ex.Message}");
            }
        }

    }
    //CYVOTOR Intialize anyways in case no other tools are initialized.
    public class Extensions : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        /// <summary>
        /// Attaches the surface menu; the message is written only when a document is open.
        /// </summary>
        public void Initialize()
        {
            TordeLor.SurfaceContextMenu.Attach();
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
            ed.WriteMessage("\nDaldaVel loaded.");
        }

        public void Terminate()
        {

        }
    }

    //this is referenced in the addinmanifest, for main.addin
    public class PluginExtension : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }
    }

}
