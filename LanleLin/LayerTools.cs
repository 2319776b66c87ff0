/*
 * Two layer commands on the active drawing, both reading text through PromptUserString from the
 * Tools base. LayerAppender collects the distinct layers of a selection and renames them in one
 * locked transaction, skipping layer 0, Defpoints and names already taken. ExportLayersToDXF
 * gathers every layer table id in a short transaction, then clones those records into a new
 * in-memory database and writes that database out as DXF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace LanleLin
{
    /// <summary>
    /// Layer commands: add a prefix or suffix to the names of chosen layers, and export the layers to a DXF file.
    /// </summary>
    public class LayerTools : Tools
    {
        /// <summary>
        /// Adds the text the user enters in front of (prefix) or after (suffix) the names of the layers of
        /// the selected objects. Layer 0 and Defpoints keep their names, as do layers whose new name is taken.
        /// </summary>
        public void LayerAppender(bool prefix)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            string text = PromptUserString(prefix ? "Enter the prefix to add to the layer names" : "Enter the suffix to add to the layer names");
            // An empty answer ends the command before any selection is asked for, so no layer
            // changes.
            if (string.IsNullOrEmpty(text))
            {
                ed.WriteMessage("\nNothing to add.");
                return;
            }

            PromptSelectionOptions selectionOptions = new PromptSelectionOptions();
            selectionOptions.MessageForAdding = "\nSelect objects on the layers to rename: ";
            PromptSelectionResult selection = ed.GetSelection(selectionOptions);
            if (selection.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nNo objects selected.");
                return;
            }

            int renamed = 0;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // The set holds each layer once, so ten objects on one layer rename it once
                // instead of stacking the prefix ten times.
                HashSet<ObjectId> layerIds = new HashSet<ObjectId>();
                foreach (ObjectId id in selection.Value.GetObjectIds())
                {
                    layerIds.Add(((Entity)tr.GetObject(id, OpenMode.ForRead)).LayerId);
                }

                foreach (ObjectId layerId in layerIds)
                {
                    // The record is opened for write before the checks, so skipped layers are
                    // opened for write too.
                    LayerTableRecord layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForWrite);
                    string newName = prefix ? text + layer.Name : layer.Name + text;
                    // Layer 0 is matched exactly and Defpoints in any case; the test uses the old
                    // name, so an existing name such as "ZDefpoints" is renamed.
                    if (layer.Name == "0" || layer.Name.Equals("Defpoints", StringComparison.OrdinalIgnoreCase))
                    {
                        ed.WriteMessage("\nLayer " + layer.Name + " cannot be renamed.");
                    }
                    else if (layerTable.Has(newName))
                    {
                        // With prefix "EX-", layer WALL becomes EX-WALL unless EX-WALL is already
                        // in the table, in which case WALL keeps its name.
                        ed.WriteMessage("\nLayer " + newName + " already exists, " + layer.Name + " is not renamed.");
                    }
                    else
                    {
                        layer.Name = newName;
                        renamed++;
                    }
                }
                // All renames are committed together after the loop.
                tr.Commit();
            }
            ed.WriteMessage("\n" + renamed + " layer(s) renamed.");
        }

        /// <summary>
        /// Writes the drawing's layers (names, colours, states) to a new DXF file, by default beside the
        /// drawing as [drawing name]_Layers.dxf.
        /// </summary>
        public void ExportLayersToDXF()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // The default sits in the drawing's folder: a drawing Site.dwg gives Site_Layers.dxf
            // beside it.
            string defaultPath = Path.Combine((string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX"),
                Path.GetFileNameWithoutExtension((string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGNAME")) + "_Layers.dxf");
            string path = PromptUserString("Enter the DXF file to export the layers to <" + defaultPath + ">");
            if (string.IsNullOrEmpty(path))
            {
                path = defaultPath;
            }

            // The ids are copied out and their transaction committed first, because
            // WblockCloneObjects takes ids rather than open objects.
            ObjectIdCollection layerIds = new ObjectIdCollection();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId layerId in layerTable)
                {
                    layerIds.Add(layerId);
                }
                tr.Commit();
            }

            // The new database builds its default tables and belongs to no document, so it is
            // discarded when the using block ends.
            using (Database export = new Database(true, true))
            {
                IdMapping mapping = new IdMapping();
                // Replace lets the drawing's records overwrite the ones the new database already
                // holds, such as layer 0.
                db.WblockCloneObjects(layerIds, export.LayerTableId, mapping, DuplicateRecordCloning.Replace, false);
                export.DxfOut(path, 16, DwgVersion.Current);
            }
            // The count is every layer table id, replaced records included.
            ed.WriteMessage("\n" + layerIds.Count + " layers exported to " + path);
        }
    }
}
