/*
 * Totals the lengths or areas of a user's selection in the active drawing and reports them on the
 * command line. Each method prompts for a selection, opens every selected object read-only inside
 * one transaction, adds a figure only for objects whose exact runtime type it handles, and counts
 * the objects it used. The two methods share no state, and each starts its totals at zero on every
 * call. The final total is written to the clipboard as text so it can be pasted elsewhere.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace TordeLor
{
    /// <summary>
    /// Collection of measurement utilities for summing lengths and areas of CAD entities.
    /// These tools help users quickly measure and copy total lengths or areas of selected objects.
    /// </summary>
    internal class MeasureTools
    {
        /// <summary>
        /// Sums the lengths of selected CAD entities (lines, polylines, featurelines, alignments, 3D polylines).
        /// Displays both 2D and 3D lengths and copies the 2D total to clipboard.
        /// </summary>
        public void SumLengths()
        {
            // Both totals accumulate over the whole selection, and objects of unhandled types add
            // nothing to either.
            double lenght2d = 0;
            double lenght3d = 0;
            // totalSelection is the number of objects picked and count is the number actually
            // measured; together they form the "n of m" report at the end.
            int totalSelection = 0;
            int count = 0;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.AllowSubSelections = true;
            pso.MessageForAdding = "\nSelect objects to Sum Lengths .. Lines/Polys/3Dpolys/Featurelines/Alignments (invalid objects will be filtered)";

            PromptSelectionResult psr = ed.GetSelection(pso);
            // Any status other than OK, such as a cancelled prompt, ends the method with no report
            // and no clipboard change.
            if (psr.Status == PromptStatus.OK == true)
            {
                ObjectId[] selobjIDs = psr.Value.GetObjectIds();
                totalSelection = psr.Value.Count;

                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId obj in selobjIDs)
                    {
                        // Each object has its own try block, so an object that fails to open or
                        // measure is reported and skipped while the rest are still summed.
                        try
                        {
                            Entity entobj = (Entity)t.GetObject(obj, OpenMode.ForRead);

                            // Comparing exact runtime types means other curve kinds, such as arcs
                            // or 2D polylines, fail every check and are neither measured nor
                            // counted.
                            if (entobj.GetType() == typeof(Line))
                            {
                                Line l = (Line)t.GetObject(obj, OpenMode.ForRead);
                                // The 2D length ignores the Z part of the delta: a line from
                                // (0,0,0) to (3,4,12) adds 5 here and 13 to the 3D total.
                                lenght2d += Math.Sqrt(l.Delta.X * l.Delta.X + l.Delta.Y * l.Delta.Y);
                                // For a straight line the start-to-end distance is its true 3D
                                // length, while its XY extent is what feeds the 2D total.
                                lenght3d += l.StartPoint.DistanceTo(l.EndPoint);
                                count += 1;
                            }
                            if (entobj.GetType() == typeof(Polyline))
                            {
                                Polyline l = (Polyline)t.GetObject(obj, OpenMode.ForRead);
                                // A lightweight polyline's Length goes into both totals alike, so
                                // no separate horizontal length is worked out for it.
                                lenght2d += l.Length;
                                lenght3d += l.Length;
                                count += 1;
                            }
                            if (entobj.GetType() == typeof(Polyline3d))
                            {
                                Polyline3d l = (Polyline3d)t.GetObject(obj, OpenMode.ForRead);
                                // The projected curve is a new object outside the database, so the
                                // using block disposes it once its length has been read.
                                using (Curve flat = l.GetOrthoProjectedCurve(new Autodesk.AutoCAD.Geometry.Plane()))
                                {
                                    // The distance at the end parameter is the full length of the
                                    // projected curve.
                                    lenght2d += flat.GetDistanceAtParameter(flat.EndParam);
                                }
                                // The 3D length of a 3D polyline comes from C3Dcalc, while its
                                // projection onto the XY plane supplies the 2D total.
                                lenght3d += C3Dcalc.Get3DPolylineLength(l);
                                count += 1;
                            }
                            if (entobj.GetType() == typeof(FeatureLine))
                            {
                                FeatureLine l = (FeatureLine)t.GetObject(obj, OpenMode.ForRead);
                                lenght2d += l.Length2D;
                                lenght3d += l.Length3D;

                                count += 1;
                            }
                            if (entobj.GetType() == typeof(Alignment))
                            {
                                Alignment l = (Alignment)t.GetObject(obj, OpenMode.ForRead);
                                // An alignment adds the same Length to both totals.
                                lenght2d += l.Length;
                                lenght3d += l.Length;
                                count += 1;
                            }
                        }
                        catch (System.Exception e)
                        {
                            ed.WriteMessage("\nError Prossing Length of a object : " + e.Message);
                        }
                    }
                    // The summary is written even when count is zero, in which case both totals
                    // print and copy as 0.
                    ed.WriteMessage("\n" + count.ToString() + " of " + totalSelection.ToString() + " where valid objects");
                    ed.WriteMessage("\nTotal 3D Length = " + lenght3d.ToString() + "");
                    ed.WriteMessage("\nTotal 2D Length = " + lenght2d.ToString() + " copied to clipboard...");

                    // Only the 2D total goes to the clipboard, formatted by double.ToString with
                    // the current culture, so the decimal separator follows the user's settings.
                    System.Windows.Clipboard.SetText(lenght2d.ToString());
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Sums the areas of selected CAD entities (closed polylines, closed 3D polylines, hatches, closed feature lines).
        /// Filters out invalid objects (non-closed polylines) and copies total area to clipboard.
        /// </summary>
        public void SumAreas()
        {
            // The area total collects only the objects accepted below, so unclosed curves leave it
            // unchanged.
            double area = 0;
            int totalSelection = 0;
            int count = 0;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.AllowSubSelections = true;
            pso.MessageForAdding = "Select Objects to sum areas .. Polylines/Hatches/FeaturesLines (Unclosed or invalid objects will be filtered)";

            PromptSelectionResult psr = ed.GetSelection(pso);
            // A status other than OK ends the method without a report or a clipboard change.
            if (psr.Status == PromptStatus.OK == true)
            {
                ObjectId[] selobjIDs = psr.Value.GetObjectIds();
                totalSelection = psr.Value.Count;
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId obj in selobjIDs)
                    {
                        // A failure on one object is written to the command line, and the loop
                        // continues with the next one.
                        try
                        {
                            Entity entobj = (Entity)t.GetObject(obj, OpenMode.ForRead);

                            if (entobj.GetType() == typeof(Polyline))
                            {
                                Polyline l = (Polyline)t.GetObject(obj, OpenMode.ForRead);
                                // Open polylines are skipped without a message and without being
                                // counted, and only closed ones add their Area.
                                if (l.Closed)
                                {
                                    area += l.Area;
                                    count += 1;
                                }
                            }
                            if (entobj.GetType() == typeof(Polyline3d))
                            {
                                Polyline3d l = (Polyline3d)t.GetObject(obj, OpenMode.ForRead);
                                if (l.Closed)
                                {
                                    area += l.Area;
                                    count += 1;
                                }
                            }
                            if (entobj.GetType() == typeof(FeatureLine))
                            {
                                FeatureLine l = (FeatureLine)t.GetObject(obj, OpenMode.ForRead);
                                if (l.Closed)
                                {
                                    area += l.Area;
                                    count += 1;
                                }
                            }
                            // Hatches are added and counted without any closed test.
                            if (entobj.GetType() == typeof(Hatch))
                            {
                                Hatch l = (Hatch)t.GetObject(obj, OpenMode.ForRead);

                                area += l.Area;
                                count += 1;
                            }
                        }
                        catch (System.Exception e)
                        {
                            ed.WriteMessage("\nError Prossing Area of a object : " + e.Message);
                        }
                    }
                    // With five objects selected, of which three are closed polylines, this
                    // reports "3 of 5".
                    ed.WriteMessage("\n" + count.ToString() + " of " + totalSelection.ToString() + " where valid objects");
                    ed.WriteMessage("\nTotal 2D area = " + area.ToString() + " copied to clipboard...");

                    // The clipboard text uses the same culture-dependent formatting as the message
                    // above.
                    System.Windows.Clipboard.SetText(area.ToString());
                    t.Commit();
                }
            }
        }
    }
}
