/*
 * Labels every Civil 3D assembly in the drawing with a live name field, and toggles the batch
 * corridor palette. AddAssemblyTitles first erases anything on its own label layer. Then, in one
 * transaction, it places an MText under each assembly whose content is a field bound to that
 * assembly's Name. BatchCreateCorridors keeps one palette in a static field, and each call either
 * shows a new palette or hides and disposes the visible one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using LanleLin;
using Autodesk.AutoCAD.Windows;
using DaldaVel.BatchCreateCorridors;
using System.Runtime.Remoting.Contexts;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Autodesk.Civil;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using LayerTools = LanleLin.LayerTools;

namespace DaldaVel
{
    public class CorridorTools : Tools
    {
     
        /// <summary>
        /// Shared by every CorridorTools instance, so the toggle sees a palette opened by an
        /// earlier call; null means no palette exists.
        /// </summary>
        private static PaletteSetWithCloseEvent BatchCreateCorridorsPallete;
        public void AddAssemblyTitles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Editor ed = doc.Editor;
            string layerName = "0_CYVOTOR_AssemblyText";
            // The label's top-center sits 5 units below the assembly's insertion point, so an
            // assembly at (100, 200) gets its text at (100, 195, 0).
            double sOffset = -5;

            List <AssemblyStatic> assemblies = C3Dobjects.GetAssemblies();
            // With no assemblies the method stops before touching the layer, so any earlier labels
            // stay in place.
            if (assemblies.Count == 0)
            {
                ed.WriteMessage("No assemblies found in the drawing");
                return;
            }

            // The layer must exist before the MText below can be assigned to it; a null id stops
            // the method with nothing changed.
            ObjectId textlayerIdOriginal = AcadTools.CreateLayer(layerName, 1);
            if (textlayerIdOriginal == ObjectId.Null)
            {
                ed.WriteMessage("Failed to create layer " + layerName + " to put assembly titles on, check its not locked, etc.");
                return;
            }
            // Old labels are erased by layer prefix before new ones are made, so running the
            // command again replaces the titles instead of stacking duplicates. The erase result
            // is not checked.
            List<Autodesk.AutoCAD.DatabaseServices.Entity> entities = AcadTools.GetObjectsWithLayerPrefix(layerName);
            if (entities.Count > 0)
            {
                bool erased = AcadTools.DeleteObjectsWithLayerPrefix(layerName);
            }

            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                // The prefix and suffix wrap an object id into an AutoCAD field expression that
                // reads the object's Name property. The id is inserted as the numeric value of
                // OldIdPtr.
                string assemblyPrefix = "%<\\AcObjProp Object(%<\\_ObjId ";
                string assemblySufix = ">%).Name>%";
                foreach (AssemblyStatic assembly in assemblies)
                {
                    #region Create Text Under Assembly
                    Point3d loc = assembly.Location;
                    MText text = new MText();
                    text.Location = new Point3d(loc.X, loc.Y + sOffset, 0);
                    text.Layer = layerName;
                    text.Height = 5;
                    text.Annotative = AnnotativeStates.False;
                    text.Attachment = AttachmentPoint.TopCenter;



                    // The model-space record is fetched for write on each pass; within the one
                    // transaction these calls return the same record.
                    ObjectId btrId = SymbolUtilityServices.GetBlockModelSpaceId(db);
                    BlockTableRecord btr = trans.GetObject(btrId, OpenMode.ForWrite) as BlockTableRecord;
                    // The text is appended and registered with the transaction before the field is
                    // attached, so the field is set on a database-resident MText.
                    btr.AppendEntity(text);
                    trans.AddNewlyCreatedDBObject(text, true);


                    string str = assemblyPrefix + assembly.ObjectId.OldIdPtr.ToString() + assemblySufix;
                    Autodesk.AutoCAD.DatabaseServices.Field myTestField = new Autodesk.AutoCAD.DatabaseServices.Field(str);
                    // Evaluating once gives the text the current assembly name straight away.
                    myTestField.Evaluate();
                    text.SetField(myTestField);

                    // The field is a new database object as well, so it is registered with the
                    // transaction and committed along with the text.
                    trans.AddNewlyCreatedDBObject(myTestField, true);
                    #endregion

                }

                // One commit covers all labels. If a step throws, the using block disposes the
                // uncommitted transaction and none of the new labels is kept, though the layer
                // work done earlier stays.
                trans.Commit();
            }


        }
        public void BatchCreateCorridors()
        {
            if (BatchCreateCorridorsPallete == null)
            {
                var p = new BatchCreateCorridorsPaletteSet
                {
                    Size = new System.Drawing.Size(1200, 300),
                    Name = "Batch Create Corridors",
                    

                };
                p.Visible = true;
                BatchCreateCorridorsPallete = p;
            }
            else
            {
                // A visible palette is closed; a hidden one is replaced by a new instance rather
                // than reshown.
                if(BatchCreateCorridorsPallete.Visible)
                {

                    // After Dispose the static field is cleared, so the next run takes the null
                    // branch and builds a fresh palette.
                    BatchCreateCorridorsPallete.Visible = false;
                    BatchCreateCorridorsPallete.Dispose();
                    BatchCreateCorridorsPallete = null;
                }
                else
                {
                    var p = new BatchCreateCorridorsPaletteSet
                    {
                        Size = new System.Drawing.Size(1200, 300),
                        Name = "Batch Create Corridors",


                    };
                    p.Visible = true;
                    BatchCreateCorridorsPallete = p;

                    BatchCreateCorridorsPallete.Visible = true;
                }
            }
            

        }









        // Create alignment and profile from polyline
        public void CreateAlignmentAndProfileFromPolyline(Polyline polyline)
        {
        }







    }
}
