/*
 * Renames Civil 3D objects in the active drawing by find and replace on their names and, if asked,
 * their descriptions, with optional prefix and suffix text and a separate renumbering mode for
 * COGO point raw descriptions. A form supplies the settings, and RunFindReplace copies them into
 * this instance. For each object-type string in objectsToRename it then calls the matching
 * FindAndReplace method and adds up how many objects each one renamed. Each of those methods
 * starts its own transaction and gathers ids either from the whole drawing or from a selection
 * made earlier through GetUserSelection. It rewrites the text through the shared GetNewName, then
 * commits and calls RefreshAutocad. The editor, database, document and civil document are read
 * from the active document when the instance is built, and every method shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil;
using Autodesk.AutoCAD.DatabaseServices;

namespace TordeLor.FindReplaceObjects
{
    /// <summary>
    /// Holds the find/replace settings as public fields and does the renaming. The form also holds
    /// an instance in its findReplace member, and RunFindReplace copies every setting from that
    /// instance into this one before it renames anything, so these fields must be set before any
    /// FindAndReplace method runs.
    /// </summary>
    public class FindReplaceViewModel
    {

        // model
        public string str_find;
        /// <summary>
        /// Text put in place of each occurrence of str_find. An empty string removes the found
        /// text, e.g. find "-OLD" with replace "" turns "EG-OLD" into "EG".
        /// </summary>
        public string str_replace;
        /// <summary>
        /// When true, every method except the point method also runs the description through
        /// GetNewName. Description changes are written to the editor but never counted in
        /// count_success.
        /// </summary>
        public bool changeDescriptions;
        /// <summary>
        /// Picks where each method gets its ids: true reads them from the civil document, false
        /// filters userSelection by type.
        /// </summary>
        public bool changeEntireDrawing;
        /// <summary>
        /// Switches the point method from find/replace to overwriting each point's raw description
        /// with a generated running number.
        /// </summary>
        public bool renumberPoints;
        /// <summary>
        /// First number written in renumber mode. It is a double, so its text comes from
        /// double.ToString and follows the current culture's number format.
        /// </summary>
        public double renumberStart;
        /// <summary>
        /// Added to the running number after each point. Zero gives every point the same
        /// description, and a negative value counts down.
        /// </summary>
        public double renumberIncrement;
        /// <summary>
        /// Text placed before the running number in renumber mode only. It has no link to
        /// addprefix_text, which is used by find/replace.
        /// </summary>
        public string renumberPrefix;
        /// <summary>
        /// Text placed after the running number in renumber mode only.
        /// </summary>
        public string renumberSuffix;
        /// <summary>
        /// Flag paired with addprefix_text. GetNewName reads this field to decide whether the
        /// prefix is prepended after the replacement.
        /// </summary>
        public bool addprefix;
        public string addprefix_text;
        /// <summary>
        /// Flag paired with addsuffix_text. GetNewName reads this field to decide whether the
        /// suffix is appended after the replacement.
        /// </summary>
        public bool addsuffix;
        public string addsuffix_text;
        /// <summary>
        /// Running total of renamed objects. RunFindReplace starts from the form's value and adds
        /// each method's return, so the total carries over between runs unless the form resets it.
        /// </summary>
        public int count_success;
        /// <summary>
        /// Ids picked in the drawing through GetUserSelection. It stays null until a selection
        /// succeeds and is set to null again when a selection returns nothing, so a method that
        /// reads it when changeEntireDrawing is false needs a non-null value.
        /// </summary>
        public ObjectIdCollection userSelection = null;
        /// <summary>
        /// Object-type names matched as strings against the ObjectTypes member names. The list
        /// order sets the order in which kinds are processed, and a duplicate entry runs that kind
        /// twice, applying the replacement again to text that has already changed.
        /// </summary>
        public List<string> objectsToRename = new List<string>();


        // enums
        public enum ObjectTypes
        {
            /// <summary>
            /// Only the names of these members matter: RunFindReplace compares ToString() of each
            /// member with the entries of objectsToRename. Renaming a member therefore changes
            /// which entry starts its method.
            /// </summary>
            Points,
            PointGroups,
            Surfaces,
            Alignments,
            Profiles,
            Sites,
            FeatureLines,
            PipeNetworks,
            Pipes,
            Structures,
            Corridors,
            Assemblies
        }


        // Access the Editor and write messages.
        public Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        /// <summary>
        /// Captured once when the instance is created, together with ed, doc and civildoc, from
        /// whichever document is active at that moment. Every method keeps using that document even
        /// if another drawing becomes active later. db supplies the transaction manager that each
        /// FindAndReplace method starts its transaction from.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
        /// <summary>
        /// Used only by RefreshAutocad, which flushes graphics through this document's transaction
        /// manager.
        /// </summary>
        public Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        /// <summary>
        /// Source of the whole-drawing id lists (points, surfaces, alignments, sites, networks,
        /// point groups, assemblies, corridors) when changeEntireDrawing is true.
        /// </summary>
        public CivilDocument civildoc = CivilApplication.ActiveDocument;


        // methods

        public void InitializeFindReplace()
        {
            //restart the form
            FindReplaceUserControl form = new FindReplaceUserControl();
            // ShowDialog is modal, so this call blocks until the form closes. Each call builds a
            // new form instance.
            form.ShowDialog();
        }

        /// <summary>
        /// Does nothing unless the form reports REPLACEALL. It copies every setting from the form's
        /// findReplace instance, runs the FindAndReplace method for each listed type, writes the
        /// new total back to the form and shows the form again. Settings must all be copied before
        /// the loop, because the methods read them from this instance.
        /// </summary>
        public void RunFindReplace(FindReplaceUserControl form)
        {
            if(form.statuslive == FindReplaceUserControl.Status.REPLACEALL)
            {
                this.str_find = form.findReplace.str_find;
                this.str_replace = form.findReplace.str_replace;
                // List<string> is a reference type, so this shares the same list object with the
                // form's instance rather than copying it; later changes on either side are seen by
                // both.
                this.objectsToRename = form.findReplace.objectsToRename;
                // Seeds the total from the form, so counts from earlier runs keep adding up here.
                this.count_success = form.findReplace.count_success;

                this.changeDescriptions = form.findReplace.changeDescriptions;
                this.changeEntireDrawing = form.findReplace.changeEntireDrawing;
                this.renumberPoints = form.findReplace.renumberPoints;
                this.renumberStart = form.findReplace.renumberStart;
                this.renumberIncrement = form.findReplace.renumberIncrement;
                this.renumberPrefix = form.findReplace.renumberPrefix;
                this.renumberSuffix = form.findReplace.renumberSuffix;
                // With changeEntireDrawing false, this is the only source of ids, so the form must
                // have run GetUserSelection before REPLACEALL.
                this.userSelection = form.findReplace.userSelection;

                this.addprefix = form.findReplace.addprefix;
                this.addprefix_text = form.findReplace.addprefix_text;
                this.addsuffix = form.findReplace.addsuffix;
                this.addsuffix_text = form.findReplace.addsuffix_text;

                // A null find string skips all renaming, but the count is still written back and
                // the form still shown. An empty string passes this test; String.Replace throws
                // ArgumentException for an empty search value, and each method's catch reports
                // that and renames nothing.
                if (this.str_find != null)
                {
                    // Each entry is tested against every type name in turn, and an entry that
                    // matches none is ignored. Because the tests are separate ifs rather than
                    // else-ifs, each entry can only ever match one name, since the names differ.
                    foreach (string i in this.objectsToRename)
                    {
                        if (i == ObjectTypes.Points.ToString())
                        {
                            // Points are the only kind given the renumber settings, and they take
                            // no changeDescriptions flag because the point method edits the raw
                            // description itself.
                            int dummycounter = this.FindAndReplaceCogoPoints(this.str_find, this.str_replace,this.changeEntireDrawing, this.renumberPoints,this.renumberPrefix, this.renumberStart, this.renumberIncrement, this.renumberSuffix, this.userSelection, this.addprefix_text, this.addsuffix_text, this.addprefix, this.addsuffix);
                            // Example: the form's count is 3, points return 2 and surfaces return
                            // 1, so 6 is written back to the form below.
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.PointGroups.ToString())
                        {
                            // Point groups, assemblies and corridors take userSelection but their
                            // methods only read ids from the drawing when changeEntireDrawing is
                            // true.
                            int dummycounter = this.FindAndReplacePointGroups(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Surfaces.ToString())
                        {
                            int dummycounter = this.FindAndReplaceSurfaces(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Alignments.ToString())
                        {
                            int dummycounter = this.FindAndReplaceAlignments(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Sites.ToString())
                        {
                            int dummycounter = this.FindAndReplaceSites(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.FeatureLines.ToString())
                        {
                            // Feature lines are found through the drawing's sites, so this depends
                            // on the drawing having at least one site.
                            int dummycounter = this.FindAndReplaceFeatureLines(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.PipeNetworks.ToString())
                        {
                            int dummycounter = this.FindAndReplacePipeNetworks(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }


                        if (i == ObjectTypes.Pipes.ToString())
                        {
                            // Pipes and structures are both reached through the drawing's pipe
                            // networks, so a drawing with no networks yields zero for both even if
                            // pipes are selected.
                            int dummycounter = this.FindAndReplacePipe(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Structures.ToString())
                        {
                            int dummycounter = this.FindAndReplaceStructures(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Profiles.ToString())
                        {
                            // Profiles are reached through alignments, so a drawing with no
                            // alignments yields zero here whatever is selected.
                            int dummycounter = this.FindAndReplaceProfiles(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Corridors.ToString())
                        {
                            int dummycounter = this.FindAndReplaceCorridors(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                        if (i == ObjectTypes.Assemblies.ToString())
                        {
                            int dummycounter = this.FindAndReplaceAssemblies(this.str_find, this.str_replace, this.changeEntireDrawing, this.userSelection, this.addprefix_text, this.addsuffix_text, this.changeDescriptions, this.addprefix, this.addsuffix);
                            this.count_success += dummycounter;
                        }

                    }
                }
                // Written before Show so the form can display the updated total when it appears.
                form.findReplace.count_success = this.count_success;
                // Show is modeless, unlike the ShowDialog call in InitializeFindReplace, so
                // control returns here at once.
                form.Show();
            }
        }

        /// <summary>
        /// Edits COGO point raw descriptions, not names. In renumber mode each point gets
        /// renumberPrefix + running number + renumberSuffix. Otherwise the raw description goes
        /// through GetNewName and is written only when it changed. It returns the number of points
        /// written, all inside one transaction that is committed even after an error.
        /// </summary>
        public int FindAndReplaceCogoPoints(string str_find, string str_replace, bool changeEntireDrawing, bool renumberPoints, string renumberPrefix,double renumberStart, double renumberIncrement, string renumberSuffix, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string oldname;
            // Tag placed at the start of every editor message from this method.
            string dummy = "FindAndReplaceCogoPoints";  //for error mesages
            int counter = 0;

            ObjectIdCollection pointIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Overwritten by renumberStart before the loop starts; it is only used as the
                    // running number.
                    double startnum = 0.0;
                    if (changeEntireDrawing)
                    {
                        // Whole-drawing mode takes every point id the civil document reports, with
                        // no type filtering.
                        pointIds = this.civildoc.GetAllPointIds();
                    }
                    else
                    {
                        foreach (ObjectId testid in userSelection)
                        {
                            // Each selected id is opened for read only to check its type.
                            // ObjectId.GetObject works through the database's top transaction, so
                            // this must stay inside the using block.
                            Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                            // Exact type comparison: only objects whose runtime type is CogoPoint
                            // itself are kept, and a derived type would not match.
                            if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.CogoPoint))
                            {
                                ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                pointIds.Add(testid);
                            }
                        }
                    }

                    // The running number restarts at renumberStart on each call, so running the
                    // method twice with the same settings writes the same numbers again.
                    startnum = renumberStart; 


                    // Points are numbered in the order the id collection yields them, which sets
                    // which point gets which number.
                    foreach (ObjectId pointId in pointIds)
                    {
                        // Opened for write because the raw description may be changed. If the id
                        // is not a CogoPoint, 'as' gives null, the first member access throws, and
                        // the outer catch ends the loop.
                        CogoPoint point = pointId.GetObject(OpenMode.ForWrite) as CogoPoint;
                        try
                        {
                            if (renumberPoints)
                            {
                                // Example: prefix "P", start 100, increment 10, suffix "" gives
                                // "P100", "P110", "P120". With increment 0.5 the second point gets
                                // "P100.5", in a culture that uses '.' as the decimal separator.
                                newname = renumberPrefix + startnum.ToString() + renumberSuffix;
                                point.RawDescription = newname;
                                // Counted for every point in renumber mode, even when the new
                                // description equals the old one.
                                counter++;
                                startnum += renumberIncrement;
                            }
                            else
                            {
                                oldname = point.RawDescription;
                                // GetNewName replaces every occurrence and then may add prefix and
                                // suffix text, so with a prefix set every point changes, even
                                // those without the find text.
                                newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                //manage the outcomes 
                                if (oldname != newname)  //don't bother if no changes
                                {
                                    point.RawDescription = newname;
                                    // The editor message is written only for points that actually
                                    // changed, so the log matches the count.
                                    ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                    counter++;
                                }
                            }
                        }
                        finally
                        {
                            if (point != null)
                            {
                                // Disposing the object inside the finally runs for each point,
                                // whether or not its update threw.
                                point.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The catch sits outside the loop, so the first exception stops the remaining
                    // points. The exception message is passed as the {0} format argument of
                    // WriteMessage.
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }
                // Commit runs after the catch as well, so changes made before a failure are kept.
                // Example: with five points where the third throws, the first two stay renamed and
                // the method returns 2.
                transaction.Commit();
                // Redraws after the commit so the new descriptions show in the drawing.
                RefreshAutocad();
            }

            return counter;
        }

        /// <summary>
        /// Renames surfaces and, when changeDescriptions is set, their descriptions. Ids come from
        /// the civil document or from userSelection. Only name changes add to the returned count.
        /// </summary>
        public int FindAndReplaceSurfaces(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text,
            bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            // Tag placed at the start of every editor message from this method.
            string dummy = "FindAndReplaceSurfaces";
            int counter = 0;

            ObjectIdCollection surfaceIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // Whole-drawing mode takes the surface ids the civil document reports.
                        surfaceIds = civildoc.GetSurfaceIds();
                    }
                    else
                    {
                        foreach (ObjectId testid in userSelection)
                        {
                            Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                            // Uses 'is' rather than an exact type comparison, so any object whose
                            // type derives from Surface is kept, whereas the other methods match
                            // one exact type.
                            if (test is Autodesk.Civil.DatabaseServices.Surface)
                            {
                                ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                surfaceIds.Add(testid);
                            }
                        }
                    }

                    foreach (ObjectId surfaceId in surfaceIds)
                    {
                        // Opened for write because name and description may both change in this
                        // pass.
                        Surface surface = surfaceId.GetObject(OpenMode.ForWrite) as Surface;
                        try
                        {
                            oldname = surface.Name;
                            // With a prefix set, every surface gets the prefix, and running twice
                            // stacks it, e.g. "EG" becomes "X_EG" and then "X_X_EG".
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                surface.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                counter++;
                            }

                            // The description is handled after the name, with the same find,
                            // replace, prefix and suffix text, so both get the prefix when both
                            // change.
                            if (changeDescriptions)
                            {
                                olddesc = surface.Description;
                                // Example: description "MH existing", find "MH", replace "SD", no
                                // prefix gives "SD existing"; this change is written but not
                                // counted.
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    surface.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                        finally
                        {
                            if (surface != null)
                            {
                                surface.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The first failure ends the loop over the remaining surfaces; the commit
                    // below still keeps the earlier renames.
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit follows the catch, so surfaces renamed before an exception stay renamed.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames alignments and, if asked, their descriptions. Ids come from the civil document's
        /// alignment list or from selected objects whose type is exactly Alignment. It returns the
        /// number of names changed.
        /// </summary>
        public int FindAndReplaceAlignments(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, 
            bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceAlignments";
            int counter = 0;

            ObjectIdCollection alignmentIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // Whole-drawing mode uses only the ids GetAlignmentIds returns.
                        alignmentIds = civildoc.GetAlignmentIds();
                    }
                    else
                    {
                        foreach (ObjectId testid in userSelection)
                        {
                            Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                            // Exact type comparison, so the selection must contain objects whose
                            // runtime type is Alignment itself.
                            if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Alignment))
                            {
                                ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                alignmentIds.Add(testid);
                            }
                        }
                    }

                    foreach (ObjectId alignmentId in alignmentIds)
                    {
                        // A non-alignment id here gives null from 'as', and the first property
                        // access throws into the outer catch.
                        Alignment alignment = alignmentId.GetObject(OpenMode.ForWrite) as Alignment;
                        try
                        {
                            oldname = alignment.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                alignment.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                // Only name changes count; a changed description alone leaves the
                                // counter as is.
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = alignment.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    alignment.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                        finally
                        {
                            if (alignment != null)
                            {
                                alignment.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps renames made before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames profiles, which are reached through alignments: the outer loop walks the civil
        /// document's alignments and the inner loop renames profiles. In whole-drawing mode each
        /// alignment's own profiles are processed. In selection mode the selected profiles are
        /// processed during the first alignment's pass and the loop then stops. The count adds up
        /// over all alignments.
        /// </summary>
        public int FindAndReplaceProfiles(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, 
            bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceProfiles";
            int counter = 0;

            ObjectIdCollection profileIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // This loop runs in both modes, so selection mode also needs at least one
                    // alignment in the drawing; with none, nothing is renamed and 0 is returned.
                    foreach (ObjectId alignmentId in civildoc.GetAlignmentIds())
                    {
                        // Opened for write through the transaction; only its profile id list is
                        // read.
                        Alignment alignment = alignmentId.GetObject(OpenMode.ForWrite) as Alignment;
                        try
                        {
                            if (changeEntireDrawing)
                            {
                                // Assigns rather than appends, so each pass holds just the current
                                // alignment's profiles and no profile is visited twice.
                                profileIds = alignment.GetProfileIds();
                            }
                            else
                            {
                                // Selection mode ignores which alignment is current: it adds every
                                // selected object whose type is exactly Profile.
                                foreach (ObjectId testid in userSelection)
                                {
                                    Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                                    if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Profile))
                                    {
                                        ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                        profileIds.Add(testid);
                                    }
                                }
                            }

                            foreach (ObjectId profileId in profileIds)
                            {
                                // A profile id that is not a Profile gives null and throws on the
                                // name read, ending all remaining work through the outer catch.
                                Profile profile = profileId.GetObject(OpenMode.ForWrite) as Profile;
                                try
                                {
                                    oldname = profile.Name;
                                    newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                    if (oldname != newname)  //don't bother if no changes
                                    {
                                        profile.Name = newname;
                                        ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                        counter++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = profile.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            profile.Description = newdesc;
                                            ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (profile != null)
                                    {
                                        profile.Dispose();
                                    }
                                }
                            }
                            // In selection mode the selected profiles have already been handled in
                            // this first pass, so leaving here stops them being added and renamed
                            // again for the next alignment.
                            if (!changeEntireDrawing) break;
                        }
                        finally
                        {
                            // Runs even after the break, so the alignment opened in this pass is
                            // disposed in both modes.
                            if (alignment != null)
                            {
                                alignment.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps every profile renamed before a failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames pipe networks and, if asked, their descriptions. Ids come from the civil
        /// document or from selected objects whose type is exactly Network. Only name changes are
        /// counted.
        /// </summary>
        public int FindAndReplacePipeNetworks(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplacePipeNetworks";
            int counter = 0;

            ObjectIdCollection networkIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // Whole-drawing mode takes the network ids the civil document reports.
                        networkIds = civildoc.GetPipeNetworkIds();
                    }
                    else
                    {
                        foreach (ObjectId testid in userSelection)
                        {
                            Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                            // Network is the pipe network type; pipes and structures have their
                            // own methods, and a selected pipe does not match here.
                            if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Network))
                            {
                                ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                networkIds.Add(testid);
                            }
                        }
                    }

                    foreach (ObjectId networkId in networkIds)
                    {
                        // Opened for write since name and description may change; a non-network id
                        // yields null and throws into the outer catch.
                        Network network = networkId.GetObject(OpenMode.ForWrite) as Network;
                        try
                        {
                            oldname = network.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                network.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                // One count per network whose name changed.
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = network.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    network.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                        finally
                        {
                            if (network != null)
                            {
                                network.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps networks renamed before a failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames pipes, reached through pipe networks: the outer loop walks the civil document's
        /// networks. Whole-drawing mode renames each network's pipes. Selection mode renames the
        /// selected pipes during the first network's pass and then stops. It returns the number of
        /// pipe names changed.
        /// </summary>
        public int FindAndReplacePipe(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplacePipe";
            int counter = 0;

            ObjectIdCollection pipeIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Selection mode also goes through this loop, so it needs at least one pipe
                    // network in the drawing to run.
                    foreach (ObjectId networkId in civildoc.GetPipeNetworkIds())
                    {
                        Network network = networkId.GetObject(OpenMode.ForWrite) as Network;
                        try
                        {
                            if (changeEntireDrawing)
                            {
                                // Replaced on each pass, so each network contributes only its own
                                // pipes.
                                pipeIds = network.GetPipeIds();
                            }
                            else
                            {
                                foreach (ObjectId testid in userSelection)
                                {
                                    Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                                    // Adds every selected object whose type is exactly Pipe,
                                    // whichever network it belongs to.
                                    if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                                    {
                                        ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                        pipeIds.Add(testid);
                                    }
                                }
                            }

                            foreach (ObjectId pipeId in pipeIds)
                            {
                                // A non-pipe id gives null from 'as' and throws into the outer
                                // catch, which stops all remaining pipes and networks.
                                Pipe pipe = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                                try
                                {
                                    oldname = pipe.Name;
                                    newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                    if (oldname != newname)  //don't bother if no changes
                                    {
                                        pipe.Name = newname;
                                        ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                        // The counter adds up over every network's pipes.
                                        counter++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = pipe.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            pipe.Description = newdesc;
                                            ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (pipe != null)
                                    {
                                        pipe.Dispose();
                                    }
                                }
                            }
                            // Stops after the first network in selection mode, since the selected
                            // pipes do not depend on which network is current and would otherwise
                            // be renamed again.
                            if (!changeEntireDrawing) break;
                        }
                        finally
                        {
                            if (network != null)
                            {
                                network.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps the pipes renamed before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames structures, reached through pipe networks the same way as pipes. Whole-drawing
        /// mode renames each network's structures. Selection mode renames the selected structures
        /// during the first network's pass and then stops. It returns the number of structure names
        /// changed.
        /// </summary>
        public int FindAndReplaceStructures(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceStructures";
            int counter = 0;

            ObjectIdCollection structureIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Selection mode needs at least one pipe network, because the rename work only
                    // happens inside this loop.
                    foreach (ObjectId networkId in civildoc.GetPipeNetworkIds())
                    {
                        Network network = networkId.GetObject(OpenMode.ForWrite) as Network;
                        try
                        {
                            if (changeEntireDrawing)
                            {
                                // Assigned per network, so structures are gathered one network at
                                // a time and none is visited twice.
                                structureIds = network.GetStructureIds();
                            }
                            else
                            {
                                foreach (ObjectId testid in userSelection)
                                {
                                    Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                                    // Exact type comparison against Structure; a selected pipe or
                                    // network is skipped.
                                    if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                                    {
                                        ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                        structureIds.Add(testid);
                                    }
                                }
                            }

                            foreach (ObjectId structureId in structureIds)
                            {
                                // Opened for write; a non-structure id gives null and throws into
                                // the outer catch.
                                Structure struc = structureId.GetObject(OpenMode.ForWrite) as Structure;
                                try
                                {
                                    oldname = struc.Name;
                                    newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                    if (oldname != newname)  //don't bother if no changes
                                    {
                                        struc.Name = newname;
                                        ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                        counter++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = struc.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            struc.Description = newdesc;
                                            ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (struc != null)
                                    {
                                        struc.Dispose();
                                    }
                                }
                            }
                            // Selected structures are handled once, during the first network's
                            // pass.
                            if (!changeEntireDrawing) break;
                        }
                        finally
                        {
                            if (network != null)
                            {
                                network.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps structures renamed before a failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames sites and, if asked, their descriptions. Ids come from the civil document or
        /// from selected objects whose type is exactly Site. It returns the number of names
        /// changed.
        /// </summary>
        public int FindAndReplaceSites(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceSites";
            int counter = 0;

            ObjectIdCollection siteIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // Whole-drawing mode takes the site ids the civil document reports.
                        siteIds = civildoc.GetSiteIds();
                    }
                    else
                    {
                        foreach (ObjectId testid in userSelection)
                        {
                            Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                            // Exact type comparison against Site.
                            if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.Site))
                            {
                                ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                siteIds.Add(testid);
                            }
                        }
                    }

                    foreach (ObjectId siteId in siteIds)
                    {
                        // Opened for write; a non-site id yields null and throws into the outer
                        // catch.
                        Site site = siteId.GetObject(OpenMode.ForWrite) as Site;
                        try
                        {
                            oldname = site.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                site.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                // Counted only when the name changed.
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = site.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    site.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                        finally
                        {
                            if (site != null)
                            {
                                site.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps sites renamed before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames point groups and, if asked, their descriptions, reading ids from the civil
        /// document's PointGroups collection. It returns the number of names changed.
        /// </summary>
        public int FindAndReplacePointGroups(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplacePointGroups";
            int counter = 0;
            PointGroupCollection PtGroupIds;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // The collection is enumerated directly as ObjectIds in the loop below.
                        PtGroupIds = civildoc.PointGroups;
                    }
                    else
                    {
                        PtGroupIds = null; //no selection reqest for PointGroups
                    }

                    foreach (ObjectId ptgroupId in PtGroupIds)
                    {
                        // Opened for write through the transaction; if the id is not a PointGroup,
                        // 'as' gives null and the name read throws into the outer catch.
                        PointGroup ptgroup = ptgroupId.GetObject(OpenMode.ForWrite) as PointGroup;
                        try
                        {
                            {
                                oldname = ptgroup.Name;
                                newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                // With a prefix set, every group changes, because GetNewName adds
                                // the prefix even where the find text is absent.
                                if (oldname != newname)  //don't bother if no changes
                                {
                                    ptgroup.Name = newname;
                                    ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                    counter++;
                                }

                                if (changeDescriptions)
                                {
                                    olddesc = ptgroup.Description;
                                    newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                    if (olddesc != newdesc)
                                    {
                                        ptgroup.Description = newdesc;
                                        ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (ptgroup != null)
                            {
                                ptgroup.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps groups renamed before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames feature lines, reached through sites: the outer loop walks the civil document's
        /// sites. Whole-drawing mode renames each site's feature lines. Selection mode renames the
        /// selected ones during the first site's pass and then stops. It returns the number of
        /// names changed.
        /// </summary>
        public int FindAndReplaceFeatureLines(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text,
            bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceFeatureLines";
            int counter = 0;

            ObjectIdCollection FLIds = new ObjectIdCollection();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Selection mode also needs at least one site in the drawing, since the work
                    // only happens inside this loop.
                    foreach (ObjectId siteId in civildoc.GetSiteIds())
                    {
                        Site site = siteId.GetObject(OpenMode.ForWrite) as Site;
                        try
                        {
                            if (changeEntireDrawing)
                            {
                                // Assigned per site, so each site's feature lines are processed in
                                // that site's pass.
                                FLIds = site.GetFeatureLineIds();
                            }
                            else
                            {
                                foreach (ObjectId testid in userSelection)
                                {
                                    Autodesk.AutoCAD.DatabaseServices.DBObject test = testid.GetObject(OpenMode.ForRead);
                                    // Exact type comparison against FeatureLine, whichever site
                                    // the line is in.
                                    if (test.GetType() == typeof(Autodesk.Civil.DatabaseServices.FeatureLine))
                                    {
                                        ed.WriteMessage("\n" + dummy + "::Added = " + testid.ToString() + "Type: = " + test.GetType().ToString());
                                        FLIds.Add(testid);
                                    }
                                }
                            }

                            foreach (ObjectId FLId in FLIds)
                            {
                                // A non-feature-line id gives null and throws into the outer
                                // catch, ending the whole method's work.
                                FeatureLine FL = FLId.GetObject(OpenMode.ForWrite) as FeatureLine;
                                try
                                {
                                    oldname = FL.Name;
                                    newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                                    if (oldname != newname)  //don't bother if no changes
                                    {
                                        FL.Name = newname;
                                        ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                        counter++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = FL.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            FL.Description = newdesc;
                                            ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (FL != null)
                                    {
                                        FL.Dispose();
                                    }
                                }
                            }
                            // Leaves after the first site in selection mode, so the selected lines
                            // are renamed once.
                            if (!changeEntireDrawing) break;
                        }
                        finally
                        {
                            if (site != null)
                            {
                                site.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps feature lines renamed before a failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames assemblies and, if asked, their descriptions, reading ids from the civil
        /// document's AssemblyCollection. It returns the number of names changed.
        /// </summary>
        public int FindAndReplaceAssemblies(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceAssemblies";
            int counter = 0;
            AssemblyCollection ASSIds;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // The collection is enumerated directly as ObjectIds in the loop below.
                        ASSIds = civildoc.AssemblyCollection;
                    }
                    else
                    {
                        ASSIds = null; //no selection reqest for assemblies
                    }

                    foreach (ObjectId ASSId in ASSIds)
                    {
                        // Opened for write through the transaction; a non-assembly id gives null
                        // and throws into the outer catch.
                        Assembly ASS = ASSId.GetObject(OpenMode.ForWrite) as Assembly;
                        try
                        {
                            oldname = ASS.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                ASS.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                // One count per assembly whose name changed.
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = ASS.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    ASS.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }

                        }
                        finally
                        {
                            if (ASS != null)
                            {
                                ASS.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps assemblies renamed before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Renames corridors and, if asked, their descriptions, reading ids from the civil
        /// document's CorridorCollection. It returns the number of names changed.
        /// </summary>
        public int FindAndReplaceCorridors(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceCorridors";
            int counter = 0;
            CorridorCollection CORRIds;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        // The collection is enumerated directly as ObjectIds in the loop below.
                        CORRIds = civildoc.CorridorCollection;
                    }
                    else
                    {
                        CORRIds = null; //no selection reqest for corridors
                    }

                    foreach (ObjectId CORRId in CORRIds)
                    {
                        // Opened for write through the transaction; a non-corridor id gives null
                        // and throws into the outer catch.
                        Corridor CORR = CORRId.GetObject(OpenMode.ForWrite) as Corridor;
                        try
                        {
                            oldname = CORR.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                CORR.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                // One count per corridor whose name changed.
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = CORR.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    CORR.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }

                        }
                        finally
                        {
                            if (CORR != null)
                            {
                                CORR.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps corridors renamed before any failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Works on the civil document's CorridorCollection, opening each entry as a Corridor and
        /// renaming its name and, if asked, its description, in the same way as
        /// FindAndReplaceCorridors. It returns the number of names changed.
        /// </summary>
        public int FindAndReplaceIntersections(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection, string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string newname;
            string newdesc;
            string oldname;
            string olddesc;
            string dummy = "FindAndReplaceSurfaces";
            int counter = 0;
            CorridorCollection INTSids;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        INTSids = civildoc.CorridorCollection;
                    }
                    else
                    {
                        INTSids = null; //no selection reqest for corridors
                    }

                    foreach (ObjectId INTSid in INTSids)
                    {
                        // Opened for write through the transaction; a non-corridor id gives null
                        // and throws into the outer catch.
                        Corridor INTScorr = INTSid.GetObject(OpenMode.ForWrite) as Corridor;
                        try
                        {
                            oldname = INTScorr.Name;
                            newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);

                            if (oldname != newname)  //don't bother if no changes
                            {
                                INTScorr.Name = newname;
                                ed.WriteMessage("\n" + dummy + "::Replaced" + oldname + " with " + newname);
                                counter++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = INTScorr.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    INTScorr.Description = newdesc;
                                    ed.WriteMessage("\n" + dummy + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }

                        }
                        finally
                        {
                            if (INTScorr != null)
                            {
                                INTScorr.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(dummy + "::Failed {0}", ex.Message);
                }

                // Commit after the catch keeps every rename made before a failure.
                transaction.Commit();
                RefreshAutocad();
            }
            return counter;
        }

        /// <summary>
        /// Builds the new text that every FindAndReplace method writes: first every occurrence of
        /// str_find is replaced, then prefix and suffix text may be added. The text is changed even
        /// when the find string is absent, so any object gets the prefix. Example: "MH-1" with find
        /// "MH", replace "SD" and prefix "X_" gives "X_SD-1", and a second run gives "X_X_SD-1".
        /// </summary>
        public string GetNewName(string oldname, string str_find, string str_replace, string addPrefix_text, string addSuffix_text, bool addPrefix, bool addSuffix)
        {
            string newname;
            // String.Replace is ordinal and case-sensitive and replaces every match, e.g.
            // "MH-1-MH" becomes "SD-1-SD". A null or empty str_find, or null oldname, throws, and
            // the caller's catch stops that method's loop.
            newname = oldname.Replace(str_find, str_replace);
            if (addprefix)
            {
                newname = addPrefix_text + newname;
            }
            if (addsuffix)
            {
                newname = newname + addSuffix_text;
            }
            return newname;
        }

        /// <summary>
        /// Called after each commit, and around the selection prompt, so changes made in the
        /// drawing are redrawn at once.
        /// </summary>
        public void RefreshAutocad()
        {
            // The flush is enabled before queuing, so the queued redraw is not held back.
            doc.TransactionManager.EnableGraphicsFlush(true);
            doc.TransactionManager.QueueForGraphicsFlush();
            // Forces the queued redraw to happen now rather than when AutoCAD next gets idle.
            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
        }

        /// <summary>
        /// Hides the form so the user can pick objects in the drawing, gathers the picked ids,
        /// shows the form again and returns the ids. It returns null, not an empty collection, when
        /// nothing was picked or the prompt was cancelled; the caller stores this in userSelection.
        /// </summary>
        public ObjectIdCollection GetUserSelection(string requesttext, FindReplaceUserControl form)
        {
            // Tag placed at the start of both editor messages from this method.
            string dummy = "GetUserSelection";
            // The form is hidden before prompting and shown again on both return paths.
            form.Hide();
            ObjectIdCollection testIds = new ObjectIdCollection();
            Autodesk.AutoCAD.EditorInput.PromptSelectionOptions options = new Autodesk.AutoCAD.EditorInput.PromptSelectionOptions();
            options.MessageForAdding = requesttext;
            // Allows sub-entity picks in the prompt; only each picked object's ObjectId is kept.
            options.AllowSubSelections = true;

            // Blocks until the user finishes or cancels the selection in the editor.
            PromptSelectionResult selectionRes = ed.GetSelection(options);


            // Any status other than OK, such as a cancel, leaves testIds empty and leads to the
            // null return below.
            if (selectionRes.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                foreach (Autodesk.AutoCAD.EditorInput.SelectedObject objSelected in selectionRes.Value)
                {
                    // Ids are added in the order the selection reports them, with no type
                    // filtering; each FindAndReplace method filters by type later.
                    testIds.Add(objSelected.ObjectId);
                }
            }
            RefreshAutocad();


            // An empty result is turned into null rather than returned as a zero-length
            // collection.
            if (testIds.Count > 0)
            {
                ed.WriteMessage(dummy + "::Selected " + testIds.Count.ToString() + " Objects");

                RefreshAutocad();
                form.Show();
                // The same collection is returned to the caller, which keeps it as the selection
                // for the next REPLACEALL run.
                return testIds;

            }
            else
            {
                ed.WriteMessage(dummy + "::Selection Failed or Null");
                RefreshAutocad();
                form.Show();
                // Callers that iterate the result must allow for null here, since foreach over
                // null throws.
                return null;
            }



        }


    }
}
