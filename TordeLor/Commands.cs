/*
 * Registers the plugin's AutoCAD commands under the CYVOTOR group and routes each one to a method
 * on a helper object. Every handler creates a new tool instance and makes a single call, so the
 * flag on the attribute and the called method decide all of the command's behaviour. Commands that
 * open palettes still keep state across runs, because the tool classes hold their palette sets in
 * static fields rather than on the instance. Handlers pass no arguments except the surface display
 * component and the shrinkwrap settings, and leave prompts, selection and transactions to the
 * called methods.
 */
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Gis.Map;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Publishing;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Windows.Data;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.LayerManager;

using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DataShortcuts;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using GraphicsInterface = Autodesk.AutoCAD.GraphicsInterface;
using Window = Autodesk.AutoCAD.Windows.Window;
using DaldaVel;

namespace TordeLor
{
    /// <summary>
    /// Entry points for every CYVOTOR command. Each handler builds a fresh tool object and hands off,
    /// so no state carries over between commands through this class.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// In each attribute the first string is the command group and the second is the global
        /// name typed at the command line, so the method name is not what users type.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHEXPORTSECTIONS", CommandFlags.Modal)]
        public void CYVOTOR_BATCHEXPORTSECTIONS()
        {
            ExportTools ex = new ExportTools();
            ex.BatchExportSections();
        }

        /// <summary>
        /// Modal means the command runs in the active document's context and cannot start while
        /// another command is running.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_FINALEXPORTER", CommandFlags.Modal)]
        public void CYVOTOR_FINALEXPORTER()
        {
            ExportTools ex = new ExportTools();
            ex.FinalExporter();
        }

        /// <summary>
        /// Session flag makes this run in the application context rather than a single document,
        /// which layout export across drawings needs; document locking is left to the called code.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_EXPORTLAYOUTS", CommandFlags.Session)]
        public void CYVOTOR_EXPORTLAYOUTS()
        {
            ExportTools ex = new ExportTools();
            ex.ExportLayouts();
        }

        /// <summary>
        /// UsePickSet lets the command use objects the user selected before starting it, instead of
        /// always prompting for a new selection.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_SUMLENGTHS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SUMLENGTHS()
        {
            MeasureTools MT = new MeasureTools();
            MT.SumLengths();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SUMAREAS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SUMAREAS()
        {
            MeasureTools MT = new MeasureTools();
            MT.SumAreas();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_PIPESWAPPARTMULTIPLE", CommandFlags.UsePickSet)]
        public void CYVOTOR_PIPESWAPPARTMULTIPLE()
        {
            PipeTools PT = new PipeTools();
            PT.SwapMultiplePipeParts();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_ADDASSEMBLYTITLES", CommandFlags.Modal)]
        public void CYVOTOR_ADDASSEMBLYTITLES()
        {
            CorridorTools CT = new CorridorTools();
            // Objects whose layer starts with the title layer name are deleted before new title
            // text with a name field is placed for each assembly, so running the command again
            // replaces the titles instead of stacking duplicates; with no assemblies it returns
            // before touching the layer.
            CT.AddAssemblyTitles();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHCREATECORRIDORS", CommandFlags.Modal)]
        public void CYVOTOR_BATCHCREATECORRIDORS()
        {
            CorridorTools CT = new CorridorTools();
            // The palette reference is static in CorridorTools, so this instance is discarded but
            // the palette is not: a second run finds the open palette and disposes it, and a third
            // run builds a new one.
            CT.BatchCreateCorridors();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_ADDSPEEDZONESTOALIGNMENT", CommandFlags.UsePickSet)]
        public void CYVOTOR_ADDSPEEDZONESTOALIGNMENT()
        {
            AlignmentTools AT = new AlignmentTools();
            AT.ImportAlignmentSpeedZones();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_CONVERTPOLYLINETOALIGNMENT", CommandFlags.UsePickSet)]
        public void CYVOTOR_CONVERTPOLYLINETOALIGNMENT()
        {
            AlignmentTools AT = new AlignmentTools();
            AT.Convert3DPolylineToAlignment();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_ALIGNMENTRELATIONSHIP", CommandFlags.UsePickSet)]
        public void CYVOTOR_ALIGNMENTRELATIONSHIP()
        {
            AlignmentTools AT = new AlignmentTools();
            AT.AlignmentHorizontalRelationship();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHADDSURFACEPROFILES", CommandFlags.Modal)]
        public void CYVOTOR_BATCHADDSURFACEPROFILES()
        {
            AlignmentTools AT = new AlignmentTools();
            AT.BatchAddSurfaceProfiles();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFACESTYLERGREYS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFACESTYLERGREYS()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.SurfaceAnalysisStyler();
        }

        /// <summary>
        /// The grader lives in its own namespace, so the class is fully qualified here.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_SURFACEGRADER", CommandFlags.Modal)]
        public void CYVOTOR_SURFACEGRADER()
        {
            TordeLor.SurfaceGrader.SurfaceGraderCommand ST = new TordeLor.SurfaceGrader.SurfaceGraderCommand();
            ST.CreateGradeLine();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHEXPORTSURFACES", CommandFlags.Modal)]
        public void CYVOTOR_BATCHEXPORTSURFACES()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.BatchExportSurfaces();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_CALCULATESTAGESTORAGE", CommandFlags.Modal)]
        public void CYVOTOR_CALCULATESTAGESTORAGE()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.CalculateStageStorage();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_STRINGEXTRACTOR", CommandFlags.Modal)]
        public void CYVOTOR_STRINGEXTRACTOR()
        {
            StringExtractor S = new StringExtractor();
            S.ExtractGradeSegments();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SWTICHVOLUMESURFACES", CommandFlags.UsePickSet)]
        public void CYVOTOR_SWTICHVOLUMESURFACES()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.SwitchVolumeSurfaces();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_DETECTBASIN", CommandFlags.UsePickSet)]
        public void CYVOTOR_DETECTBASIN()
        {
            SurfaceTools S = new SurfaceTools();
            S.DetectBasin();
        }

        /// <summary>
        /// The flag and tolerance passed here are fixed for this command; other callers of
        /// ShrinkwrapFaces can pass different values.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_SURFSHRINKFACES", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFSHRINKFACES()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.ShrinkwrapFaces(false, 0.001);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFMATCHANALYSIS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFMATCHANALYSIS()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.SurfaceAnalysisMatcher();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHCREATEVOLUMESURFACES", CommandFlags.Modal)]
        public void CYVOTOR_BATCHCREATEVOLUMESURFACES()
        {
            SurfaceTools ST = new SurfaceTools();
            ST.BatchCreateVolumeSurfaces();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFSTATS", CommandFlags.Modal)]
        public void CYVOTOR_SURFSTATS()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStats();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFACEPANEL", CommandFlags.Modal)]
        public void CYVOTOR_SURFACEPANEL()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfacePanel();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFREGIONBOUNDARY", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFREGIONBOUNDARY()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceSlopeZone();
        }

        /// <summary>
        /// All SURFTOGGLE commands share one toggler and differ only in which surface display
        /// component they pass.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_TRIS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_TRIS()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.Triangles);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_CONTSMAJ", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_CONTSMAJ()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.MajorContour);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_CONTSMIN", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_CONTSMIN()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.MinorContour);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_BORDER", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_BORDER()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.Border);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_SLOPES", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_SLOPES()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.Slopes);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_ELEVATIONS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_ELEVATIONS()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.Elevations);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_CONTSUSER", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_CONTSUSER()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.UserContours);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_POINTS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_POINTS()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.Points);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SURFTOGGLE_SLOPEARROWS", CommandFlags.UsePickSet)]
        public void CYVOTOR_SURFTOGGLE_SLOPEARROWS()
        {
            SurfaceTools S = new SurfaceTools();
            S.SurfaceStyleToggler(SurfaceDisplayStyleType.SlopeArrows);
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_WBLOCKXREFCLEAN", CommandFlags.Modal)]
        public void CYVOTOR_WBLOCKXREFCLEAN()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Asks for a unit override first and then shows a file dialog; Escape at the keyword
            // prompt or cancelling the dialog ends the command before any file is processed, and a
            // failed file only counts as an error without stopping the batch.
            DMT.WblockXrefClean();
        }

        /// <summary>
        /// The registered command name and the method name differ, so searching for the command
        /// string finds this handler, not a matching method name.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_RESETSCALES", CommandFlags.Modal)]
        public void CYVOTOR_RESETSCALESACAD()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Called without an argument, so the Imperial or Metric scale list is chosen by
            // Tools.DrawingImperialCheck, not by the insertion-unit check that ResetScalesACAD
            // passes in; the scales themselves come from CYVOTOR_Settings.xml in a Resources
            // folder beside the assembly.
            DMT.ResetScales();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHCREATEALIGNMENTS", CommandFlags.Modal)]
        public void CYVOTOR_BATCHCREATEALIGNMENTS()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Reuses the static palette while it exists and is not disposed, and only ever sets it
            // visible, so repeating this command shows the palette again rather than hiding it.
            DMT.BatchCreateAlignments();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_THEMEMANAGER", CommandFlags.Modal)]
        public void CYVOTOR_THEMEMANAGER()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // After the entitlement check, a visible palette is hidden, while a hidden one is
            // replaced by a newly built palette, so reopening starts with fresh contents.
            DMT.ThemeManager();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_FINDREPLACEOBJECTS", CommandFlags.Modal)]
        public void CYVOTOR_FINDREPLACEOBJECTS()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // ShowDialog is modal, so the command does not return until the find and replace
            // window closes.
            DMT.FindReplaceObjects();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_CONVERTCIVILTABLE", CommandFlags.UsePickSet)]
        public void CYVOTOR_CONVERTCIVILTABLE()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Builds a new AutoCAD table beside the picked legend table and leaves the original in
            // place; for a legend spanning X 100 to 160 the width is 60, so the new table is
            // positioned at X 220, level with the legend's top edge. The row strings are also put
            // on the clipboard.
            DMT.ConvertCivilTable();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_FIXDRAWINGSETTINGS", CommandFlags.UsePickSet)]
        public void CYVOTOR_FIXDRAWINGSETTINGS()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Only sets the Civil 3D transformation grid scale factor to 1.001; the called method
            // does not read the pick set this flag allows.
            DMT.FixDrawingSettings();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_LINECONNECTOR", CommandFlags.UsePickSet)]
        public void CYVOTOR_LINECONNECTOR()
        {
            GeometryTools GT = new GeometryTools();
            GT.lineConnector();
        }

        /// <summary>
        /// Registered with an empty body, so typing the command runs and does nothing.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_BATCHREPLACESHEETSETPATHS", CommandFlags.Modal)]
        public void CYVOTOR_BATCHREPLACESHEETSETPATHS()
        {
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_GEOSTICKS", CommandFlags.Modal)]
        public void CYVOTOR_GEOSTICKS()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Like batch alignments, the palette is created once and shown again on later runs
            // unless it has been disposed.
            DMT.GeoSticks();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_DWGSTANDARDIZER", CommandFlags.Modal)]
        public void CYVOTOR_DWGSTANDARDIZER()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Unlike the theme manager, later runs hide and show the same palette instance instead
            // of rebuilding it, so whatever it holds is kept while it is hidden.
            DMT.DrawingStandardizer();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_AIRENAMER", CommandFlags.Modal)]
        public void CYVOTOR_AIRENAMER()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // Same entitlement gate and show or hide toggle as the drawing standardizer, using one
            // static palette until it is disposed.
            DMT.AIRenamer();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_TOGGLEREBUILDS", CommandFlags.Modal)]
        public void CYVOTOR_TOGGLEREBUILDS()
        {
            DrawingManagementTools DMT = new DrawingManagementTools();
            // The direction is set by a flag stored in the drawing, not by the objects' current
            // settings: the first run saves each editable surface's and corridor's setting and
            // turns rebuild off, and the next run restores them. A surface saved with AutoRebuild
            // true comes back true, and one saved false stays false.
            DMT.ToggleRebuildStates();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_MAPIINSERT", CommandFlags.Modal)]
        public void CYVOTOR_MAPIINSERT()
        {
            RasterTools RT = new RasterTools();
            RT.ImportGeoreferencedImage();
        }

    }
}
