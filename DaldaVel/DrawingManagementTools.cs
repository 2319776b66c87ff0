/*
 * Registers AutoCAD and Civil 3D commands for drawing upkeep. ResetScales reads scale definitions
 * from an XML settings file beside the assembly, erases every annotation scale that purging
 * allows, and adds back the listed ones that are missing. ConvertCivilTable explodes a Civil
 * legend table, rebuilds its text into pipe-delimited lines, writes them into a plain AutoCAD
 * table placed beside the source, and copies the lines to the clipboard. Other commands swap the
 * identities of two picked entities or show palettes. The palette instances live in static fields,
 * so they are shared across command calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Xml.XPath;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Controls;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.ApplicationServices;
using DaldaVel.FindReplaceObjects;
using DaldaVel.BatchCreateAlignments;
using DaldaVel.ThemeManager;
using DaldaVel.XrefRenamer;
using MessageBox = System.Windows.MessageBox;
using DataFormats = System.Windows.Forms.DataFormats;
using Clipboard = System.Windows.Forms.Clipboard;
using Size = System.Drawing.Size;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using TableStyle = Autodesk.Civil.DatabaseServices.Styles.TableStyle;
using LanleLin;


//The CommandClass for this commandset
namespace DaldaVel
{
    /// <summary>
    /// Builds on Tools, whose DrawingImperialCheck, CheckEntitlements and PickLegendTable the
    /// commands below call.
    /// </summary>
    class DrawingManagementTools : Tools
    {
        // Palette set objects for ribbon palette instances
        private static PaletteSetWithCloseEvent batchCreateAlignmentsPalette;
        /// <summary>
        /// Holds the most recently created theme palette; when it is hidden, the next command call
        /// replaces it with a new instance instead of reshowing it.
        /// </summary>
        private static Autodesk.AutoCAD.Windows.PaletteSet themeManagerPalette;
        /// <summary>
        /// Same create, hide or replace cycle as the theme palette, used by XrefRepather.
        /// </summary>
        private static Autodesk.AutoCAD.Windows.PaletteSet xrefRenamerPalette;

        public void BatchExportCivilObjectsToAutocad()
        {
        }

        /// <summary>
        /// The whole read, purge and add sequence runs twice, and each pass rebuilds the scale list
        /// from the XML.
        /// </summary>
        [CommandMethod("ResetScales")]
        public void ResetScales()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database dwgdb = doc.Database;
            Editor ed = doc.Editor;

            // The settings file sits in a Resources folder next to the loaded assembly. Loading it
            // happens outside the try block, so a missing or malformed file ends the command with
            // an exception.
            string xmlFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "Resources", "CYVOTOR_Settings.xml");
            XPathDocument myXPathDoc = new XPathDocument(xmlFilePath);
            XPathNavigator myXPathNav = myXPathDoc.CreateNavigator();

            // Selects the Imperial or Metric Scale nodes, so only one unit system is ever
            // restored.
            bool Imperial = Tools.DrawingImperialCheck();
            for (int x = 0; x < 2; x++)
            {
                List<AnnotationScale> annotationscales = new List<AnnotationScale>();
                XPathExpression myXPathExpr;
                XPathNodeIterator myXPathIterator;
                if (Imperial)
                {
                    myXPathExpr = myXPathNav.Compile("CYVOTORSettings/Scales/Imperial/Scale");
                    myXPathIterator = myXPathNav.Select(myXPathExpr);
                }
                else
                {
                    myXPathExpr = myXPathNav.Compile("CYVOTORSettings/Scales/Metric/Scale");
                    myXPathIterator = myXPathNav.Select(myXPathExpr);
                }
                List<string> scalenames = new List<string>();
                List<double> drawingscales = new List<double>();
                List<double> paperscales = new List<double>();
                while (myXPathIterator.MoveNext())
                {
                    string scalename = myXPathIterator.Current.GetAttribute("Name", "");
                    double drawingscale = Convert.ToDouble(myXPathIterator.Current.GetAttribute("DrawingUnits", ""));
                    double paperscale = Convert.ToDouble(myXPathIterator.Current.GetAttribute("PaperUnits", ""));
                    AnnotationScale s = new AnnotationScale();
                    s.Name = scalename;
                    s.DrawingUnits = drawingscale;
                    s.PaperUnits = paperscale;
                    annotationscales.Add(s);
                    scalenames.Add(scalename);
                    drawingscales.Add(drawingscale);
                    paperscales.Add(paperscale);
                }

                // Gathers the id of every annotation scale in the drawing as a purge candidate.
                ObjectIdCollection ids = new ObjectIdCollection();

                try
                {
                    ObjectContextManager ocm = dwgdb.ObjectContextManager;
                    if (ocm != null)
                    {
                        ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

                        // Iterate through the annotation scales and purge them if not in use.
                        foreach (ObjectContext oc in occ)
                        {
                            if (oc is AnnotationScale)
                            {
                                ids.Add(new ObjectId(oc.UniqueIdentifier));
                            }
                        }
                        // Purge removes from ids every scale still referenced by the drawing. Only
                        // unreferenced scales reach the erase loop, which is why the closing
                        // message says scales in use can not be deleted.
                        dwgdb.Purge(ids);

                        Transaction tr = dwgdb.TransactionManager.StartTransaction();
                        using (tr)
                        {
                            int purgedItemsCount = ids.Count;
                            foreach (ObjectId id in ids)
                            {
                                // Each erase has its own try, so one scale that fails to open or
                                // erase does not stop the rest.
                                try
                                {
                                    DBObject scalesDbObject = tr.GetObject(id, OpenMode.ForWrite);
                                    scalesDbObject.Erase();
                                }
                                catch
                                {
                                    purgedItemsCount--;
                                }
                            }
                            tr.Commit();
                        }
                        // Fetches the collection again after the commit, so the name check sees
                        // only the scales that survived erasure.
                        occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                        foreach (AnnotationScale item in annotationscales)
                        {
                            bool isScaleExist = false;
                            foreach (ObjectContext occItem in occ)
                            {
                                // Matching is by name only. For example, a surviving in-use scale
                                // named 1:100 blocks the XML 1:100 entry even if its unit values
                                // differ.
                                if (occItem.Name == item.Name)
                                    isScaleExist = true;
                            }
                            if (!isScaleExist)
                            {
                                occ.AddContext(item);
                            }
                        }
                    }
                }
                catch (System.Exception error)
                {
                    // Errors are written to the command line, and the loop still goes on to its
                    // next pass.
                    ed.WriteMessage(error.ToString());
                }
            }

            if (Imperial)
            {
                ed.WriteMessage("Scales have been reset to imperial, Currently used scales can not be deleted");
            }
            else
            {
                ed.WriteMessage("Scales have been reset to metric, Currently used scales can not be deleted");
            }
        }

        /// <summary>
        /// The output table uses the drawing's current table style. The source legend table stays
        /// in place.
        /// </summary>
        [CommandMethod("CYVOTORConvertCivilTable", CommandFlags.Modal)]
        public void ConvertCivilTable()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<string> datastring = new List<string>();
            List<double> x_values = new List<double>();

            Point3d location;

            // Prompt to select a LegendTable to convert
            LegendTable ct = PickLegendTable("Pick a Civil Legend Table to convert");
            // A null pick, for example a cancelled prompt, ends the command before any transaction
            // starts.
            if (ct == null) { ed.WriteMessage("Nothing Selected.."); return; }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                DBObjectCollection objColl = new DBObjectCollection();
                LegendTable ctobj = tr.GetObject(ct.ObjectId, OpenMode.ForWrite) as LegendTable;
                // Places the new table one table-width to the right of the source's right edge,
                // level with its top. For bounds X 100 to 160, the width is 60 and the position X
                // is 220.
                double offsetdistance = ctobj.Bounds.Value.MaxPoint.X - ctobj.Bounds.Value.MinPoint.X;
                location = new Point3d(ctobj.Bounds.Value.MaxPoint.X + offsetdistance, ctobj.Bounds.Value.MaxPoint.Y, 0);
                // Explode only fills objColl. Nothing it returns is added to the database, so the
                // source table is not changed.
                ctobj.Explode(objColl);

                DBObjectCollection mtextcoll = new DBObjectCollection();
                // The cast expects the first exploded object to be a block reference; any other
                // type throws here.
                BlockReference blkref = (BlockReference)objColl[0];
                blkref.Explode(mtextcoll);

                List<MText> mtextlist = mtextcoll.OfType<Entity>().Where(t => t is MText)
                    .Select(t => t as MText)
                    .ToList();

                ObjectId styleid = ctobj.StyleId;

                TableStyle cts = tr.GetObject(styleid, OpenMode.ForRead) as TableStyle;
                int numcol = cts.ColumnStyles.Count;
                datastring.Add(cts.Title);
                // Drops the first MText of the exploded text. The first output line is the style's
                // Title instead.
                mtextlist.RemoveAt(0);

                // Joins the style's column headers with '|', so columns Number and Elevation give
                // "Number|Elevation".
                string headerstringstrheader = "";
                foreach (ColumnStyle item in cts.ColumnStyles)
                {
                    if (headerstringstrheader == "")
                    {
                        headerstringstrheader = item.HeaderString;
                    }
                    else
                    {
                        headerstringstrheader = headerstringstrheader + "|" + item.HeaderString;
                    }
                }
                datastring.Add(headerstringstrheader);

                double header_ycoord = mtextlist[0].Location.Y;
                // Sorts top to bottom, then left to right within an identical Y, so the first
                // numcol entries are the header row cells.
                List<MText> mtextlistSorted =
                        mtextlist.OrderByDescending(item => item.Location.Y)
                                    .ThenBy(item => item.Location.X)
                                     .ToList();
                // Records each header cell's X as that column's position. This needs at least
                // numcol MText objects after the header removal above, or indexing throws.
                for (int x = 0; x < numcol; x++)
                {
                    x_values.Add(mtextlistSorted[x].Location.X);
                }
                // Half the spacing between the first two columns is the tolerance for deciding
                // that a cell lies in a later column. For header X values 10 and 25, offsetdis is
                // 7.5. It needs at least two columns.
                double offsetdis = (x_values[1] - x_values[0]) / 2;

                //remove header and re sort
                mtextlistSorted.RemoveRange(0, numcol);

                // comparevalue is the Y of the row being built, and x2 is the index of the next
                // column to fill.
                double comparevalue = mtextlistSorted[0].Location.Y;
                int x2 = 1;
                string stringtoadd = mtextlistSorted[0].Text;
                // Rows are grouped by exact equality of Y. Each column that a cell lies beyond gets
                // a non-breaking space, and the cell goes in the column it falls under.
                for (int x = 1; x < mtextlistSorted.Count; x++)
                {
                    if (mtextlistSorted[x].Location.Y == comparevalue)
                    {
                        while (x2 < numcol - 1 && (mtextlistSorted[x].Location.X - x_values[x2]) >= offsetdis)
                        {
                            stringtoadd = stringtoadd + "|" + "\u00a0";
                            x2++;
                        }
                        stringtoadd = stringtoadd + "|" + mtextlistSorted[x].Text;
                        x2++;
                    }
                    else
                    {
                        // A change in Y closes the current row. The new cell always starts the
                        // next line as its first field, whatever its X, so a row with an empty
                        // first column shifts left.
                        comparevalue = mtextlistSorted[x].Location.Y;
                        if (stringtoadd != "")
                        {
                            datastring.Add(stringtoadd);
                            stringtoadd = mtextlistSorted[x].Text;
                            x2 = 1;
                        }
                    }
                }
                // Stores the last row, which the loop never closes itself.
                if (stringtoadd != "")
                {
                    datastring.Add(stringtoadd);
                }

                //create table
                int rowheight = 3;
                int colwidth = 15;
                double textHT = 1.4;
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Row height, column width and text height are fixed drawing-unit values, whatever
                // the source table's size.
                Table table = new Table();
                table.TableStyle = db.Tablestyle;
                table.SetRowHeight(rowheight);
                table.SetColumnWidth(colwidth);
                table.Position = location;
                //Title
                table.InsertRows(1, rowheight, 1);
                //Columns
                table.InsertColumns(0, colwidth, (numcol - 1));
                // Row 0 takes the title from datastring[0], and row 1 takes the headers from
                // datastring[1].
                Cell cell1 = table.Cells[0, 0];
                cell1.Value = datastring[0];
                cell1.Alignment = CellAlignment.MiddleCenter;
                cell1.TextHeight = textHT;
                //Headers
                string[] headers = datastring[1].Split('|');
                // The header line was joined from the same ColumnStyles that set numcol, so it
                // splits into exactly numcol fields.
                for (int x = 0; x < numcol; x++)
                {
                    Cell cell2 = table.Cells[1, x];
                    cell2.Value = headers[x];
                    cell2.Alignment = CellAlignment.MiddleCenter;
                    cell2.TextHeight = textHT;
                }
                //Rest of columns
                for (int x = 2; x < datastring.Count; x++)
                {
                    // Each data line becomes a new row at the bottom, with at most numcol fields.
                    string[] stringlist = datastring[x].Split('|');
                    // Appends each data line as a new bottom row.
                    table.InsertRows(table.Rows.Count, rowheight, 1);
                    int rowcheck = table.Rows.Count - 1;
                    // Fields beyond numcol are dropped, and shorter lines leave their trailing
                    // cells empty.
                    for (int y = 0; y < stringlist.Length && y < numcol; y++)
                    {
                        Cell cell2 = table.Cells[rowcheck, y];
                        cell2.Value = stringlist[y];
                        cell2.Alignment = CellAlignment.MiddleCenter;
                        cell2.TextHeight = textHT;
                    }
                }
                btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(table);
                tr.AddNewlyCreatedDBObject(table, true);
                // The clipboard format is named after the full type name of List<string>, so a
                // reader must ask for that same format name to get the list back. Passing false to
                // SetDataObject means the data is not kept once the application exits.
                DataFormats.Format df = DataFormats.GetFormat(typeof(List<string>).FullName);
                var clipData = new System.Windows.Forms.DataObject();
                clipData.SetData(df.Name, false, datastring);
                Clipboard.SetDataObject(clipData, false);
                ed.WriteMessage("Table Data Copied to clipboard");
                // The commit comes after the clipboard write, so the clipboard already holds the
                // lines even if the commit failed.
                tr.Commit();
            }
            
        }

        [CommandMethod("CYVOTORSwapObjectIDs", CommandFlags.Modal)]
        public void SwapObjectIds()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<ObjectId> tableStyles = CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList<ObjectId>();
            Editor ed = doc.Editor;

            // Cancelling a prompt leaves ObjectId null, and this check catches that.
            PromptEntityResult promptText = ed.GetEntity("Pick First Object to swap Ids with");
            if (promptText.ObjectId == ObjectId.Null)
            {
                ed.WriteMessage("First Object is Null, try again");
                return;
            }

            PromptEntityResult promptText2 = ed.GetEntity("Pick Second Object to swapIds with");
            if (promptText2.ObjectId == ObjectId.Null)
            {
                ed.WriteMessage("Second Object is Null, try again");
                return;
            }

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                Entity ent_first = trans.GetObject(promptText.ObjectId, OpenMode.ForRead) as Entity;
                Entity ent_second = trans.GetObject(promptText2.ObjectId, OpenMode.ForRead) as Entity;

                try
                {
                    // SwapIdWith needs the entity open for write, which is why the entity is
                    // upgraded from its read open.
                    ent_first.UpgradeOpen();
                    // The two true arguments swap extended data and extension dictionaries along
                    // with the ids.
                    ent_first.SwapIdWith(promptText2.ObjectId, true, true);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception es)
                {
                    // After a failed swap, the transaction still commits and the closing message
                    // still prints.
                    ed.WriteMessage("\nCould not swap identities: " + es.Message);
                }

                trans.Commit();


                // Prints the ids as they were picked before the swap.
                ed.WriteMessage("Entity 1 ID=" + promptText.ObjectId.ToString() + " swapped with Entity 2 ID=" + promptText2.ObjectId.ToString());
            }
        }

        /// <summary>
        /// Locks the document itself because it is not a command and may run outside a command
        /// context. The lock is released by the Dispose at the end.
        /// </summary>
        internal void FixDrawingSettings()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
            Database dwgDatabase = doc.Database;
            Editor editor = doc.Editor;

            // The transaction is started on the working database rather than on doc.Database.
            var transaction = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (transaction)
            {
                // Sets the grid scale factor to this fixed value whatever it was before.
                civDoc.Settings.DrawingSettings.TransformationSettings.GridScaleFactor = 1.001;
                transaction.Commit();
            }

            docLock.Dispose();
        }

        [CommandMethod("CYVOTORFindAndReplace", CommandFlags.Modal)]
        public void FindReplaceObjects()
        {
            var frUserControl = new FindReplaceUserControl();

            // ShowDialog is modal, so the command does not return until the dialog closes.
            frUserControl.ShowDialog();
        }

        [CommandMethod("CTDtableChange", CommandFlags.Modal)]
        public void ChangeCivil3DTableTest()
        {
        }
        /// <summary>
        /// Unlike the other palette commands, this one only shows the palette and never hides it.
        /// The instance is reused until it is disposed.
        /// </summary>
        [CommandMethod("CYVOTORBatchCreateAlignments", CommandFlags.Modal)]
        public void BatchCreateAlignments()
        {
            if (batchCreateAlignmentsPalette == null || batchCreateAlignmentsPalette.IsDisposed)
            {
                batchCreateAlignmentsPalette = new BatchCreateAlignmentsPaletteSet();
            }

            batchCreateAlignmentsPalette.Visible = true;
        }

        /// <summary>
        /// Theme manager loading code
        /// </summary>
        [CommandMethod("CYVOTOR18XTheme", CommandFlags.Modal)]
        public void ThemeManager()
        {
            // Commands are available only when the entitlement check passes.
            if (!CheckEntitlements())
            {
                return;
            }
            else
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The command works in three states: with no palette it creates and shows one,
                // with a visible palette it hides it and keeps the instance, and with a hidden
                // palette it creates a new one and stores it. The hidden instance is not disposed.
                if (themeManagerPalette == null)
                {
                    ThemeManagerPaletteSet themeManager = new ThemeManagerPaletteSet
                    {
                        Size = new Size(700, 590),
                        Name = "Theme Manager"
                    };

                    themeManager.Visible = true;
                    themeManagerPalette = themeManager;
                }
                else if (themeManagerPalette.Visible)
                {
                    themeManagerPalette.Visible = false;
                }
                else
                {
                    ThemeManagerPaletteSet themeManager = new ThemeManagerPaletteSet
                    {
                        Size = new Size(700, 590),
                        Name = "Theme Manager"
                    };

                    themeManager.Visible = true;
                    themeManagerPalette = themeManager;
                    themeManagerPalette.Visible = true;
                }
            }
        }

		[CommandMethod("CYVOTORXrefRepather", CommandFlags.Modal)]
		public void XrefRepather()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument civDoc = CivilApplication.ActiveDocument;
			Database dwgdb = doc.Database;

			// Follows the same three-state toggle as ThemeManager, but with no entitlement check.
			if (xrefRenamerPalette == null)
            {
				XrefRenamerPaletteSet themeManager = new XrefRenamerPaletteSet
				{
					Size = new Size(800, 400),
					Name = "Xref Renamer"
				};

				themeManager.Visible = true;
				xrefRenamerPalette = themeManager;
			}
			else if (xrefRenamerPalette.Visible)
            {
				xrefRenamerPalette.Visible = false;
			}
			else
            {
				XrefRenamerPaletteSet themeManager = new XrefRenamerPaletteSet
				{
					Size = new Size(800, 400),
					Name = "Xref Renamer"
				};

				themeManager.Visible = true;
				xrefRenamerPalette = themeManager;
				xrefRenamerPalette.Visible = true;
			}
		}
    }
}
