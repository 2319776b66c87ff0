using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using TelnoNo.PromptList.Surface;
using System;
using System.Collections.Generic;
using CtApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

public class C3Dprompts
{
    /// <summary>
    /// Prompts the user to pick a surface in the AutoCAD drawing.
    /// If the user has not picked a surface in drawing , promts a dialog to select a surface from Master view. 
    /// Only surfaces that match the specified criteria (Tin or Tin Volume) are selectable.
    /// </summary>
    /// <param name="prompt">The prompt message displayed to the user.</param>
    /// <param name="AllowTinVolume">Allow Tin or Tin Volume surface or only Tin surface</param>
    /// <returns>The selected surface, or null if the user pressed ESC or the input was invalid.</returns>
    public static Surface PickSurface(string prompt = "PICKDEFAULT", bool AllowTinVolume = false)
    {
        Document doc = CtApp.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        PromptEntityOptions peo;
        if (AllowTinVolume == true)
        {
            if (prompt == "PICKDEFAULT")
            {
                prompt = "\nPick a tin or tin volume surface <or press Enter to pick from a list>";
            }

            peo = new PromptEntityOptions(prompt);
            peo.SetRejectMessage("\nThe selected object is not a Tin Surface.");
            // The second argument true matches the class exactly, so only these surface types are
            // selectable and derived classes are rejected.
            peo.AddAllowedClass(typeof(Autodesk.Civil.DatabaseServices.TinSurface), true);
            peo.AddAllowedClass(typeof(Autodesk.Civil.DatabaseServices.TinVolumeSurface), true);

            // Lets Enter end the prompt without a pick, which is what triggers the list fallback
            // below.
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
            peo.AddAllowedClass(typeof(Autodesk.Civil.DatabaseServices.TinSurface), true);

            peo.AllowNone = true;
        }


        PromptEntityResult entres = ed.GetEntity(peo);
        // Cancel is checked first so ESC never falls through to the list dialog.
        if (entres.Status == PromptStatus.Cancel) return null;

        // With AllowNone set, Enter comes back as a non-OK status with no string, so it reaches
        // the list dialog below; typed text returns null instead of opening the dialog.
        if (entres.StringResult != null)
        {
            ed.WriteMessage("\nInvalid input, please try again");
            return null;
        }

        if (entres.Status == PromptStatus.OK)
        {
            ObjectId polyfeatureid = entres.ObjectId;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The surface is returned after its transaction is committed and disposed, so
                // callers get an object opened in a transaction that has already ended.
                var thissurface = tr.GetObject(entres.ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                tr.Commit();
                return thissurface;
            }

        }
        else
        {
            // Reached on Enter or any other non-OK, non-cancel status, so the dialog is the
            // fallback for every outcome except cancel and typed text.
            Surface mysurf = PickTinSurfaceFromDialog(AllowTinVolume);
            return mysurf;
        }

    }

    /// <summary>
    /// Initializes a prompt window and allows the user to select a single surface from master view
    /// </summary>
    /// <returns>The selected surface, or null if no selection was made or the dialog was cancelled.</returns>
    public static Surface PickTinSurfaceFromDialog(bool AllowTinVolume = false)
    {
        PromptSurfaceViewModel psvm = new PromptSurfaceViewModel();

        // The dialog is modal; the selection is read back from the view model once it closes.
        // AllowTinVolume is not passed on, so the list is not filtered by it here.
        PromptSurfaceListControl uscont = new PromptSurfaceListControl(psvm);
        uscont.ShowDialog();

        if (psvm.selectedSurface != null)
        {

            return psvm.selectedSurface;
        }
        else

            return null;

    }


    /// <summary>
    /// Prompts the user to pick a polyline in the drawing
    /// </summary>
    /// <returns>Polyline if successful. Null if the selection was invalid</returns>
    public static Polyline PromptPolyline(string requesttext = "Pick a valid polyline")
    {
        Document thisdrawing = CtApp.DocumentManager.MdiActiveDocument;
        Editor ed = CtApp.DocumentManager.MdiActiveDocument.Editor;
        Database db = thisdrawing.Database;
        PromptEntityOptions promline = new PromptEntityOptions("\n" + requesttext + ": ");
        promline.SetRejectMessage("\nThe selected object is not a Polyline.");
        promline.AddAllowedClass(typeof(Polyline), true);

        PromptEntityResult entres = ed.GetEntity(promline);
        Polyline myvectorline;
        if (entres.Status == PromptStatus.OK)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // As with surfaces, the polyline outlives the transaction it was opened in.
                var line = tr.GetObject(entres.ObjectId, OpenMode.ForRead) as Polyline;
                tr.Commit();
                myvectorline = line;
            }
        }
        else
        {
            return null;
        }

        return myvectorline;
    }


    /// <summary>
    /// Prompts user to select Polyline, Polyline3d or Feature Line or Line
    /// </summary>
    /// <param name="requesttext">The prompt message displayed to the user.</param>
    /// <returns>ObjectId if successful, ObjectId.Null if not</returns>
    public static ObjectId PromptPolyLineForAlignment(string requesttext)
    {
        Document thisdrawing = CtApp.DocumentManager.MdiActiveDocument;
        Editor ed = CtApp.DocumentManager.MdiActiveDocument.Editor;
        PromptEntityOptions promline = new PromptEntityOptions("\n" + requesttext + ": ");
        promline.SetRejectMessage("\nThe selected object is not a line based object.");
        // Only the object id is returned, so the caller must work out which of the four allowed
        // types was picked.
        promline.AddAllowedClass(typeof(Polyline), true);
        promline.AddAllowedClass(typeof(Polyline3d), true);
        promline.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true);
        promline.AddAllowedClass(typeof(FeatureLine), true);

        PromptEntityResult entres = ed.GetEntity(promline);

        if (entres.Status == PromptStatus.OK)
        {
            return entres.ObjectId;

        }
        else
        {
            return ObjectId.Null;
        }

    }

    /// <summary>
    /// Returns null only when the prompt is cancelled; any other non-OK status yields an empty
    /// list. Only Polyline, Polyline2d and Polyline3d entities are kept, matched by exact type, so
    /// subclasses and other picked objects are dropped silently.
    /// </summary>
    public static List<C3DVectorLineStatic> PromptPolyLinesForAlignments(string requesttext = "Select objects to convert to Alignments (Invalid Features will be automatically filtered)")
    {
        Document thisdrawing = CtApp.DocumentManager.MdiActiveDocument;
        Editor ed = CtApp.DocumentManager.MdiActiveDocument.Editor;
        PromptSelectionOptions psparc = new PromptSelectionOptions();
        psparc.MessageForAdding = "\n" + requesttext + ": ";
        psparc.SingleOnly = false;
        // A single pick in empty space starts a window selection instead of failing.
        psparc.SinglePickInSpace = true;
        // Duplicate picks of one object are collapsed, so each entity appears at most once in the
        // list.
        psparc.AllowDuplicates = false;

        PromptSelectionResult psrarc = ed.GetSelection(psparc);

        List<C3DVectorLineStatic> arclist = new List<C3DVectorLineStatic>();
        if (psrarc.Status == PromptStatus.OK)
        {
            ObjectId[] seloid = psrarc.Value.GetObjectIds();
            using (Transaction acTrans = thisdrawing.TransactionManager.StartTransaction())
            {
                foreach (ObjectId oid in seloid)
                {
                    var entity = acTrans.GetObject(oid, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    Type t = entity.GetType();
                    // Exact type comparison, not "is", so classes derived from these polyline
                    // types are not accepted.
                    if (t == typeof(Polyline) || t == typeof(Polyline2d) || t == typeof(Polyline3d))
                    {
                        LayerTableRecord ltr = acTrans.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;


                        ConvertToAlignmentType convtype = ConvertToAlignmentType.Polyline;
                        // Polyline2d is grouped with the lightweight Polyline and gets the
                        // Polyline conversion type; only Polyline3d gets its own.
                        if (t == typeof(Polyline3d))
                        {
                            convtype = ConvertToAlignmentType.Polyline3d;
                        }
                        // The entity handle is passed both as a Handle and as its string form; the
                        // layer's off and frozen state is captured at selection time.
                        C3DVectorLineStatic caf = new C3DVectorLineStatic(entity.ObjectId, entity.Handle, entity.Handle.ToString(), ltr.ObjectId, ltr.Handle, ltr.Name, ltr.IsOff, ltr.IsFrozen, convtype, false);
                        arclist.Add(caf);
                    }
                }
            }
        }

        if (psrarc.Status == PromptStatus.Cancel)
        {
            ed.WriteMessage("\nOperation cancelled\n");
            return null;
        }

        // The count reflects objects that passed the type filter, not everything the user
        // selected.
        ed.WriteMessage("\n" + arclist.Count + " valid objects selected\n");
        return arclist;
    }
}
