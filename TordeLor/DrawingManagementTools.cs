/*
 * Provides AutoCAD and Civil 3D drawing-housekeeping commands. They reset annotation scales from
 * an XML settings file, batch wblock-clean chosen drawings, rebuild a Civil legend table as a
 * plain AutoCAD table, and toggle automatic rebuild on surfaces and corridors. The rebuild toggle
 * keeps its state in one dictionary under the named objects dictionary: the Set and Save helpers
 * write one xrecord for a drawing-wide flag and one per object handle, and the Get helpers read
 * them back. The remaining commands open or toggle palette sets held in static fields that outlive
 * each call, and offer small tools for a grid scale factor, a find/replace dialog and swapping two
 * entities' object ids.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using TordeLor.AIRenamer;
using TordeLor.BatchCreateAlignments;
using TordeLor.DrawingStandardizer;
using TordeLor.FindReplaceObjects;
using TordeLor.GeoSticks;
using TordeLor.ThemeManager;
using DaldaVel.XrefRenamer;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.XPath;

namespace TordeLor
{
    /// <summary>
    /// Commands inherit from Tools and call its static helpers (DrawingImperialCheck,
    /// PickLegendTable, CheckEntitlements) directly.
    /// </summary>
    class DrawingManagementTools : Tools
    {
        /// <summary>
        /// Palette sets are static so repeated command calls find the window opened earlier. Each
        /// opener tests the field for null before creating a new set, and several also test
        /// IsDisposed.
        /// </summary>
        private static PaletteSetWithCloseEvent batchCreateAlignmentsPalette;
        private static PaletteSetWithCloseEvent geosticksPalette;
        private static PaletteSetWithCloseEvent drawingStandardizerPalette;
        /// <summary>
        /// Typed as a plain PaletteSet, unlike most of its neighbours, and its opener only tests it
        /// for null, never for disposal.
        /// </summary>
        private static PaletteSet themeManagerPalette;
        private static PaletteSetWithCloseEvent aiRenamerPalette;
        /// <summary>
        /// Also a plain PaletteSet, assigned an XrefRenamerPaletteSet by XrefRepather and only
        /// checked for null.
        /// </summary>
        private static Autodesk.AutoCAD.Windows.PaletteSet xrefRenamerPalette;
        
        /// <summary>
        /// Replaces the active drawing's annotation scales with the imperial or metric list from
        /// the settings file. A null imperialDrawing lets Tools.DrawingImperialCheck decide, while
        /// ResetScalesACAD passes a value in. Each of the two passes reads the list, collects every
        /// AnnotationScale context, purges that set, erases what it can, then adds each listed
        /// scale whose name is not already present. Scales in use survive, as the closing message
        /// says.
        /// </summary>
        public void ResetScales(bool? imperialDrawing = null)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc =
               Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            //grab settings from xml doc
            string settingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "CYVOTOR_Settings.xml");
            // The settings file sits in a Resources folder beside the executing assembly; if it is
            // missing, XPathDocument throws here, before any scale is touched and outside the try
            // below.
            XPathDocument settings = new XPathDocument(settingsFile);
            XPathNavigator nav = settings.CreateNavigator();

            // True means imperial: an explicit argument wins, otherwise the drawing itself is
            // tested once and the same answer is used for both passes and the final message.
            var drawingUnit = imperialDrawing ?? Tools.DrawingImperialCheck();
            //Do the update twice to make sure wide block scales are added
            for (int i = 0; i < 2; i++)
            {
                //create list of newScales from settings file
                List<AnnotationScale> newScales = new List<AnnotationScale>();

                //detect required scales by drawing units
                XPathExpression expr;
                XPathNodeIterator iterator;
                // The two branches differ only in the XPath, selecting every Scale element under
                // either the Imperial or the Metric node.
                if (drawingUnit)
                {
                    expr = nav.Compile("CYVOTORSettings/Scales/Imperial/Scale");
                    iterator = nav.Select(expr);
                }
                else
                {
                    expr = nav.Compile("CYVOTORSettings/Scales/Metric/Scale");
                    iterator = nav.Select(expr);
                }

                List<String> scaleNames = new List<String>();
                List<double> drawingUnits = new List<double>();
                List<double> paperUnits = new List<double>();

                //iterate through all scales
                while (iterator.MoveNext())
                {
                    //get the attributes from scale in settings file
                    var name = iterator.Current.GetAttribute("Name", "");
                    double drawing = Convert.ToDouble(iterator.Current.GetAttribute("DrawingUnits", ""));
                    double paper = Convert.ToDouble(iterator.Current.GetAttribute("PaperUnits", ""));

                    //create new annotation scale
                    AnnotationScale annoScale = new AnnotationScale();

                    //set attribute values
                    annoScale.Name = name;
                    // An annotation scale's ratio is PaperUnits to DrawingUnits; for example
                    // PaperUnits 1 and DrawingUnits 20 give a 1:20 scale.
                    annoScale.DrawingUnits = drawing;
                    annoScale.PaperUnits = paper;

                    //add scale to newScales list
                    newScales.Add(annoScale);

                    //add scale info to list
                    scaleNames.Add(name);
                    drawingUnits.Add(drawing);
                    paperUnits.Add(paper);
                }

                //create objectIDCollection to store all scales to delete
                ObjectIdCollection scalesToDelete = new ObjectIdCollection();

                //Purge/Delete all scales
                try
                {
                    // With no context manager both the removal and the add steps are skipped for
                    // that pass, and only the closing message appears.
                    ObjectContextManager ocm = db.ObjectContextManager;

                    if (ocm != null)
                    {
                        // ACDB_ANNOTATIONSCALES is the context collection holding the drawing's
                        // annotation scales; the same name is fetched again before adding so the
                        // lookup sees the collection after erasing.
                        ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

                        foreach (ObjectContext oc in occ)
                        {
                            if (oc is AnnotationScale)
                            {
                                // The context's UniqueIdentifier is turned into an ObjectId so the
                                // scale can go through Purge and GetObject like any database
                                // object.
                                scalesToDelete.Add(new ObjectId(oc.UniqueIdentifier));
                            }
                        }



                        // Purge removes from the collection every id that is still referenced, so
                        // afterwards scalesToDelete holds only scales nothing uses; scales in use
                        // never reach the erase loop and stay in the drawing.
                        db.Purge(scalesToDelete);

                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            // deleteCount starts at the number of purgeable scales and drops by
                            // one for each erase that throws; such errors are swallowed so one
                            // stuck scale does not stop the rest.
                            var deleteCount = scalesToDelete.Count;
                            foreach (ObjectId id in scalesToDelete)
                            {
                                try
                                {

                                    trans.GetObject(id, OpenMode.ForWrite).Erase();
                                }
                                catch
                                {
                                    deleteCount--;
                                }
                            }
                            trans.Commit();
                        }

                        //now add settings defaults
                        occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

                        // A listed scale is added only when no context in the collection has
                        // exactly the same name (case-sensitive ==), so a scale kept because it is
                        // in use and also listed is not duplicated.
                        foreach (AnnotationScale scaleToAdd in newScales)
                        {
                            bool found = false;
                            foreach (ObjectContext oc in occ)
                            {
                                if (oc.Name == scaleToAdd.Name)
                                {
                                    found = true;
                                }
                            }
                            if (!found)
                            {
                                // AddContext copies the name and units into a new scale in the
                                // drawing; repeating the whole pass a second time gives any scale
                                // that failed to add on the first pass another chance against the
                                // refreshed collection.
                                occ.AddContext(scaleToAdd);
                            }
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure in the removal or add steps is written to the command line, and
                    // the loop still runs its remaining pass.
                    ed.WriteMessage(ex.ToString());
                }
            }
            // The message reports the unit system that drove both passes, not how many scales were
            // removed or added.
            if (drawingUnit)
            {
                ed.WriteMessage("Scales have been reset to imperial, Currently used scales can not be deleted");
            }
            else
            {
                ed.WriteMessage("Scales have been reset to metric, Currently used scales can not be deleted");
            }
        }

        /// <summary>
        /// ResetScales for a plain AutoCAD drawing: the scale list follows the drawing's insertion units.
        /// </summary>
        public void ResetScalesACAD()
        {
            // A non-null argument bypasses the Civil-based check inside ResetScales, so plain
            // AutoCAD drawings choose the list from their insertion units.
            ResetScales(ToolsAcad.DrawingImperialCheckACAD());
        }

        /// <summary>
        /// Asks for a Civil 3D unit override, then for one or more DWG files, and hands each path
        /// to C3Dfixers.WblockCleanDrawing together with the editor and the chosen override. Files
        /// are counted as successes or errors by the result's Success flag. Cancelling either
        /// prompt returns before any file is opened, and a summary with the totals is printed at
        /// the end.
        /// </summary>
        public void WblockXrefClean()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            // First, prompt user for Civil 3D unit override option
            Autodesk.AutoCAD.EditorInput.PromptKeywordOptions unitOptionsPrompt = new Autodesk.AutoCAD.EditorInput.PromptKeywordOptions(
                "\nCivil 3D Unit Override");
            unitOptionsPrompt.Keywords.Add("KeepExisting");
            unitOptionsPrompt.Keywords.Add("ForceMetric");
            unitOptionsPrompt.Keywords.Add("ForceImperial");
            unitOptionsPrompt.Message = "\nSelect Civil 3D unit override option [KeepExisting/ForceMetric/ForceImperial] <KeepExisting>";
            // AllowNone lets a bare Enter return PromptStatus.None, which the code below treats as
            // KeepExisting, matching the default shown in the message.
            unitOptionsPrompt.AllowNone = true;

            Autodesk.AutoCAD.EditorInput.PromptResult unitOptionsResult = ed.GetKeywords(unitOptionsPrompt);
            
            // Default to KeepExisting if user pressed ENTER (None) or didn't make a valid selection
            C3Dfixers.Civil3DUnitOverride unitOverrideOption = C3Dfixers.Civil3DUnitOverride.KeepExisting;
            // Only None and OK continue; any other status, such as Cancel from Esc, leaves before
            // the file dialog opens.
            if (unitOptionsResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None)
            {
                unitOverrideOption = C3Dfixers.Civil3DUnitOverride.KeepExisting;
                ed.WriteMessage("\nUnit override: Keep existing units (default)\n");
            }
            else if (unitOptionsResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                // StringResult holds the matched keyword; if it matched none of the three cases,
                // unitOverrideOption keeps its KeepExisting initial value and no message is
                // written.
                switch (unitOptionsResult.StringResult)
                {
                    case "KeepExisting":
                        unitOverrideOption = C3Dfixers.Civil3DUnitOverride.KeepExisting;
                        ed.WriteMessage("\nUnit override: Keep existing units\n");
                        break;
                    case "ForceMetric":
                        unitOverrideOption = C3Dfixers.Civil3DUnitOverride.ForceMetric;
                        ed.WriteMessage("\nUnit override: Force all drawings to Metric (Meters)\n");
                        break;
                    case "ForceImperial":
                        unitOverrideOption = C3Dfixers.Civil3DUnitOverride.ForceImperial;
                        ed.WriteMessage("\nUnit override: Force all drawings to Imperial (Feet)\n");
                        break;
                }
            }
            else
            {
                // User cancelled
                ed.WriteMessage("\nOperation cancelled by user.\n");
                return;
            }

            // Now prompt user to select files using OpenFileDialog
            ed.WriteMessage("\nOpening file browser...\n");
            
            // This is the WPF OpenFileDialog; CheckFileExists rejects typed names of files that do
            // not exist, and Multiselect lets FileNames return several paths.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Choose XREFs to Wblock Clean",
                Filter = "AutoCAD Drawings (*.dwg)|*.dwg|All Files (*.*)|*.*",
                Multiselect = true,
                CheckFileExists = true
            };

            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (openFileDialog.ShowDialog() != true)
            {
                ed.WriteMessage("\nOperation cancelled by user.\n");
                return;
            }

            string[] filePaths = openFileDialog.FileNames;
            
            // Guards an empty selection, in which case the loop and the summary are skipped.
            if (filePaths.Length == 0)
            {
                ed.WriteMessage("\nNo files selected.\n");
                return;
            }

            ed.WriteMessage($"\n{filePaths.Length} file(s) selected for Wblock cleaning.\n");
            ed.WriteMessage("Starting process...\n");

            int successCount = 0;
            int failCount = 0;

            // Files are processed one after another in the order the dialog returned them, and the
            // counter in each progress line is one-based.
            for (int i = 0; i < filePaths.Length; i++)
            {
                string filePath = filePaths[i];
                string fileName = Path.GetFileName(filePath);

                ed.WriteMessage($"\n[{i + 1}/{filePaths.Length}] Processing: {fileName}\n");

                // Each file is handled independently with the same override; a failed result only
                // bumps failCount and the loop moves on to the next path.
                var result = C3Dfixers.WblockCleanDrawing(filePath, ed, unitOverrideOption);

                if (result.Success)
                {
                    successCount++;
                }
                else
                {
                    failCount++;
                }
            }
            // Successful plus Errors always adds up to the total, because every path lands in
            // exactly one counter.
            ed.WriteMessage($"\n========================================\n");
            ed.WriteMessage($"Wblock Clean Complete!\n");
            ed.WriteMessage($"Total files processed: {filePaths.Length}\n");
            ed.WriteMessage($"Successful: {successCount}\n");
            ed.WriteMessage($"Errors: {failCount}\n");
            ed.WriteMessage($"========================================\n");
        }

        /// <summary>
        /// Rebuilds a picked Civil legend table as a plain AutoCAD Table to the right of the
        /// original and copies the same rows to the clipboard. It explodes the legend table twice
        /// to reach its MText and takes the title and header names from the table style instead of
        /// the geometry. The remaining MText is sorted top to bottom and left to right, and items
        /// sharing a Y are joined with '|' into row strings. In stringlist, index 0 is the title,
        /// index 1 the headers and every later entry a data row.
        /// </summary>
        public void ConvertCivilTable()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            //generate variables

            //create list of table strings
            List<string> stringlist = new List<string>();

            //column location list
            List<double> columnLocationList = new List<double>();

            //pick table
            Autodesk.Civil.DatabaseServices.LegendTable civilTable = Tools.PickLegendTable("Pick a Civil Legend Table to convert");
            // Returns early when nothing was picked, so no transaction is started.
            if (civilTable == null)
            {
                ed.WriteMessage("Nothing Selected..");
                return;
            }

            //start transaction
            Transaction trans = db.TransactionManager.StartTransaction();
            // The transaction covers reading the style, building the new table and appending it;
            // the legend table is opened for write, but the code only reads its bounds and
            // explodes it.
            using (trans)
            {
                //open current space
                _ = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                //create object collection
                DBObjectCollection textCollection = new DBObjectCollection();

                //open table with write and explode into textCollection
                Autodesk.Civil.DatabaseServices.LegendTable civTable = trans.GetObject(civilTable.ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.LegendTable;

                //create new table Point

                var label = civTable.Bounds.Value.MaxPoint.X - civTable.Bounds.Value.MinPoint.X;
                // The new table's insertion point lies one table width beyond the legend's right
                // edge, level with its top: bounds X 100 to 160 give a width of 60 and an
                // insertion X of 220.
                Point3d newPoint = new Point3d(civTable.Bounds.Value.MaxPoint.X + label, civTable.Bounds.Value.MaxPoint.Y, 0);

                // Explode leaves the legend table in place and fills textCollection with new
                // objects outside the database; the next step treats its first item as a block
                // reference whose own explosion yields the MText.
                civTable.Explode(textCollection);

                //create new subcollections from textCollection
                DBObjectCollection textCollection2 = new DBObjectCollection();
                (textCollection[0] as BlockReference).Explode(textCollection2);

                //loop through collection and move all mtext to new mtext list

                List<MText> mtextList = textCollection2.OfType<Entity>().Where(t => t is MText).Select(t => t as MText).ToList();

                //get style id from table
                ObjectId styleId = civTable.StyleId;
                //get style objetc from styleId
                Autodesk.Civil.DatabaseServices.Styles.TableStyle style = trans.GetObject(styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.TableStyle;
                // The number of columns in the output follows the style's column count, not the
                // number of MText items found in the geometry.
                int columnCount = style.ColumnStyles.Count;

                //detect title from style attibute, add it to stringlist, remove from mtext list

                stringlist.Add(style.Title);

                //detect headers from style attibute, add it to stringlist
                string streamString = "";
                // Builds the header row as 'A|B|C'; the empty-string test avoids a leading pipe
                // before the first header.
                foreach (Autodesk.Civil.DatabaseServices.Styles.ColumnStyle col in style.ColumnStyles)
                {
                    if (streamString == "")
                    {
                        streamString = col.HeaderString;
                    }
                    else
                    {
                        streamString = streamString + "|" + col.HeaderString;
                    }
                }

                stringlist.Add(streamString);
                // The first MText in explode order is dropped because the title string already
                // came from the style.
                mtextList.RemoveAt(0);

                //detect headers and columns from layout
                _ = mtextList[0].Location.Y;

                // Sorts by higher Y first, then smaller X, so rows read top to bottom and each row
                // left to right. Y values are compared exactly, and that exact equality is what
                // later groups items into rows.
                List<MText> orderedMText = mtextList.OrderByDescending(item => item.Location.Y).ThenBy(item => item.Location.X).ToList();

                // The first columnCount sorted items are taken as the header row, and their X
                // positions become the column anchors used to place data cells. The half-gap
                // between the first two anchors becomes the tolerance offset, so at least two
                // columns must exist.
                for (int i = 0; i < columnCount; i++)
                {
                    columnLocationList.Add(orderedMText[i].Location.X);
                }
                //determine offset
                double offset = (columnLocationList[1] - columnLocationList[0]) / 2;

                //remove header lines
                orderedMText.RemoveRange(0, columnCount);

                //create reference table to match values to correct column
                //detect headers
                double yheight = orderedMText[0].Location.Y;
                // currentColumn is the index of the column the next item on the same row would
                // fill; the row's first item always fills column 0, whatever its X.
                int currentColumn = 1;
                string streamString2 = orderedMText[0].Text;
                // When Y changes, the finished row string is pushed and a new one starts with this
                // item. Example with anchors X 0, 20, 40 and offset 10: items 'a' at X 0 and 'b'
                // at X 40 share a Y. 'a' starts the string; for 'b', 40 - 20 = 20 is at least 10,
                // so a blank cell is added and currentColumn becomes 2, stopping the padding. The
                // row ends as 'a|<nbsp>|b'.
                for (int j = 1; j < orderedMText.Count; j++)
                {
                    if (orderedMText[j].Location.Y != yheight)
                    {
                        yheight = orderedMText[j].Location.Y;
                        if (streamString2 != "")
                        {
                            stringlist.Add(streamString2);

                            //start new spot
                            streamString2 = orderedMText[j].Text;
                            currentColumn = 1;
                        }
                    }
                    else
                    {
                        // Padding stops before the last column, so an item that lies far right
                        // still lands in the last column rather than beyond it.
                        while (currentColumn < columnCount - 1 && orderedMText[j].Location.X - columnLocationList[currentColumn] >= offset)
                        {
                            // A non-breaking space marks a skipped cell, so the part is not an
                            // empty string after splitting.
                            streamString2 = streamString2 + "|\u00A0";
                            currentColumn++;
                        }
                        streamString2 = streamString2 + "|" + orderedMText[j].Text;
                        currentColumn++;
                    }
                }
                // Pushes the last row, which the loop itself never adds because no later Y change
                // follows it.
                if (streamString2 != "")
                {
                    stringlist.Add(streamString2);
                }

                //Create New Table and return

                double rowHeight = 3; //size of row height in Drawing Units
                double colWidth = 15; //size of col width in Drawing Units
                double textHeight = 1.4; //size of text in drawing Units
                _ = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                //Create an AutoCAD table and set values
                Autodesk.AutoCAD.DatabaseServices.Table tb = new Autodesk.AutoCAD.DatabaseServices.Table();

                // The new table uses the drawing's current table style (Tablestyle) rather than
                // anything from the Civil style.
                tb.TableStyle = db.Tablestyle;
                tb.SetRowHeight(rowHeight);
                tb.SetColumnWidth(colWidth);
                tb.Position = newPoint;
                // Row 0 holds the title and row 1 the headers; every data row is appended later at
                // the current end of the table.
                tb.InsertRows(1, rowHeight, 1);
                tb.InsertColumns(0, colWidth, columnCount - 1);

                Autodesk.AutoCAD.DatabaseServices.Cell cell;

                // Set upper left cell's value.
                cell = tb.Cells[0, 0];
                // The title goes into cell (0,0) only, centred, at the fixed text height.
                cell.Value = stringlist[0];
                cell.Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleCenter;
                cell.TextHeight = textHeight;
                //Set table fields

                string[] headers = stringlist[1].Split('|');
                // headers[i] requires the header string to split into at least columnCount parts,
                // which holds when no header text contains '|'.
                for (int i = 0; i < columnCount; i++)
                {
                    cell = tb.Cells[1, i];
                    cell.Value = headers[i];
                    cell.Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleCenter;
                    cell.TextHeight = textHeight;
                }

                // Entries from index 2 on are data rows. Each gets a fresh row inserted at the
                // current end, so tableRow is always the last row index.
                for (int i = 2; i < stringlist.Count; i++)
                {
                    string[] rows = stringlist[i].Split('|');
                    tb.InsertRows((tb.Rows.Count), rowHeight, 1);
                    int tableRow = tb.Rows.Count - 1;
                    // Each data row writes as many cells as it has parts, up to the table's
                    // column count.
                    for (int j = 0; j < rows.Length && j < columnCount; j++)
                    {
                        cell = tb.Cells[tableRow, j];
                        cell.Value = rows[j];
                        cell.Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleCenter;
                        cell.TextHeight = textHeight;
                    }
                }

                //Add to current space
                BlockTableRecord blockTableRecord;
                blockTableRecord = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                // The table is appended to the current space, model or paper, opened again here
                // for write.
                blockTableRecord.AppendEntity(tb);
                // Registers the new table with the transaction so it is committed with it, or
                // dropped if the transaction ends without a commit.
                trans.AddNewlyCreatedDBObject(tb, true);

                //Copy Data to clipboard
                System.Windows.Forms.DataFormats.Format format = System.Windows.Forms.DataFormats.GetFormat(typeof(List<string>).FullName);
                System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject();
                // The list is stored under the List<string> type name as the format with
                // autoConvert false, so a reader must ask for that same format to get it back.
                dataObject.SetData(format.Name, false, stringlist);
                // With copy false, the clipboard does not keep the data once this process exits.
                System.Windows.Forms.Clipboard.SetDataObject(dataObject, false);
                ed.WriteMessage("Table Data Copied to clipboard");
                // Commit comes after the clipboard step, so an exception there leaves the using
                // block without committing and the new table is not kept.
                trans.Commit();
            }
        }

        /// <summary>
        /// Flips automatic rebuild for every surface and corridor returned by the C3Dobjects
        /// helpers, letting a drawing-wide flag choose the direction. Going OFF, each object's
        /// current setting is saved under its handle and then cleared. Going ON, each object gets
        /// back its saved setting, or true when none is found, so objects that were already off
        /// stay off. Data-shortcut references are skipped both ways, and all edits plus the new
        /// flag share one transaction committed once at the end.
        /// </summary>
        public void ToggleRebuildStates()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            try
            {
                // Check if Civil 3D document is open
                if (CivilApplication.ActiveDocument == null)
                {
                    ed.WriteMessage("\nNo Civil 3D Document found.");
                    return;
                }

                // Get all surfaces and corridors
                List<SurfaceStatic> surfaces;
                List<CorridorStatic> corridors;

                try
                {
                    surfaces = C3Dobjects.GetSurfaces(true);
                    corridors = C3Dobjects.GetCorridors();
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nError retrieving surfaces and corridors: " + ex.Message);
                    return;
                }

                // Returns only when both lists are empty; one empty list still lets the other be
                // toggled.
                if (surfaces.Count == 0 && corridors.Count == 0)
                {
                    ed.WriteMessage("\nNo Surfaces or Corridors found in the drawing.");
                    return;
                }

                // Get current global state from named objects dictionary
                bool currentGlobalState;
                try
                {
                    C3Dxdata.GetXdataDictionary(CTDrebuildState, true);

                    // GetGlobalRebuildState runs its own short transaction and yields true when no
                    // flag is stored, so a drawing never toggled before starts in the REBUILD ON
                    // branch and is switched off.
                    currentGlobalState = GetGlobalRebuildState();
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nError reading global rebuild state: " + ex.Message);
                    ed.WriteMessage("\nAssuming default state (REBUILD ON).");
                    // Any read failure falls back to true, which sends the run into the OFF
                    // branch.
                    currentGlobalState = true;
                }

               

                // Start transaction for all modifications
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        int modifiedCount = 0;
                        int errorCount = 0;
                        List<string> errors = new List<string>();

                        // True means rebuild is currently on, so this branch saves and clears the
                        // settings; the else branch restores them.
                        if (currentGlobalState)
                        {
                            // Currently in REBUILD mode, turn OFF
                            ed.WriteMessage("\nCurrently in REBUILD mode. Toggling to OFF and saving current states...");

                            // Process surfaces - turn OFF rebuild, save current state
                            int skippedCount = 0;
                            foreach (SurfaceStatic surface in surfaces)
                            {
                                try
                                {
                                    // The static objects carry only a Handle. GetObjectId turns it
                                    // into an id without creating one, and any lookup or open
                                    // failure lands in this object's catch so the loop continues.
                                    ObjectId surfaceId = db.GetObjectId(false, surface.Handle, 0);
                                    // The surface is opened for read first so the reference test
                                    // can run before any write access is requested.
                                    Autodesk.Civil.DatabaseServices.Surface civilSurface = tr.GetObject(surfaceId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;

                                    if (civilSurface != null)
                                    {
                                        // Skip Surface Data Shortcuts - they are read-only reference objects
                                        if (civilSurface.IsReferenceObject || civilSurface.IsReferenceSubObject)
                                        {
                                            skippedCount++;
                                            continue;
                                        }
                                        
                                        // UpgradeOpen comes only after the reference test. The
                                        // current AutoRebuild is then written to this handle's
                                        // xrecord before being set to false, which is what the ON
                                        // pass later restores.
                                        civilSurface.UpgradeOpen();

                                        // Save current state to XData
                                        SaveRebuildState(civilSurface.ObjectId, civilSurface.AutoRebuild, tr);

                                        // Turn off rebuild
                                        civilSurface.AutoRebuild = false;
                                        modifiedCount++;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    errorCount++;
                                    // Errors are collected with the object's name and reported
                                    // together after both loops, while modifiedCount counts only
                                    // objects actually changed.
                                    errors.Add("Surface '" + surface.Name + "': " + ex.Message);
                                }
                            }

                            // Process corridors - turn OFF rebuild, save current state
                            foreach (CorridorStatic corridor in corridors)
                            {
                                try
                                {
                                    // Corridors follow the same steps as surfaces, with
                                    // RebuildAutomatic as the flag being saved and cleared.
                                    ObjectId corridorId = db.GetObjectId(false, corridor.Handle, 0);
                                    Autodesk.Civil.DatabaseServices.Corridor civilCorridor = tr.GetObject(corridorId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Corridor;

                                    if (civilCorridor != null)
                                    {
                                        // Skip Data Shortcuts - they are read-only reference objects
                                        if (civilCorridor.IsReferenceObject || civilCorridor.IsReferenceSubObject)
                                        {
                                            skippedCount++;
                                            continue;
                                        }
                                        
                                        civilCorridor.UpgradeOpen();

                                        // Save current state to XData
                                        SaveRebuildState(civilCorridor.ObjectId, civilCorridor.RebuildAutomatic, tr);

                                        // Turn off rebuild
                                        civilCorridor.RebuildAutomatic = false;
                                        modifiedCount++;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    errorCount++;
                                    errors.Add("Corridor '" + corridor.Name + "': " + ex.Message);
                                }
                            }

                            // Update global state to OFF
                            try
                            {
                                // The flag is written in the same transaction as the object edits.
                                // If this throws, only a warning is shown and the edits still
                                // commit with the flag unchanged, so the next run takes this same
                                // branch again.
                                SetGlobalRebuildState(false, tr);
                            }
                            catch (System.Exception ex)
                            {
                                ed.WriteMessage("\nWarning: Could not save global rebuild state: " + ex.Message);
                            }

                            // skippedCount covers surfaces and corridors together, since both
                            // loops add to the same counter.
                            ed.WriteMessage("\nRebuild turned OFF for " + modifiedCount + " objects.");
                            if (skippedCount > 0)
                            {
                                ed.WriteMessage("\nSkipped " + skippedCount + " data shortcut(s) (read-only references).");
                            }
                        }
                        else
                        {
                            // Currently in OFF mode, restore previous states and turn ON
                            ed.WriteMessage("\nCurrently in OFF mode. Restoring previous rebuild states...");

                            // Process surfaces - restore from XData, turn ON
                            int skippedCount = 0;
                            // The restore loop mirrors the OFF loop, but it reads the saved value
                            // instead of writing one.
                            foreach (SurfaceStatic surface in surfaces)
                            {
                                try
                                {
                                    ObjectId surfaceId = db.GetObjectId(false, surface.Handle, 0);
                                    Autodesk.Civil.DatabaseServices.Surface civilSurface = tr.GetObject(surfaceId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;

                                    if (civilSurface != null)
                                    {
                                        // Skip Surface Data Shortcuts - they are read-only reference objects
                                        if (civilSurface.IsReferenceObject || civilSurface.IsReferenceSubObject)
                                        {
                                            skippedCount++;
                                            continue;
                                        }
                                        
                                        civilSurface.UpgradeOpen();

                                        // Restore from XData
                                        bool savedState = GetSavedRebuildState(civilSurface.ObjectId, tr);
                                        // GetSavedRebuildState yields true for an object with no
                                        // record; for example, a surface created while rebuild was
                                        // off is switched on here.
                                        civilSurface.AutoRebuild = savedState;
                                        modifiedCount++;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    errorCount++;
                                    errors.Add("Surface '" + surface.Name + "': " + ex.Message);
                                }
                            }

                            // Process corridors - restore from XData, turn ON
                            foreach (CorridorStatic corridor in corridors)
                            {
                                try
                                {
                                    ObjectId corridorId = db.GetObjectId(false, corridor.Handle, 0);
                                    Autodesk.Civil.DatabaseServices.Corridor civilCorridor = tr.GetObject(corridorId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Corridor;

                                    if (civilCorridor != null)
                                    {
                                        // Skip Data Shortcuts - they are read-only reference objects
                                        if (civilCorridor.IsReferenceObject || civilCorridor.IsReferenceSubObject)
                                        {
                                            skippedCount++;
                                            continue;
                                        }
                                        
                                        civilCorridor.UpgradeOpen();

                                        // Restore from XData
                                        bool savedState = GetSavedRebuildState(civilCorridor.ObjectId, tr);
                                        // Corridors are restored the same way, with
                                        // RebuildAutomatic taking the saved value or true.
                                        civilCorridor.RebuildAutomatic = savedState;
                                        modifiedCount++;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    errorCount++;
                                    errors.Add("Corridor '" + corridor.Name + "': " + ex.Message);
                                }
                            }

                            // Update global state to ON
                            try
                            {
                                // Sets the flag back to ON; the per-object records stay in the
                                // dictionary and are overwritten by the next OFF pass.
                                SetGlobalRebuildState(true, tr);
                            }
                            catch (System.Exception ex)
                            {
                                ed.WriteMessage("\nWarning: Could not save global rebuild state: " + ex.Message);
                            }

                            ed.WriteMessage("\nRebuild states restored for " + modifiedCount + " objects.");
                            if (skippedCount > 0)
                            {
                                ed.WriteMessage("\nSkipped " + skippedCount + " data shortcut(s) (read-only references).");
                            }
                        }

                        // Report errors if any
                        if (errorCount > 0)
                        {
                            ed.WriteMessage("\n" + errorCount + " error(s) occurred:");
                            foreach (string error in errors)
                            {
                                ed.WriteMessage("\n  - " + error);
                            }
                        }

                        // Commit transaction
                        tr.Commit();
                        ed.WriteMessage("\nToggle Rebuild States completed.");
                    }
                    catch (System.Exception ex)
                    {
                        // Only an exception that escapes the per-object catches reaches here;
                        // Abort discards every edit in this run, including the saved states and
                        // the flag.
                        tr.Abort();
                        ed.WriteMessage("\nTransaction error: " + ex.Message);
                        ed.WriteMessage("\nOperation aborted.");
                    }
                }
            }
            catch (System.Exception fatalEx)
            {
                // The outer catch also covers failures before the transaction starts and prints
                // the stack trace alongside the message.
                ed.WriteMessage("\nFatal error in ToggleRebuildStates: " + fatalEx.Message);
                ed.WriteMessage("\nStack Trace: " + fatalEx.StackTrace);
            }
        }

        #region Helper Methods

        /// <summary>
        /// Name of the dictionary in the named objects dictionary that holds every rebuild xrecord;
        /// per-object entries keyed by handle sit beside the global entry.
        /// </summary>
        private string CTDrebuildState = "CYVOTORRebuildState";
        /// <summary>
        /// Entry name of the drawing-wide flag. Handle keys are hexadecimal strings, which cannot
        /// match this name.
        /// </summary>
        private string CTDglobalToggle = "GlobalToggleState";

        /// <summary>
        /// Reads the first boolean (group code 290) value from the global xrecord in a transaction
        /// of its own. Any missing dictionary, entry or value, and any error, gives true. The
        /// transaction is committed on both return paths, though nothing is written.
        /// </summary>
        private bool GetGlobalRebuildState()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    DBDictionary namedObjects = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                    if (namedObjects.Contains(CTDrebuildState))
                    {
                        DBDictionary cyvotorDict = (DBDictionary)tr.GetObject(namedObjects.GetAt(CTDrebuildState), OpenMode.ForRead);

                        if (cyvotorDict.Contains(CTDglobalToggle))
                        {
                            Xrecord xRecord = (Xrecord)tr.GetObject(cyvotorDict.GetAt(CTDglobalToggle), OpenMode.ForRead);
                            ResultBuffer data = xRecord.Data;

                            if (data != null)
                            {
                                foreach (TypedValue value in data)
                                {
                                    // Scans the buffer and returns on the first 290 value; other
                                    // group codes are passed over.
                                    if (value.TypeCode == 290) // Boolean type
                                    {
                                        tr.Commit();
                                        return Convert.ToBoolean(value.Value);
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }

                // Reached when the dictionary, the entry or a 290 value is absent, or when the
                // catch swallowed an error.
                tr.Commit();
                return true; // Default to rebuild ON
            }
        }

        /// <summary>
        /// Creates the dictionary and the global xrecord on first use, then replaces the xrecord's
        /// data with a single boolean. It works inside the caller's transaction, which must be
        /// committed for the write to stick.
        /// </summary>
        private void SetGlobalRebuildState(bool state, Transaction tr)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            DBDictionary namedObjects = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);

            // Get or create CYVOTORRebuildState dictionary
            DBDictionary cyvotorDict;
            if (namedObjects.Contains(CTDrebuildState))
            {
                cyvotorDict = (DBDictionary)tr.GetObject(namedObjects.GetAt(CTDrebuildState), OpenMode.ForWrite);
            }
            else
            {
                // A new dictionary is added to its owner with SetAt before AddNewlyCreatedDBObject
                // hands it to the transaction.
                cyvotorDict = new DBDictionary();
                namedObjects.SetAt(CTDrebuildState, cyvotorDict);
                tr.AddNewlyCreatedDBObject(cyvotorDict, true);
            }

            // Get or create GlobalToggleState xrecord
            Xrecord xRecord;
            if (cyvotorDict.Contains(CTDglobalToggle))
            {
                xRecord = (Xrecord)tr.GetObject(cyvotorDict.GetAt(CTDglobalToggle), OpenMode.ForWrite);
            }
            else
            {
                xRecord = new Xrecord();
                // The new xrecord follows the same order: it is placed in the dictionary, then
                // registered with the transaction.
                cyvotorDict.SetAt(CTDglobalToggle, xRecord);
                tr.AddNewlyCreatedDBObject(xRecord, true);
            }

            // Set the data
            ResultBuffer data = new ResultBuffer(new TypedValue(290, state)); // 290 is boolean type
            // The whole ResultBuffer is replaced, so any earlier values in the xrecord are
            // dropped.
            xRecord.Data = data;
        }

        /// <summary>
        /// Uses the same get-or-create steps as SetGlobalRebuildState, but keyed by the object's
        /// handle string. A second save for the same handle overwrites the first, and the OFF
        /// branch calls it once per modified object.
        /// </summary>
        private void SaveRebuildState(ObjectId objectId, bool rebuildState, Transaction tr)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            DBDictionary namedObjects = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);

            // Get or create CYVOTORRebuildState dictionary
            DBDictionary cyvotorDict;
            if (namedObjects.Contains(CTDrebuildState))
            {
                cyvotorDict = (DBDictionary)tr.GetObject(namedObjects.GetAt(CTDrebuildState), OpenMode.ForWrite);
            }
            else
            {
                cyvotorDict = new DBDictionary();
                namedObjects.SetAt(CTDrebuildState, cyvotorDict);
                tr.AddNewlyCreatedDBObject(cyvotorDict, true);
            }

            // Get or create object-specific xrecord
            string objectHandle = objectId.Handle.ToString();
            // Handle.ToString() gives the hexadecimal handle, for example '2A3F', which becomes
            // the entry name in the dictionary.
            Xrecord xRecord;
            if (cyvotorDict.Contains(objectHandle))
            {
                xRecord = (Xrecord)tr.GetObject(cyvotorDict.GetAt(objectHandle), OpenMode.ForWrite);
            }
            else
            {
                xRecord = new Xrecord();
                cyvotorDict.SetAt(objectHandle, xRecord);
                tr.AddNewlyCreatedDBObject(xRecord, true);
            }

            // Set the data
            ResultBuffer data = new ResultBuffer(new TypedValue(290, rebuildState)); // 290 is boolean type
            // Stores one boolean per object; GetSavedRebuildState reads back only the first 290
            // value it finds.
            xRecord.Data = data;
        }

        /// <summary>
        /// Reads within the caller's transaction using ForRead only, so it is safe to call while
        /// objects are being edited. It yields true when the dictionary, the handle entry or a 290
        /// value is missing, or on any error, and it leaves the record in place after reading.
        /// </summary>
        private bool GetSavedRebuildState(ObjectId objectId, Transaction tr)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            try
            {
                DBDictionary namedObjects = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (!namedObjects.Contains(CTDrebuildState))
                {
                    return true; // Default to ON if no saved state
                }

                DBDictionary cyvotorDict = (DBDictionary)tr.GetObject(namedObjects.GetAt(CTDrebuildState), OpenMode.ForRead);
                string objectHandle = objectId.Handle.ToString();

                // An object never saved by an OFF pass has no entry, so it defaults to rebuild on.
                if (!cyvotorDict.Contains(objectHandle))
                {
                    return true; // Default to ON if no saved state for this object
                }

                Xrecord xRecord = (Xrecord)tr.GetObject(cyvotorDict.GetAt(objectHandle), OpenMode.ForRead);
                ResultBuffer data = xRecord.Data;

                if (data != null)
                {
                    foreach (TypedValue value in data)
                    {
                        if (value.TypeCode == 290) // Boolean type
                        {
                            // Convert.ToBoolean turns the boxed value stored with group code 290
                            // back into a bool.
                            return Convert.ToBoolean(value.Value);
                        }
                    }
                }
            }
            catch
            {
                // If any error, default to ON
                return true;
            }

            return true; // Default to ON
        }

        #endregion


        #region Other tools
        /// <summary>
        /// Sets the Civil drawing's grid scale factor in its transformation settings to 1.001 while
        /// holding a document lock; civdoc comes from CivilApplication.ActiveDocument.
        /// </summary>
        internal void FixDrawingSettings()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var civdoc = CivilApplication.ActiveDocument;
            Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
            var db = doc.Database;
            var ed = doc.Editor;

            using var t2 = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            // The transaction is started on HostApplicationServices.WorkingDatabase and committed
            // right after the single assignment.
            civdoc.Settings.DrawingSettings.TransformationSettings.GridScaleFactor = 1.001;
            t2.Commit();

            // The lock is released explicitly once the transaction has been committed.
            docLock.Dispose();
        }

        /// <summary>
        /// Shows the find/replace form modally, so the command waits until the form is closed.
        /// </summary>
        public void FindReplaceObjects()
        {
            var findReplaceForm = new TordeLor.FindReplaceObjects.FindReplaceUserControl();

            findReplaceForm.ShowDialog();
        }

        /// <summary>
        /// Creates a new palette set when the field is null or the previous one was disposed, then
        /// shows it; calling again while it is visible leaves it visible.
        /// </summary>
        public void BatchCreateAlignments()
        {
            if (batchCreateAlignmentsPalette is null || batchCreateAlignmentsPalette.IsDisposed)
            {
                batchCreateAlignmentsPalette = new BatchCreateAlignmentsPaletteSet();
            }

            batchCreateAlignmentsPalette.Visible = true; // Set the visibility of the palette set to true.
        }
        /// <summary>
        /// Same create-or-reuse pattern for the GeoSticks palette; repeated calls only ever show
        /// it, never hide it.
        /// </summary>
        public void GeoSticks()
        {
            if (geosticksPalette is null || geosticksPalette.IsDisposed)
            {
                geosticksPalette = new GeoSticksPaletteSet();
            }

            geosticksPalette.Visible = true; // Set the visibility of the palette set to true.
        }

        /// <summary>
        /// Returns without opening anything when Tools.CheckEntitlements is false. The first call,
        /// or one after disposal, creates a 1000 by 900 palette and shows it; later calls flip its
        /// visibility.
        /// </summary>
        public void DrawingStandardizer()
        {
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            // Check if the palette exists and create it if necessary
            if (Equals(drawingStandardizerPalette, null) ||
                drawingStandardizerPalette.IsDisposed)
            {
                // Size and Name are set before Visible is turned on, so the palette first appears
                // at that size.
                drawingStandardizerPalette = new DrawingStandardizerPaletteSet
                {
                    Size = new Size(1000, 900),
                    Name = "Drawing Standardizer"
                };
                drawingStandardizerPalette.Visible = true;
                return;
            }

            // Toggle visibility when pressed
            if (drawingStandardizerPalette.Visible)
            {
                drawingStandardizerPalette.Visible = false;
            }
            else
            {
                drawingStandardizerPalette.Visible = true;
            }
            
        }

        /// <summary>
        /// Sits behind the same entitlement check. Only a null field triggers first creation. A
        /// visible palette is hidden; a hidden one is replaced by a new ThemeManagerPaletteSet of
        /// the same size and name, which is then shown, so the hidden instance is not shown again.
        /// </summary>
        public void ThemeManager()
        {
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            //create palette for the first time
            if (Equals(themeManagerPalette, null))
            {
                themeManagerPalette = new ThemeManagerPaletteSet
                {
                    Size = new Size(700, 590),
                    Name = "Theme Manager"
                };
                themeManagerPalette.Visible = true;
                return;
            }
            //toggle visibility when pressed
            if (themeManagerPalette.Visible)
            {
                themeManagerPalette.Visible = false;
            }
            else
            {
                // The field now refers to the new instance, so the next call tests that one's
                // visibility.
                themeManagerPalette = new ThemeManagerPaletteSet
                {
                    Size = new Size(700, 590),
                    Name = "Theme Manager"
                };
                themeManagerPalette.Visible = true;
                themeManagerPalette.Visible = true;
            }
        }

        /// <summary>
        /// Behind the entitlement check, creates a 600 by 500 palette when none exists or the old
        /// one was disposed; otherwise each call negates Visible.
        /// </summary>
        public void AIRenamer()
        {
            if (!Tools.CheckEntitlements())
            {
                return;
            }
            
            // Check if the palette exists and create it if necessary
            if (Equals(aiRenamerPalette, null) || aiRenamerPalette.IsDisposed)
            {
                aiRenamerPalette = new AIRenamerPaletteSet
                {
                    Size = new Size(600, 500),
                    Name = "AI Renamer"
                };
                aiRenamerPalette.Visible = true;
                return;
            }

            // Toggle visibility when pressed
            aiRenamerPalette.Visible = !aiRenamerPalette.Visible;
        }

        /// <summary>
        /// Asks for two entities and calls SwapIdWith on the first, passing true for both the
        /// extended-data and extension-dictionary swap flags. The list of surface elevation table
        /// styles is read before the prompts.
        /// </summary>
        public void SwapObjectIds()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<ObjectId> tableStyles = CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList<ObjectId>();
            Editor ed = doc.Editor;

            PromptEntityResult promptText = ed.GetEntity("Pick First Object to swap Ids with");
            // Testing the id for Null makes Esc or an empty pick end the command, because a failed
            // prompt leaves the id null.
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
                    ent_first.UpgradeOpen();
                    // SwapIdWith is called on the first entity, so that entity must be open for
                    // write; the second entity stays open for read.
                    ent_first.SwapIdWith(promptText2.ObjectId, true, true);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception es)
                {
                    // Only AutoCAD runtime exceptions are caught here; any other exception leaves
                    // the using block and the transaction is not committed.
                    ed.WriteMessage("\nCould not swap identities: " + es.Message);
                }

                // The commit and the closing message run whether or not the swap threw, and the
                // message shows the ids as they were picked.
                trans.Commit();


                ed.WriteMessage("Entity 1 ID=" + promptText.ObjectId.ToString() + " swapped with Entity 2 ID=" + promptText2.ObjectId.ToString());
            }
        }

		/// <summary>
		/// Shows or hides the Xref renamer palette. It is created at 800 by 400 on the first call,
		/// hidden when visible, and replaced by a fresh instance when hidden. The field is only
		/// checked for null, never for disposal.
		/// </summary>
		public void XrefRepather()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument civDoc = CivilApplication.ActiveDocument;
			Database dwgdb = doc.Database;

			// A null field means first use; after this only the visibility test below decides
			// between hiding and creating a new instance.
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
				// A hidden palette is not shown again; a new XrefRenamerPaletteSet with the same
				// size and name takes its place in the static field.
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

        #endregion
    }
}
