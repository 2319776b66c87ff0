// Stand-in for the CAD host's own Civil command that adds a surface legend table (AECCADDSURFACELEGENDTABLE). It
// reads its prompts from the editor like any command (the surface or Last, the table type, the behaviour, the top
// left corner) and places a legend table whose rows it works out from the surface's elevation analysis ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>Stand-in only: the host command, which the command registry registers when it starts.</summary>
    internal static class SurfaceLegendTableCommand
    {
        internal static bool Register()
        {
            CommandRegistry.RegisterHostCommand("AECCADDSURFACELEGENDTABLE", Run);
            return true;
        }

        private static void Run(Document doc)
        {
            Editor ed = doc.Editor;
            var peo = new PromptEntityOptions("\nSelect a surface or [Last]: ");
            peo.AppendKeywordsToMessage = false;
            peo.Keywords.Add("Last");
            peo.SetRejectMessage("\nThe object is not a surface.");
            peo.AddAllowedClass(typeof(Surface), false);
            var pick = ed.GetEntity(peo);
            ObjectId surfaceId = pick.ObjectId;
            if (pick.Status == PromptStatus.Keyword) surfaceId = ed.SelectLast().Value?.GetObjectIds()[0] ?? ObjectId.Null;
            else if (pick.Status != PromptStatus.OK) return;
            if (!(surfaceId.Target is Surface surface)) throw new ArgumentException("The last object is not a surface");

            if (ed.GetKeywords(new PromptKeywordOptions("\nEnter table type") { Keywords = { "Elevations" } }).Status != PromptStatus.OK) return;
            if (ed.GetKeywords(new PromptKeywordOptions("\nBehavior") { Keywords = { "Dynamic", "Static" } }).Status != PromptStatus.OK) return;
            var corner = ed.GetPoint("\nSelect upper left corner: ");
            if (corner.Status != PromptStatus.OK) return;

            var table = new LegendTable { location = corner.Value };
            table.styleId = CivilDocument.GetCivilDocument(doc.Database).Styles.TableStyles.SurfaceElevationTableStyles.FirstOrDefault();
            var bands = surface.Analysis.GetElevationData();
            for (int i = 0; i < bands.Length; i++)
            {
                var (area, volume) = Band(surface.Mesh(), bands[i].MinimumElevation, bands[i].MaximumElevation);
                table.rows.Add(new[] { i + 1, bands[i].MinimumElevation, bands[i].MaximumElevation, area, volume }
                    .Select(v => v.ToString("0.###", CultureInfo.CurrentCulture)).ToList());
            }
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                ((BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(table);
                tr.AddNewlyCreatedDBObject(table, true);
                tr.Commit();
            }
        }

        /// <summary>The plan area of the part of the surface within a range of elevations, and the volume of the slab
        /// from the range's lower level up to the surface, no higher than its upper level.</summary>
        private static (double area, double volume) Band(TinMesh m, double low, double high)
        {
            double area = 0, volume = 0;
            for (int t = 0; t < m.TriangleCount; t++)
            {
                var triangle = new List<Point3d> { m.Corner(t, 0), m.Corner(t, 1), m.Corner(t, 2) };
                var (a, moment) = AreaAndMoment(Clip(Clip(triangle, low, true), high, false));
                area += a;
                volume += moment - low * a + (high - low) * AreaAndMoment(Clip(triangle, high, true)).area;
            }
            return (area, volume);
        }

        /// <summary>The part of a plane polygon above (or below) a level.</summary>
        private static List<Point3d> Clip(List<Point3d> polygon, double level, bool above)
        {
            var result = new List<Point3d>();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3d p = polygon[i], q = polygon[(i + 1) % polygon.Count];
                bool pIn = above ? p.Z >= level : p.Z <= level, qIn = above ? q.Z >= level : q.Z <= level;
                if (pIn) result.Add(p);
                if (pIn != qIn) result.Add(p + (q - p) * ((level - p.Z) / (q.Z - p.Z)));
            }
            return result;
        }

        /// <summary>The plan area of a plane polygon and the integral of its elevation over that area.</summary>
        private static (double area, double moment) AreaAndMoment(List<Point3d> polygon)
        {
            double area = 0, moment = 0;
            for (int i = 1; i + 1 < polygon.Count; i++)
            {
                Point3d a = polygon[0], b = polygon[i], c = polygon[i + 1];
                double part = Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y)) / 2;
                area += part;
                moment += part * (a.Z + b.Z + c.Z) / 3;
            }
            return (area, moment);
        }
    }
}
