using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using LanleLin.PromptList.Surface;
using System;
using System.Collections.Generic;
using System.Linq;
using Acad = Autodesk.AutoCAD.ApplicationServices;
using Db = Autodesk.AutoCAD.DatabaseServices;
using Civ = Autodesk.Civil.DatabaseServices;


namespace LanleLin
{
    //This file contains functions to prompt user for various C3D objects

    public enum ConvertToAlignmentType
    {
        /// <summary>
        /// Covers both lightweight and 2D polylines; the selection code only ever sets Polyline or
        /// Polyline3d.
        /// </summary>
        Polyline,
        Polyline3d,
        FeatureLine
    }

    public enum ExtractProfileLayerSettings
    {
        None,           //No prescribed layer or styles - go with defaults
        Style,          //Use the profile style to prescribe layer settings
        SourceName      //Use Source Name (often Feature Line Style) to prescribe layer settings
    }

    public class C3Dprompts
    {
        
        /// <summary>
        /// Prompts user to select a surface or choose from a list of surfaces.
        /// Options:
        ///     Prompt Text
        ///     Allow Tin Volumes
        /// Returns null or the selected surface.
        /// </summary>
        /// <returns></returns>
        public static Civ.Surface PickSurface(string prompt = "PICKDEFAULT", bool AllowTinVolume = false) 
        {
            Acad.Document doc = Acad.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions peo;

            // Depending on whether Tin Volumes are allowed, adjust the prompt message and the allowed types.
            if (AllowTinVolume)
            {
                // The sentinel stands for no caller text; any other value is used as the prompt as
                // given.
                if (prompt == "PICKDEFAULT")
                {
                    prompt = "\nPick a tin or tin volume surface <or press Enter to pick from a list>";
                }
                peo = new PromptEntityOptions(prompt);
                peo.SetRejectMessage("\nThe selected object is not a Tin Surface.");
                // The true flag takes subclasses of the type as well as the exact type.
                peo.AddAllowedClass(typeof(Civ.TinSurface), true);
                peo.AddAllowedClass(typeof(Civ.TinVolumeSurface), true); // Allow Tin Volumes too
                peo.AllowNone = true;
            }
            else
            {
                if (prompt == "PICKDEFAULT")
                {
                    prompt = "\nPick a tin surface <or press Enter to pick from a list>";
                }
                peo = new PromptEntityOptions(prompt);
                peo.SetRejectMessage("\nThe selected object is not a Tin Surface.");
                peo.AddAllowedClass(typeof(Civ.TinSurface), true);
                peo.AllowNone = true;
            }


            PromptEntityResult per = ed.GetEntity(peo);
            // Enter gives None and falls through to the list dialog; a keyword or typed text
            // returns null.
            if (per.Status == PromptStatus.Cancel)
            {
                return null; // Operation cancelled
            }
            else if (per.StringResult != null)
            {
                ed.WriteMessage("\nInvalid input, please try again");
                return null; // Invalid input
            }

            if (per.Status == PromptStatus.OK)
            {
                var id = per.ObjectId;
                Transaction transaction = db.TransactionManager.StartTransaction();
                using (transaction)
                {
                    // The surface is returned after its transaction ends, so callers should only
                    // read from it or reopen it by ObjectId.
                    Civ.Surface surface = transaction.GetObject(per.ObjectId, OpenMode.ForRead) as Civ.Surface;
                    transaction.Commit();
                    return surface;
                }
            }
            else
            {
                // Extended functionality: Prompt for a surface from a list
                return PickTinSurfaceFromDialog(AllowTinVolume);
            }
        }

        /// <summary>
        /// Presents a dialog of tin surfaces in the current drawing.
        /// No prompt is initiated, it just looks for and presents the tin surface list.
        /// Allow Tin Volumes optional argument.
        /// </summary>
        /// <returns></returns>
        public static Civ.Surface PickTinSurfaceFromDialog(bool AllowTinVolume = false)
        {
            // The view model collects TinSurfaces only, so the AllowTinVolume flag has no effect
            // on the list.
            var vm = new PromptSurfaceViewModel();

            var dialog = new PromptSurfaceListControl(vm);

            bool? result = dialog.ShowDialog();

            // Null when the dialog was cancelled, closed, or OK was pressed with nothing selected.
            if (vm.selectedSurface != null)
            {
                return vm.selectedSurface;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Prompts user to specify a polyline and returns the object if found. Optional parameter to adjust the prompt text.
        /// </summary>
        /// <returns></returns>
        public static Db.Polyline PromptPolyline(string requesttext = "Pick a valid polyline")
        {
            Acad.Document doc = Acad.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Acad.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;

            PromptEntityOptions peo = new PromptEntityOptions("\n" + requesttext + ": ");
            peo.SetRejectMessage("\nThe selected object is not a Polyline.");
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status == PromptStatus.OK)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    // The returned polyline outlives its transaction; reopen it by ObjectId before
                    // changing it.
                    Db.Polyline polyline = trans.GetObject(per.ObjectId, OpenMode.ForRead) as Db.Polyline;
                    trans.Commit();
                    return polyline;
                }
            }
            else
            {
                // User canceled or no selection was made
                return null;
            }
        }


        /// <summary>
        /// Prompts user to select a valid C3D feature or regular polyline. Invalid Features filtered.
        /// </summary>
        /// <param name="requesttext"></param>
        /// <returns>ObjectId if success</returns>
        public static ObjectId PromptPolyLineForAlignment(string requesttext)
        {
            Acad.Document doc = Acad.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Acad.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions peo = new PromptEntityOptions("\n" + requesttext + ": ");
            peo.SetRejectMessage("\nThe selected object is not a line based object.");
            // Subclasses are accepted too, as the true flag allows derived types.
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true);
            peo.AddAllowedClass(typeof(Autodesk.Civil.DatabaseServices.FeatureLine), true);

            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status == PromptStatus.OK)
            {
                return per.ObjectId;
            }
            else
            {
                return ObjectId.Null;
            }
        }



        /// <summary>
        /// Snags multiple polylines for use in selection lists. Invalid Features filtered.
        /// </summary>
        /// <returns>List of C3DVectorLineStatic, or null if there are none</returns>
        public static List<C3DVectorLineStatic> PromptPolyLinesForAlignments(string requesttext = "Select objects to convert to Alignments (Invalid Features will be automatically filtered)")
        {
            
            Document doc = Acad.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Acad.Application.DocumentManager.MdiActiveDocument.Editor;

            // Set the prompt options
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\n" + requesttext + ": ";
            pso.SingleOnly = false; // Allow multiple selections
            // A single pick in empty space starts a window or crossing selection.
            pso.SinglePickInSpace = true; // Only allow points in space
            pso.AllowDuplicates = false; // Avoid allowing duplicate selections

            // Prompt the user to select objects
            PromptSelectionResult psr = ed.GetSelection(pso);

            List<C3DVectorLineStatic> listPolylines = new List<C3DVectorLineStatic>();

            if (psr.Status == PromptStatus.OK)
            {
                // Check if the selection is valid
                ObjectId[] ids = psr.Value.GetObjectIds();

                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in ids)
                    {

                        Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
       
                        // Exact type checks, so classes derived from these polyline types are
                        // skipped.
                        Type t = ent.GetType();

                        // Check if it is a polyline (2d, 3d or light 2d)
                        if (t == typeof(Db.Polyline) || t == typeof(Polyline2d)  || t == typeof(Polyline3d))
                        {
                            // Layer state is captured now so the list item does not need the
                            // database later.
                            LayerTableRecord ltr = tr.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;

                            ConvertToAlignmentType type = ConvertToAlignmentType.Polyline;
                            if (t == typeof(Polyline3d))
                            {
                                type = ConvertToAlignmentType.Polyline3d;
                            }

                            // The handle string is passed as the display name.
                            C3DVectorLineStatic staticLine = new C3DVectorLineStatic(ent.ObjectId, ent.Handle, ent.Handle.ToString(), ltr.ObjectId, ltr.Handle, ltr.Name, ltr.IsOff, ltr.IsFrozen, type, false);
                            listPolylines.Add(staticLine);
                        }
                    }
                }
            }
            
            // Cancel Operation
            if (psr.Status == PromptStatus.Cancel)
            {
                ed.WriteMessage("\nOperation cancelled\n");
                return null; // Operation was cancelled
            }

            // valid objects selected
            ed.WriteMessage("\n" + listPolylines.Count.ToString() + " valid objects selected\n");

            return listPolylines; // Return the selection set
        }

    }
}
