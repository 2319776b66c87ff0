/*
 * Labels each Civil 3D assembly in the drawing with an MText whose content is a field showing the
 * assembly's name, and toggles a batch corridor palette. AddAssemblyTitles first clears earlier
 * titles through the layer-prefix helpers, then adds a new title for every assembly in a single
 * transaction, so running it again does not stack duplicate text. BatchCreateCorridors keeps one
 * palette in a static field that lasts across calls. The first call shows the palette, a call
 * while it is visible disposes it, and a call while it is hidden builds a new one.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;


using RaldeZa;
using DaldaVel.BatchCreateCorridors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace TordeLor
{
    public class CorridorTools : Tools
    {
        /// <summary>
        /// Shared by every CorridorTools instance; null means no palette currently exists.
        /// </summary>
        static private PaletteSetWithCloseEvent BatchCreateCorridorsPallete;
        public void AddAssemblyTitles()
        {
            var Doc = Application.DocumentManager.MdiActiveDocument;
            var Db = Doc.Database;
            var CDoc = CivilApplication.ActiveDocument;
            var Ed = Doc.Editor;

            // Titles are told apart from other drawing content only by this layer name, which the
            // clean-up step below matches as a prefix.
            string LayerName = "0_CYVOTOR_AssemblyText";
            // Used with TopCenter attachment so the text hangs below the assembly point; an
            // assembly at (100, 50) gets text whose top centre is at (100, 45).
            double offsetYScaled = -5;
            //-----------------data to add titles


            List<AssemblyStatic> Assemblies = C3Dobjects.GetAssemblies();

            // Returning here means a drawing with no assemblies gets neither the layer nor any
            // deletion.
            if (Assemblies.Count == 0)
            {
                Ed.WriteMessage("No assemblies found in the drawing");
                return;
            }

            //-----------------make sure the layer exists
            if (AcadTools.CreateLayer(LayerName, 1) == ObjectId.Null)
            {
                Ed.WriteMessage("Failed to create layer " + LayerName + " to put assembly titles on, check its not locked, etc.");
                return;
            }

            //-----------------delete previous text
            if (AcadTools.GetObjectsWithLayerPrefix(LayerName).Count > 0)
            {
                // This clean-up runs before the transaction below opens, so old titles are removed
                // before the new ones are created.
                AcadTools.DeleteObjectsWithLayerPrefix(LayerName);
            }

            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                // Basic strings used to build the text field in the object propert
                // this one returns the value in object space (this is what we want when applying cscale)
                string AcObjProp_Object_1 = @"%<\AcObjProp Object(%<\_ObjId ";
                // The two halves wrap the assembly's object id pointer to form a field that reads
                // its Name property, so the label can follow a rename when fields update.
                string AcObjProp_Object_2 = @">%).Name>%";

                foreach (AssemblyStatic A in Assemblies)
                {
                    Point3d location = A.Location;
                    // add to modelspace
                    MText mtext = new()
                    {
                        Location = new Point3d(location.X, location.Y + offsetYScaled, 0),
                        Layer = LayerName,
                        Height = 5,
                        Annotative = Autodesk.AutoCAD.DatabaseServices.AnnotativeStates.False,
                        Attachment = Autodesk.AutoCAD.DatabaseServices.AttachmentPoint.TopCenter
                        // can also set direction and width here
                    };
                    //-----------------add associative text
                    ObjectId msId = SymbolUtilityServices.GetBlockModelSpaceId(Db);
                    BlockTableRecord ms = (BlockTableRecord)tr.GetObject(msId, OpenMode.ForWrite);
                    ms.AppendEntity(mtext);
                    tr.AddNewlyCreatedDBObject(mtext, true);
                    // build our dynamic text field, Object Propery returns in OS
                    var mtextfield = new Field(AcObjProp_Object_1 + A.ObjectId.OldIdPtr + AcObjProp_Object_2);
                    // Evaluating now puts the current name into the text straight away rather than
                    // leaving the field unresolved.
                    mtextfield.Evaluate();
                    mtext.SetField(mtextfield);
                    tr.AddNewlyCreatedDBObject(mtextfield, true);

                }
                // The commit comes after the loop, so the titles for all assemblies are added
                // together.
                tr.Commit();
            }
        }

        /// <summary>
        /// Launches the batch corridor create pallet stuff
        /// </summary>
        public void BatchCreateCorridors()
        {
            // A null field means no palette exists yet, so one is built and shown.
            if (BatchCreateCorridorsPallete == null)
            {
                BatchCreateCorridorsPaletteSet Pal = new BatchCreateCorridorsPaletteSet();
                Pal.Size = new System.Drawing.Size(1200, 300);
                Pal.Name = "Batch Create Corridors";
                Pal.Visible = true;
                BatchCreateCorridorsPallete = Pal;
            }
            else
            {
                // A visible palette is hidden and disposed, and the field is cleared so the next
                // call builds a new one.
                if (BatchCreateCorridorsPallete.Visible == true)
                {
                    BatchCreateCorridorsPallete.Visible = false;
                    BatchCreateCorridorsPallete.Dispose();
                    BatchCreateCorridorsPallete = null;

                }
                else
                {
                    // A palette that exists but is hidden, for example one closed by the user, is
                    // replaced with a new instance rather than shown again.
                    BatchCreateCorridorsPaletteSet Pal = new BatchCreateCorridorsPaletteSet();
                    Pal.Size = new System.Drawing.Size(1200, 300);
                    Pal.Name = "Batch Create Corridors";
                    Pal.Visible = true;
                    BatchCreateCorridorsPallete = Pal;
                    BatchCreateCorridorsPallete.Visible = true;
                }
                
            }

        }

        public void CreateAlignmentAndProfileFromPolyline(Polyline polyline)
        {
        }
    }
}
