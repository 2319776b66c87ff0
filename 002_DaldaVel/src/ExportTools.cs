using System.Drawing;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using static DaldaVel.Data.ControlXamlData;
using DaldaVel.SectionExporter;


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

    }
    //CYVOTOR Intialize anyways in case no other tools are initialized.
    public class Extensions : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        /// <summary>
        /// Assumes an active document exists at load time; with no open drawing, doc is null and
        /// reading its Editor throws.
        /// </summary>
        public void Initialize()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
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
