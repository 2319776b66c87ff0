/*
 * Joins line-like objects into one 3D polyline and merges overlapping 3D polylines, each as an
 * interactive command run in a single transaction. lineConnector converts the first pick to a 3D
 * polyline and bridges each further pick onto the running result until a pick returns a null id.
 * It then optionally closes the result and optionally erases the picked originals. MergePolygons
 * hands a selection of 3D polylines to MergeOverlapping3Dpolylines and erases the inputs when a
 * different, non-empty list comes back.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using LanleLin;

using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Autodesk.Civil;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using LayerTools = LanleLin.LayerTools;
using Autodesk.AutoCAD.Windows;
using DaldaVel.BatchCreateCorridors;

namespace DaldaVel
{
    class GeometryTools : Tools
    {
        public void lineConnector()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Variable to store the joined lines
            Polyline3d joinedLine = null;
           // Every successful pick is recorded here, the first included, so the delete prompt at
           // the end can erase the objects that were picked.
           List<ObjectId> SelectedObjects = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // First polyline
                ObjectId polyline1Id = PromptUserPolylineAll("Choose a line based object to start (Polyline,3D Polyline,Line,Feature Line,Alignment");
                // A null first pick returns inside the using block, so the transaction is disposed
                // without commit.
                if (polyline1Id != ObjectId.Null)
                {
                    SelectedObjects.Add(polyline1Id);
                }
                else { return; }

                // If conversion yields null, the join loop and the close prompt are skipped, but
                // the delete prompt below still runs.
                Polyline3d pll3dOne = ConvertPolylineAllto3DPolyline(polyline1Id);


                // Second polyline
                if (pll3dOne !=null)
                {
                    // Picking continues until the prompt helper returns ObjectId.Null; each pick
                    // is added to the list before it is converted.
                    while (true)
                    {
                        ObjectId polyline2Id = PromptUserPolylineAll("Choose a ANOTHER object to join to the first object (Polyline,3D Polyline,Line,Feature Line,Alignment");
                        if (polyline2Id == ObjectId.Null)
                        {

                            break;
                        }
                        SelectedObjects.Add(polyline2Id);
                        Polyline3d pll3dtwo = ConvertPolylineAllto3DPolyline(polyline2Id);
                        // Join the lines
                        if (joinedLine == null)
                        {
                            joinedLine = JoinPolyline3dBridge(pll3dOne, pll3dtwo);
                        }
                        else
                        {
                            joinedLine = JoinPolyline3dBridge(joinedLine, pll3dtwo);
                        }

                        
                        // Flushes queued graphics so the growing result can show on screen before
                        // the next pick.
                        tr.TransactionManager.QueueForGraphicsFlush();
                    }

                    if (joinedLine != null)
                    {
                        // Prompt the user if they want to close the joined polyline
                        PromptKeywordOptions keyOpts = new PromptKeywordOptions("\nDo you want to close the resultant polyline? ");
                        keyOpts.Keywords.Add("Y");
                        keyOpts.Keywords.Add("N");
                        keyOpts.Keywords.Default = "N";
                        keyOpts.AllowNone = false;

                        PromptResult keywordRes = ed.GetKeywords(keyOpts);
                        // Cancelling here returns before Commit, so the delete step is never
                        // reached and the transaction is abandoned.
                        if (keywordRes.Status != PromptStatus.OK)
                            return;

                        if (keywordRes.StringResult == "Y")
                        {
                            // Closing adds the segment from the last vertex back to the first.
                            joinedLine.Closed = true;
                            ed.WriteMessage("\nPolyline closed.");
                        }
                        else
                        {
                            ed.WriteMessage("\nPolyline not closed.");
                        }
                    }
                }


                // Prompt the user if they want to delete the original polylines
                PromptKeywordOptions keyOpts2 = new PromptKeywordOptions("\nDo you want to delete the original objects used for joining? ");
                keyOpts2.Keywords.Add("Y");
                keyOpts2.Keywords.Add("N");
                keyOpts2.Keywords.Default = "N";
                keyOpts2.AllowNone = false;

                PromptResult keywordRes2 = ed.GetKeywords(keyOpts2);
                // As with the close prompt, a cancel skips the erase and leaves the transaction
                // uncommitted.
                if (keywordRes2.Status != PromptStatus.OK)
                    return;

                if (keywordRes2.StringResult == "Y")
                {
                    foreach(ObjectId objId in SelectedObjects)
                    {
                        // openErased is true, so an id that is already erased can still be opened
                        // here.
                        DBObject obj = tr.GetObject(objId, OpenMode.ForWrite, true);
                        obj.Erase();

                    }
                }


                tr.Commit();
            }
        }


        /// <summary>
        /// The plain AutoCAD twin of lineConnector: the picks already take only AutoCAD lines, polylines
        /// and 3D polylines, and the join uses the AutoCAD helpers, so it runs the same steps.
        /// </summary>
        public void lineConnectorACAD()
        {
            lineConnector();
        }


        public void MergePolygons()
        {


            Document doc = Application.DocumentManager.MdiActiveDocument;
            Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Created here and passed into the merge so it can report progress over the selection.
            ProgressMeter pm = new ProgressMeter();
            
              
            List<Polyline3d> SelectedPolylines = PromptUserPolyline3DList("Select 3D Polylines to merge");
            // Only a null list stops the command; an empty list still goes on to the merge.
            if (SelectedPolylines == null)
            {
                
                    ed.WriteMessage("\nNo polylines selected");
                return;
  
            }
         

            List<Polyline3d> MergedPolylineList = new List<Polyline3d>();

            Transaction trans = db.TransactionManager.StartTransaction();
            using (trans)
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);


                // The merge gets this transaction, so changes it makes through trans commit or
                // roll back together with the erases below.
                MergedPolylineList = MergeOverlapping3Dpolylines(SelectedPolylines, trans, db,pm);
               


                // With an empty result, or the input handed back when there are fewer than two,
                // the originals are kept, so a failed or empty merge never loses input.
                if (MergedPolylineList.Count > 0 && MergedPolylineList != SelectedPolylines)
                {
                    // We need to delete the initial connected polyline as its replaced its not reused
                    foreach (Polyline3d polyline in SelectedPolylines)
                    {
 
                            // Erasing needs write access, so each original is reopened by its id
                            // through this transaction.
                            Polyline3d polylineOriginalOpen = (Polyline3d)trans.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                        polylineOriginalOpen.Erase();

                    }
                }




                    trans.Commit();
            }

        }


    }
}
