/*
 * Lets the user pick a TIN surface, enter a gradient, a variation percentage and a step distance,
 * and click a start point on the surface. It then asks the helper tools for candidate grade
 * directions on the surface triangle under that point, draws each one as a selectable transient
 * line, and prompts for a Line entity. While that prompt runs, a point monitor highlights
 * whichever candidate lies nearest the cursor. The candidates live in `_selTrans`, which the
 * monitor, the nearest-line lookup and the cleanup methods all share. They must be added before
 * the monitor is attached, and after the prompt they are erased and the transient manager is
 * disposed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Windows.Data;

namespace TordeLor.SurfaceGrader
{
    public class SurfaceGraderCommand : IDisposable
    {
        ObjectId _polyId = ObjectId.Null;
        /// <summary>
        /// Captured when the object is built; every add, update and erase goes through it, and
        /// `CreateGradeLine` disposes it at its end.
        /// </summary>
        TransientManager tm = TransientManager.CurrentTransientManager;
        List<Drawable> _drawables = new List<Drawable>();
        /// <summary>
        /// Candidate direction lines currently on screen; read on every cursor move during the pick
        /// and emptied by `ClearSelectableTransients`.
        /// </summary>
        List<Helpers.SelectableTransient> _selTrans = new List<Helpers.SelectableTransient>();

        /// <summary>
        /// Erases and disposes any transients still held, for example when `CreateGradeLine` threw
        /// before reaching its own cleanup.
        /// </summary>
        public void Dispose()
        {
            ClearTransientGraphics();
            ClearSelectableTransients();
        }


        public void CreateGradeLine()
        {
            //Create a ProgressMeter to show the progress of the operation

            Autodesk.AutoCAD.Runtime.ProgressMeter progressMeter = new();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // The same empty viewport collection is passed to every `AddTransient` call below.
            IntegerCollection dFlags = new IntegerCollection();

            //Set up default params
            double grade = 10;
            // Defaults stay in effect when the user presses Enter at a prompt.
            double variation = 20;
            double step = 1;

            //Select surface
            TinSurface surface = (TinSurface)C3Dprompts.PickSurface("PICKDEFAULT", false);

            if (surface == null)
            {
                ed.WriteMessage("\nNo surface selected");
                return;
            }

            //Get user inputs

            PromptDoubleOptions pdgrade = new($"\nEnter the desired gradient (, default: {grade}): ");
            // With `AllowNone`, Enter returns status None and keeps the default; only Cancel ends
            // the command.
            pdgrade.AllowNone = true;
            PromptDoubleResult rdgrade = doc.Editor.GetDouble(pdgrade);
            if (rdgrade.Status == PromptStatus.Cancel) { return; }
            if (rdgrade.Status == PromptStatus.OK)
            {
                // Both branches negate, so the stored grade is negative: typing 10 or accepting
                // the default both give -10.
                grade = rdgrade.Value * -1;//invert these because higher value means steeper
            }
            else
            {
                grade *= -1;
            }

            PromptDoubleOptions pdvariation = new($"\nEnter the grade variation percentage (, default: {variation}): ");
            pdvariation.AllowNone = true;
            PromptDoubleResult rdvariation = doc.Editor.GetDouble(pdvariation);
            if (rdvariation.Status == PromptStatus.Cancel) { return; }
            if (rdvariation.Status == PromptStatus.OK)
            {
                // Kept as the percentage entered and handed unchanged to
                // `CalculateTriangleGradeDirections`.
                variation = rdvariation.Value;
            }

            PromptDoubleOptions pdstep = new($"\nEnter the step distance (, default: {step}): ");
            pdstep.AllowNone = true;
            PromptDoubleResult rdstep = doc.Editor.GetDouble(pdstep);
            if (rdstep.Status == PromptStatus.Cancel) { return; }
            if (rdstep.Status == PromptStatus.OK)
            {
                step = rdstep.Value;
            }

            //Pick start point
            var cp1 = Tools.PromptUserPointOnSurface(surface);
            // A returned default point is taken as no pick, so a point exactly at the origin also
            // ends the command.
            if (cp1 == default) { return; }

            //Get triangle at startpoint 
            var triangle = Tools.GetSurfaceTriangleAtPoint(surface, cp1);

            //Calculate possible directions
            var possibleDirections = Tools.CalculateTriangleGradeDirections(triangle, grade, variation, cp1);

            //Exit if none found
            if (possibleDirections == null)
            {
                // Only a null result stops here; an empty collection would draw nothing and still
                // go on to the selection prompt.
                ed.WriteMessage("\nNo possible vectors found, try another grade or choose a new starting point");
                return;
            }

            //Draw transient lines

            foreach (var direction in possibleDirections)
            {
                // Each candidate runs from the start point along the direction vector, so its
                // length equals that vector's length.
                Line temp = new Line(cp1, cp1 + direction);
                Helpers.SelectableTransient selectableTransient = new Helpers.SelectableTransient(temp);

                _selTrans.Add(selectableTransient);

                // Also kept in `_selTrans` so the highlight logic can update it and the cleanup
                // can erase it later.
                tm.AddTransient(selectableTransient, TransientDrawingMode.DirectShortTerm, 128, dFlags);
            }


            // Clears only `_drawables`; the candidate lines stay visible for the pick.
            ClearTransientGraphics();
            try
            {
                // Attached only around `GetEntity` and detached in `finally`, so the handler never
                // outlives the prompt, even on an exception.
                ed.PointMonitor += Editor_PointMonitor;
                PromptSelectionOptions pso = new PromptSelectionOptions();
                var per = new PromptEntityOptions("\nSelect the leading direction: ");
                per.SetRejectMessage("\nInvalid entity. Please select a line.");
                // With exact match set, only entities of type Line itself are accepted, not
                // derived types.
                per.AddAllowedClass(typeof(Line), true);
                var result = ed.GetEntity(per);

                if (result.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK && result.StringResult != null)
                {
                    // Test cast to Line
                    using Transaction tr = db.TransactionManager.StartTransaction();
                    // Opened for read only; the transaction is disposed at the end of the block
                    // without a commit.
                    Line temp = (Line)tr.GetObject(result.ObjectId, OpenMode.ForRead);
                }
            }
            finally
            {
                ed.PointMonitor -= Editor_PointMonitor;
            }

            // Runs only when the prompt returns normally; afterwards a later `Dispose` finds both
            // lists empty.
            ClearTransientGraphics();
            ClearSelectableTransients();
            tm.Dispose();

        }

        /// <summary>
        /// Called on every cursor move during the entity prompt; it refreshes which candidate is
        /// highlighted.
        /// </summary>
        private void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            ClearTransientGraphics();

            try
            {
                Point3d curPt = e.Context.RawPoint;

                // Null comes back only when `_selTrans` is empty, and then no highlight update is
                // made.
                if (GetClosestLineAtPoint(curPt) != null)
                {
                    HighlightPolyline(_polyId, curPt);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are written to the command line instead of escaping the event handler.
                ed.WriteMessage("\nError: " + ex.Message);
            }
        }

        /// <summary>
        /// Scans all candidates and measures the distance to each segment, not its extension, so a
        /// cursor past an end is measured to that endpoint. On equal distances the earlier line
        /// wins, because the test is strict.
        /// </summary>
        private Line GetClosestLineAtPoint(Point3d point)
        {
            Line closestLine = null;
            double minDistance = double.MaxValue;

            // Iterate through the drawables to find the closest one
            foreach (Helpers.SelectableTransient selTrans in _selTrans)
            {
                // Every entry was built from a Line in `CreateGradeLine`.
                Line line = selTrans._ent as Line;
                double distance = line.GetClosestPointTo(point, false).DistanceTo(point);
                if (distance < minDistance)
                {
                    closestLine = line;
                    minDistance = distance;
                }
            }

            return closestLine;
        }

        private void ClearTransientGraphics()
        {
            // Clear all transient graphics
            if (_drawables.Count > 0)
            {
                foreach (Drawable drawable in _drawables)
                {
                    // Each item is erased and then disposed, and the list is emptied, so a repeat
                    // call does nothing.
                    tm.EraseTransient(drawable, new IntegerCollection());
                    drawable.Dispose();
                }
                _drawables.Clear();
            }
        }

        private void ClearSelectableTransients()
        {
            foreach (Helpers.SelectableTransient selTrans in _selTrans)
            {
                // Same erase-then-dispose order as `ClearTransientGraphics`, applied to the
                // candidate lines.
                tm.EraseTransient(selTrans, new IntegerCollection());
                selTrans.Dispose();
            }
            _selTrans.Clear();
        }

        private void HighlightPolyline(ObjectId polyId, Point3d curPt)
        {
            // Only the direction line nearest the cursor is highlighted, so a press on it marks it
            // clicked.
            Line closestLine = GetClosestLineAtPoint(curPt);
            foreach (Helpers.SelectableTransient selTrans in _selTrans)
            {
                // Sets the flag on exactly one line and clears it on all others; `UpdateTransient`
                // then redraws each one with its new state.
                selTrans._Highlighted = selTrans._ent == closestLine;
                tm.UpdateTransient(selTrans, new IntegerCollection());
            }
        }

    }
}
