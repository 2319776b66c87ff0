/*
 * Gathers the pipe network parts in a user selection and prints the pipe and structure part
 * families of the parts list they use. One transaction covers the whole run: the selection is
 * sorted by exact type into pipes and structures, the networks of those parts are collected, and
 * the first selected part fixes a reference network and parts list. A selected pipe on another
 * network must share that parts list, or a message is shown and the method returns before anything
 * is printed. Nothing in the drawing is changed, and the transaction is never committed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Collections.Generic;
using System.Linq;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace TordeLor
{
    /// <summary>
    /// Pipe and structure utilities working on selection sets of pipe network parts.
    /// </summary>
    internal class PipeTools : Tools
    {
        /// <summary>
        /// Collects the pipes and structures of a user selection set.
        /// Validates that the selected pipes use the same parts list, then lists the pipe
        /// and structure part families of that parts list in the command line.
        /// </summary>
        internal void SwapMultiplePipeParts()
        {
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect Pipes and/or Structures to Swap (Non pipe/structures will be filtered automatically)";
            PromptSelectionResult selpipeorstr = ed.GetSelection(pso);
            // Pipes and structures are kept in separate lists because the reference part chosen
            // below prefers a pipe over a structure.
            List<ObjectId> selPipes = new List<ObjectId>(), selStructures = new List<ObjectId>();
            List<ObjectId> networks = new List<ObjectId>(), partslists = new List<ObjectId>();
            if (selpipeorstr.Status == PromptStatus.OK == true)
            {
                ObjectId[] selppstrobjIDs = selpipeorstr.Value.GetObjectIds();
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    foreach (var item in selppstrobjIDs)
                    {
                        var obj = (Autodesk.AutoCAD.DatabaseServices.Entity)t.GetObject(item, OpenMode.ForRead);

                        var objtype = obj.GetType();
                        if (objtype == typeof(Pipe))
                        {
                            selPipes.Add(item);
                            // A network is recorded once even when several of its parts are
                            // selected.
                            var network = ((Part)t.GetObject(item, OpenMode.ForRead)).NetworkId;
                            if (!networks.Contains(network)) networks.Add(network);
                        }
                        else if (objtype == typeof(Structure))
                        {
                            selStructures.Add(item);
                            var network = ((Part)t.GetObject(item, OpenMode.ForRead)).NetworkId;
                            if (!networks.Contains(network)) networks.Add(network);
                        }
                    }
                    // Each distinct network adds its parts list once, so networks that share a
                    // parts list give a single entry.
                    foreach (var item in networks)
                    {
                        var network = (Network)t.GetObject(item, OpenMode.ForRead);
                        var obj = (PartsList)t.GetObject(network.PartsListId, OpenMode.ForRead);
                        if (!partslists.Contains(obj.Id)) partslists.Add(obj.Id);
                    }
                    // The first selected pipe sets the reference network and parts list; a
                    // selection of structures alone uses the first selected structure instead.
                    var networkId = ((Part)t.GetObject(selPipes.Count > 0 ? selPipes[0] : selStructures[0], OpenMode.ForRead)).NetworkId;
                    int pipecount = 0, structcount = 0;
                    ObjectId partsList = ((Network)t.GetObject(networkId, OpenMode.ForRead)).PartsListId;
                    foreach (var item in selPipes)
                    {
                        var pp = (Part)t.GetObject(item, OpenMode.ForRead);
                        // Pipes on the reference network pass straight through, and a pipe on
                        // another network passes only if that network's parts list ObjectId
                        // matches.
                        if (pp.NetworkId != networkId)
                        {
                            if (((Network)t.GetObject(pp.NetworkId, OpenMode.ForRead)).PartsListId != partsList)
                            {
                                ed.WriteMessage("You must select only pipes and structures that use the same parts list (they can be on different networks though");
                                return;
                            }
                        }
                        if (pp.Domain == DomainType.Pipe)
                        {
                            pipecount += 1;
                        }
                        else
                        {
                            structcount += 1;
                        }
                    }
                    // Both family lists come from the parts list of the reference network.
                    var partslist = (PartsList)t.GetObject(partsList, OpenMode.ForRead);
                    // Families are fetched by domain, so pipe families and structure families
                    // print under separate headings.
                    var PartIDs = partslist.GetPartFamilyIdsByDomain(DomainType.Pipe);
                    var StructID = partslist.GetPartFamilyIdsByDomain(DomainType.Structure);
                    ed.WriteMessage("  Pipes\n  =====\n");
                    foreach (ObjectId item in PartIDs)
                    {
                        var part = (PartFamily)t.GetObject(item, OpenMode.ForRead);
                        // The {0} placeholder is filled with the family name followed by its
                        // ObjectId, while the description is joined into the format string itself.
                        ed.WriteMessage("Description: " + part.Description + "  Name: {0}\n", part.Name + " ID=" + part.Id.ToString());
                    }
                    ed.WriteMessage("  Structures\n  =====\n");
                    foreach (ObjectId item in StructID)
                    {
                        var part = (PartFamily)t.GetObject(item, OpenMode.ForRead);
                        ed.WriteMessage("Description: " + part.Description + "  Name: {0}\n", part.Name + " ID=" + part.Id.ToString());
                    }
                    return;
                }
            }
            else
            {
                // Reached whenever the selection prompt does not return OK, including when the
                // user cancels it.
                ed.WriteMessage("There are no entities preselected");
                return;
            }
        }
    }
}
