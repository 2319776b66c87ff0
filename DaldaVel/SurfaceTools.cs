using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using DaldaVel.CalcStageStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using TordeLor.SurfaceStats;
using TordeLor.SurfacePanel;
using DaldaVel.BatchVolumesSurfaces;
using LanleLin;
using TordeLor;
using CYVOTORRoadwayDesigner.CogoPoints;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace DaldaVel
{
    class SurfaceTools : Tools
    {
        private static PaletteSetWithCloseEvent? CalculateStageStoragePallete;
        private static PaletteSetWithCloseEvent? BatchCreateVolumeSurfacePalette;
        private static PaletteSetWithCloseEvent? SurfaceStatsPalette;
        private static PaletteSetWithCloseEvent? SurfacePanelPalette;

        public void AnalysisSaver()
        {

        }


        /// <summary>
        /// Writes one SlopeAnalysisBand element per slope band of the surface, under a single
        /// SlopeAnalysisBands root, and overwrites any existing file at xmlFileName.
        /// </summary>
        public void WriteSlopeAnalysisBandsToXml(ObjectId surfaceID, string xmlFileName)
        {
            // Get the current document and database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                // The "as" cast yields null for any object that is not a Surface, so a wrong id
                // and a wrong object type both end in the exception below.
                Surface surface = transaction.GetObject(surfaceID, OpenMode.ForRead) as Surface;
                if (surface == null)
                {
                    throw new System.Exception($"Surface '{surfaceID}' not found.");
                }

                // An empty band array still produces a file, holding only the root element.
                SurfaceAnalysisSlopeData[] slopeAnalysisBands = surface.Analysis.GetSlopeData() as SurfaceAnalysisSlopeData[];

                // Create XML document
                System.Xml.XmlDocument xmlDoc = new XmlDocument();

                // Create root element
                System.Xml.XmlElement root = xmlDoc.CreateElement("SlopeAnalysisBands");
                xmlDoc.AppendChild(root);

                // Create XML elements for each slope analysis band
                foreach (SurfaceAnalysisSlopeData band in slopeAnalysisBands)
                {
                    System.Xml.XmlElement bandElement = xmlDoc.CreateElement("SlopeAnalysisBand");

                    // Set attributes for each band
                    bandElement.SetAttribute("MinimumSlope", band.MinimumSlope.ToString());
                    bandElement.SetAttribute("MaximumSlope", band.MaximumSlope.ToString());
                    bandElement.SetAttribute("Color", band.Scheme.ColorName);

                    // Append band element to root
                    root.AppendChild(bandElement);
                }

                // Save the XML document to a file
                xmlDoc.Save(xmlFileName);

                // Nothing is modified here; the commit only ends the read transaction.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes each surface of the drawing to a drawing of its own, named after the surface, in the folder
        /// the user types.
        /// </summary>
        public void BatchExportSurfaces()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = doc.Editor;

            ObjectIdCollection surfaceIds = CivilApplication.ActiveDocument.GetSurfaceIds();
            if (surfaceIds.Count == 0)
            {
                editor.WriteMessage("\nThere are no surfaces in this drawing");
                return;
            }

            PromptStringOptions pso = new PromptStringOptions("\nEnter the folder to export the surfaces to");
            pso.AllowSpaces = true;
            PromptResult folderResult = editor.GetString(pso);
            if (folderResult.Status != PromptStatus.OK || folderResult.StringResult == "")
            {
                return;
            }
            Directory.CreateDirectory(folderResult.StringResult);

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in surfaceIds)
                {
                    Surface surface = (Surface)transaction.GetObject(id, OpenMode.ForRead);
                    string fileName = Path.Combine(folderResult.StringResult, surface.Name + ".dwg");
                    using (Database surfaceDatabase = database.Wblock(new ObjectIdCollection(new[] { id }), Point3d.Origin))
                    {
                        surfaceDatabase.SaveAs(fileName, DwgVersion.Current);
                    }
                    editor.WriteMessage("\nExported {0}", fileName);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Walks outward from the picked point in fixed steps along several bearings to estimate a
        /// basin rim elevation, then extracts contours at the average of those rim elevations.
        /// </summary>
        public void DetectBasin()
        {
            if (!CheckEntitlements()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Prompt for a location inside a possible basin
            PromptPointResult ppr = ed.GetPoint("\nPick a point inside a possible basin to analyze");
            // Cancelling the point prompt ends the command before any other prompt appears.
            if (ppr.Status != PromptStatus.OK) return;

            Point3d basinLocation = ppr.Value;

            // Prompt for detect basin elevation scan distance
            double maxScanDistance = 500; //meters

            // The 500 default is kept when the distance prompt is cancelled or left empty.
            PromptDoubleResult pdr = ed.GetDistance("\nSpecify max search distance for basin elevation scanning");
            if (pdr.Status == PromptStatus.OK)
            {
                maxScanDistance = pdr.Value;
            }

            //prompt to select Surface to analyze
            Surface targetSurface = C3Dprompts.PickSurface("Select a Surface to analyze");
            if (targetSurface == null) return;


            // Calculate lowest point in the surface around the basinLocation
            List<double> lowestElevationsAroundClickPoint = new List<double>(); // Store the lowest elevation in each direction;

            //spiral search across surface from click point to determine basin elevation
            double spiralSearchPointDistance = 10.0; //distance between points in the spiral search

            // The loop runs while direction <= 360, so bearings 0, 30, ..., 360 give 13 walks; 0
            // and 360 follow the same line, so that bearing is counted twice in the average.
            double direction = 0.0;


            //searching outward in 30 degree increments
            while (direction <= 360.0)
            {
                double currentDistance = 0.0; //initialize current spiral distance
                Point3d startingLocation = basinLocation; //set initial testing location

                // Each step moves 10 units, so a 500 scan distance allows at most 50 steps per
                // bearing.
                while (currentDistance < maxScanDistance)
                {
                    // Calculate new spiral point based on direction, distance and spiralSearchPointDistance
                    Point3d spiralPoint = new Point3d(
                            startingLocation.X + spiralSearchPointDistance * Math.Sin(direction * Math.PI / 180),
                            startingLocation.Y + spiralSearchPointDistance * Math.Cos(direction * Math.PI / 180),
                            0.0);

                    // Calculate the elevation at the starting location and the new spiral point on the surface
                    double elevationStart = targetSurface.FindElevationAtXY(startingLocation.X, startingLocation.Y);
                    // Sin is applied to X and Cos to Y, so the bearing is measured clockwise from
                    // the +Y axis; for example, 90 degrees steps along +X.
                    double elevationEnd = targetSurface.FindElevationAtXY(spiralPoint.X, spiralPoint.Y);

                    // Check if the new spiral point has a lower elevation than the starting location
                    if (elevationEnd < elevationStart)
                    {
                        // Store the lowest elevation in the current direction and break out of the spiral search
                        lowestElevationsAroundClickPoint.Add(elevationStart);
                        // The elevation is recorded only when the ground starts to fall. A bearing
                        // that keeps rising until maxScanDistance adds nothing to the list.
                        break;
                    }
                    else
                    {
                        // Update the starting location for the next iteration
                        startingLocation = spiralPoint;

                        // Increment the distance walked
                        currentDistance += spiralSearchPointDistance;
                    }
                }

                // Increment the direction by 30 degrees for the next iteration
                direction += 30.0;
            }

            // Calculate the average elevation of the lowestElevationsAroundClickPoint
            if (lowestElevationsAroundClickPoint.Count == 0) return;
            double averageElevation = lowestElevationsAroundClickPoint.Average();

            // The command returns before Average() if no bearing found a descent, so an
            // empty list never reaches this point.
            Transaction transaction = db.TransactionManager.StartTransaction();
            using(transaction)
            {
                // The exact type comparison excludes subclasses, so only a plain TinSurface enters
                // this branch.
                if(targetSurface.GetType() == typeof(TinSurface))
                {
                    TinSurface tinSurface= transaction.GetObject(targetSurface.ObjectId, OpenMode.ForRead) as TinSurface;
                    ObjectIdCollection extractedContours = tinSurface.ExtractContoursAt(averageElevation);

                    bool contoursMerged = false;

                    while (!contoursMerged)
                    { 
                        List<Polyline> epicContours = new List<Polyline>();

                        foreach(ObjectId contourID in extractedContours)
                        {

                        }

                        contoursMerged = true;
                    }
                }

                transaction.Commit();
            }
        }



        /// <summary>
        /// Toggles the stage-storage palette. It creates the palette on first use, hides and
        /// disposes it when visible, and builds a fresh instance when hidden.
        /// </summary>
        public void CalculateStageStorage()
        {
            if (CalculateStageStoragePallete == null)
            {
                CalcStageStoragePalleteSet newPalleteset = new CalcStageStoragePalleteSet
                {
                    Size = new System.Drawing.Size(1200, 800),
                    Name = "Calculate Stage Storage Basin"
                };
                newPalleteset.Visible = true;
                CalculateStageStoragePallete = newPalleteset;
            }
            else
            {
                if (CalculateStageStoragePallete.Visible)
                {
                    CalculateStageStoragePallete.Visible = false;
                    // After Dispose the static field is cleared, so the next call takes the null
                    // branch and builds a fresh palette.
                    CalculateStageStoragePallete.Dispose();
                    CalculateStageStoragePallete = null;
                }
                else
                {
                    CalcStageStoragePalleteSet newPalleteset = new CalcStageStoragePalleteSet
                    {
                        Size = new System.Drawing.Size(1200, 800),
                        Name = "Calculate Stage Storage Basin"
                    };
                    newPalleteset.Visible = true;
                    CalculateStageStoragePallete = newPalleteset;

                    CalculateStageStoragePallete.Visible = true;
                }
            }
        }

        /// <summary>
        /// Uses the same show, dispose and rebuild toggle as CalculateStageStorage, for the batch
        /// volume surface palette.
        /// </summary>
        public void BatchCreateVolumeSurfaces()
        {
            if (BatchCreateVolumeSurfacePalette == null)
            {
                BatchVolumesSurfacesPaletteSet newPalleteset = new BatchVolumesSurfacesPaletteSet
                {
                    Size = new System.Drawing.Size(1200, 450),
                    Name = "Batch Create Volume Surfaces"
                };
                newPalleteset.Visible = true;
                BatchCreateVolumeSurfacePalette = newPalleteset;
            }
            else
            {
                if (BatchCreateVolumeSurfacePalette.Visible)
                {
                    BatchCreateVolumeSurfacePalette.Visible = false;
                    BatchCreateVolumeSurfacePalette.Dispose();
                    BatchCreateVolumeSurfacePalette = null;
                }
                else
                {
                    BatchVolumesSurfacesPaletteSet newPalleteset = new BatchVolumesSurfacesPaletteSet
                    {
                        Size = new System.Drawing.Size(1200, 450),
                        Name = "Batch Create Volume Surfaces"
                    };
                    newPalleteset.Visible = true;
                    BatchCreateVolumeSurfacePalette = newPalleteset;

                    BatchCreateVolumeSurfacePalette.Visible = true;
                }
            }
        }

        /// <summary>
        /// Flips one display component of every selected TIN or TIN volume surface's style, turning
        /// on or off the plan and model visibility together.
        /// </summary>
        public void SurfaceStyleToggler(SurfaceDisplayStyleType displayType)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;

            // prompt to select any objects, filter non surfaces
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect objects, non-surface objects will be filtered";
            PromptSelectionResult promptResult = editor.GetSelection(pso);

            if (promptResult.Status == PromptStatus.OK)
            {
                // The selection can contain anything; the exact type test below skips everything
                // except TinSurface and TinVolumeSurface.
                ObjectId[] surfaceIds = promptResult.Value.GetObjectIds() as ObjectId[];

                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // Surfaces often share a style. Without this list, a second surface with the
                    // same style would flip it back and undo the toggle.
                    List<ObjectId> surfaceStyleIdsCompleted = new List<ObjectId>();

                    // get surface from ID
                    foreach (ObjectId id in surfaceIds)
                    {
                        Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);

                        if (entity.GetType() == typeof(TinSurface) || entity.GetType() == typeof(TinVolumeSurface))
                        {
                            Autodesk.Civil.DatabaseServices.Entity surface = (Autodesk.Civil.DatabaseServices.Entity)transaction.GetObject(id, OpenMode.ForRead);
                            // check which display style is currently being used
                            ObjectId surfaceStyleId = surface.StyleId;
                            // The style is opened for write before the completed check, so an
                            // already handled style is opened again but left unchanged.
                            SurfaceStyle surfaceStyle = (SurfaceStyle)transaction.GetObject(surfaceStyleId, OpenMode.ForWrite);

                            // test if surface style is already completed (models ids are just referring to all entities linked to a surface style)
                            bool notCompeleted = true;
                            foreach (ObjectId completedID in surfaceStyleIdsCompleted)
                            {
                                if (completedID == surfaceStyleId)
                                {
                                    notCompeleted = false;
                                }
                            }
                            if (notCompeleted)
                            {
                                // The plan visibility alone decides the new state, and model is
                                // forced to match it. A style whose plan and model differ ends up
                                // with both set the same.
                                bool planView = surfaceStyle.GetDisplayStylePlan(displayType).Visible;
                                if (planView)
                                {
                                    surfaceStyle.GetDisplayStyleModel(displayType).Visible = false;
                                    surfaceStyle.GetDisplayStylePlan(displayType).Visible = false;
                                }
                                else
                                {
                                    surfaceStyle.GetDisplayStyleModel(displayType).Visible = true;
                                    surfaceStyle.GetDisplayStylePlan(displayType).Visible = true;
                                }

                                surfaceStyleIdsCompleted.Add(surfaceStyleId);
                            }


                            //move on to the next surface selected

                        }
                    }

                    transaction.Commit();
                }

            }
            else
            {
                // Reached whenever the selection prompt is not OK, including when the user
                // cancels.
                editor.WriteMessage("There are no entities preselected");
            }
        }

        /// <summary>
        /// Swaps the base and comparison surfaces of every selected TIN volume surface, so its cut becomes fill
        /// and its fill cut. Each is made again under its name, style and layer.
        /// </summary>
        public void SwitchVolumeSurfaces()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = doc.Editor;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect volume surfaces, other objects will be filtered";
            PromptSelectionResult promptResult = editor.GetSelection(pso);
            if (promptResult.Status != PromptStatus.OK)
            {
                editor.WriteMessage("\nNo volume surfaces selected");
                return;
            }

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in promptResult.Value.GetObjectIds())
                {
                    if (transaction.GetObject(id, OpenMode.ForWrite) is TinVolumeSurface volumeSurface)
                    {
                        VolumeSurfaceProperties properties = volumeSurface.GetVolumeProperties();
                        string name = volumeSurface.Name;
                        ObjectId styleId = volumeSurface.StyleId;
                        ObjectId layerId = volumeSurface.LayerId;
                        volumeSurface.Erase();

                        ObjectId switchedId = TinVolumeSurface.Create(name, properties.ComparisonSurface, properties.BaseSurface, styleId);
                        ((Entity)transaction.GetObject(switchedId, OpenMode.ForWrite)).LayerId = layerId;
                        editor.WriteMessage("\nSwitched the base and comparison surfaces of {0}", name);
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// select target surface 
        /// select source surface
        /// transfer analyses from one surface to the other
        /// </summary>
        public void SurfaceAnalysisMatcher()
        {

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            ObjectId sourceSurfaceID = ObjectId.Null;

            //check for preselection
            PromptSelectionResult preSelection = editor.SelectImplied();
            if (preSelection.Status == PromptStatus.OK)
            {
                // A preselection is used only when it is exactly one TIN or TIN volume surface;
                // otherwise the user is prompted.
                if (preSelection.Value.Count == 1)
                {
                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        Entity surface = (Entity)transaction.GetObject(preSelection.Value[0].ObjectId, OpenMode.ForRead);
                        if (surface.GetType() == typeof(TinSurface) || surface.GetType() == typeof(TinVolumeSurface))
                        {
                            sourceSurfaceID = preSelection.Value[0].ObjectId;
                        }
                        transaction.Commit();
                    }

                }
            }

            if (sourceSurfaceID == ObjectId.Null)
            {
                // option to select surface
                Surface selectedSourceSurface = C3Dprompts.PickSurface("Select Tin or Tin Volume Surface containing desired anaylsis settings", true);

                if (selectedSourceSurface != null)
                {
                    sourceSurfaceID = selectedSourceSurface.ObjectId;
                }
                else
                {
                    editor.WriteMessage("There are no source surface selected");
                }
            }

            if (sourceSurfaceID != ObjectId.Null)
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // get analyses settings from surface
                    SurfaceAnalysisContourData[] surfaceContourAnallysis;
                    SurfaceAnalysisDirectionData[] surfaceDirectionAnalysis;
                    SurfaceAnalysisElevationData[] surfaceElevationAnalysis;
                    SurfaceAnalysisSlopeArrowData[] surfaceSlopeArrowAnalysis;
                    SurfaceAnalysisSlopeData[] surfaceSlopeAnalysis;
                    SurfaceAnalysisUserDefinedContourData[] surfaceUserDefinedAnalysis;

                    Autodesk.Civil.DatabaseServices.Entity surface = (Autodesk.Civil.DatabaseServices.Entity)transaction.GetObject(sourceSurfaceID, OpenMode.ForRead);
                    // The source style is later assigned to every target, so targets take the
                    // source's style as well as its analyses.
                    ObjectId originalStyleID = surface.StyleId;

                    if (surface.GetType() == typeof(TinSurface))
                    {
                        TinSurface tinSurface = (TinSurface)transaction.GetObject(sourceSurfaceID, OpenMode.ForRead);

                        surfaceContourAnallysis = tinSurface.Analysis.GetContourData();
                        surfaceDirectionAnalysis = tinSurface.Analysis.GetDirectionData();
                        surfaceElevationAnalysis = tinSurface.Analysis.GetElevationData();
                        surfaceSlopeArrowAnalysis = tinSurface.Analysis.GetSlopeArrowData();
                        surfaceSlopeAnalysis = tinSurface.Analysis.GetSlopeData();
                        surfaceUserDefinedAnalysis = tinSurface.Analysis.GetUserDefinedContourData();
                    }
                    else
                    {
                        TinVolumeSurface tinVolumeSurface = (TinVolumeSurface)transaction.GetObject(sourceSurfaceID, OpenMode.ForRead);

                        surfaceContourAnallysis = tinVolumeSurface.Analysis.GetContourData();
                        surfaceDirectionAnalysis = tinVolumeSurface.Analysis.GetDirectionData();
                        surfaceElevationAnalysis = tinVolumeSurface.Analysis.GetElevationData();
                        surfaceSlopeArrowAnalysis = tinVolumeSurface.Analysis.GetSlopeArrowData();
                        surfaceSlopeAnalysis = tinVolumeSurface.Analysis.GetSlopeData();
                        surfaceUserDefinedAnalysis = tinVolumeSurface.Analysis.GetUserDefinedContourData();
                    }


                    // check that source have analyses setop
                    if (surfaceContourAnallysis.Length >= 1 || surfaceDirectionAnalysis.Length >= 1 ||
                        surfaceElevationAnalysis.Length >= 1 || surfaceSlopeArrowAnalysis.Length >= 1 ||
                        surfaceSlopeAnalysis.Length >= 1 || surfaceUserDefinedAnalysis.Length >= 1)
                    {
                        // target surface
                        while (true)
                        {
                            // All targets are changed inside the one open transaction, so nothing
                            // is committed until the loop ends. An exception partway through
                            // discards every transfer.
                            Surface selectedTargetSurface = C3Dprompts.PickSurface("Select a Tin or Tin Volume Surface to transfer analyses data to, Press Enter to pick from a list, ESC to cancel", true);

                            if (selectedTargetSurface != null)
                            {

                                //get target surface and write analyses settings
                                Entity surfaceEntity = (Entity)transaction.GetObject(selectedTargetSurface.ObjectId, OpenMode.ForRead);

                                // Any surface that is not exactly a TinSurface is cast to
                                // TinVolumeSurface. A different surface type picked here throws
                                // InvalidCastException.
                                if (surfaceEntity.GetType() == typeof(TinSurface))
                                {
                                    TinSurface tinSurface = (TinSurface)transaction.GetObject(selectedTargetSurface.ObjectId, OpenMode.ForWrite);

                                    tinSurface.Analysis.SetContourData(surfaceContourAnallysis);
                                    tinSurface.Analysis.SetDirectionData(surfaceDirectionAnalysis);
                                    tinSurface.Analysis.SetElevationData(surfaceElevationAnalysis);
                                    tinSurface.Analysis.SetSlopeArrowData(surfaceSlopeArrowAnalysis);
                                    tinSurface.Analysis.SetSlopeData(surfaceSlopeAnalysis);
                                    tinSurface.Analysis.SetUserDefinedContourData(surfaceUserDefinedAnalysis);

                                    tinSurface.StyleId = originalStyleID;
                                }
                                else
                                {
                                    TinVolumeSurface tinVolumeSurface = (TinVolumeSurface)transaction.GetObject(selectedTargetSurface.ObjectId, OpenMode.ForWrite);

                                    tinVolumeSurface.Analysis.SetContourData(surfaceContourAnallysis);
                                    tinVolumeSurface.Analysis.SetDirectionData(surfaceDirectionAnalysis);
                                    tinVolumeSurface.Analysis.SetElevationData(surfaceElevationAnalysis);
                                    tinVolumeSurface.Analysis.SetSlopeArrowData(surfaceSlopeArrowAnalysis);
                                    tinVolumeSurface.Analysis.SetSlopeData(surfaceSlopeAnalysis);
                                    tinVolumeSurface.Analysis.SetUserDefinedContourData(surfaceUserDefinedAnalysis);

                                    tinVolumeSurface.StyleId = originalStyleID;
                                }

                                // Regen redraws the targets so each transfer is visible before the
                                // next pick.
                                editor.Regen();
                            }
                            else
                            {
                                // finish transfering analysies settings
                                break;
                            }


                        }
                    }
                    else
                    {
                        editor.WriteMessage("\nSurface Selected has no analyses set, Choose a surface that contains analyses");
                    }

                    transaction.Commit();
                }

            }
            else
            {
                editor.WriteMessage("There are no source surface selected");
            }
        }

        /// <summary>
        /// select a surface
        /// apply a two band slope analysis and reassign its style
        /// repeat for further selected surfaces
        /// </summary>
        public void SurfaceAnalysisStyler()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            ObjectId transparentCopySurfaceID = ObjectId.Null;

            //check for preselection
            PromptSelectionResult preSelection = editor.SelectImplied();
            if (preSelection.Status == PromptStatus.OK)
            {
                if (preSelection.Value.Count == 1)
                {
                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        Entity surface = (Entity)transaction.GetObject(preSelection.Value[0].ObjectId, OpenMode.ForRead);
                        if (surface.GetType() == typeof(TinSurface) || surface.GetType() == typeof(TinVolumeSurface))
                        {
                            transparentCopySurfaceID = preSelection.Value[0].ObjectId;
                        }
                        transaction.Commit();
                    }

                }
            }

            if (transparentCopySurfaceID == ObjectId.Null)
            {
                // option to select surface
                Surface selectedTransparentSurface = C3Dprompts.PickSurface("PICKDEFAULT");

                if (selectedTransparentSurface == null)
                {
                    editor.WriteMessage("There are no source surface selected");
                    return;
                }

                transparentCopySurfaceID = selectedTransparentSurface.ObjectId;
            }

            if (transparentCopySurfaceID != ObjectId.Null)
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // surface analyses style
                    SurfaceAnalysisSlopeData transparentCopyAnalysisBand0 =
                        new SurfaceAnalysisSlopeData(0.00, 0.15,
                        Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 254));
                    SurfaceAnalysisSlopeData transparentCopyAnalysisBand1 =
                        new SurfaceAnalysisSlopeData(0.15, 1000.0,
                        Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 253));

                    var analysisBands = new SurfaceAnalysisSlopeData[] { transparentCopyAnalysisBand0, transparentCopyAnalysisBand1 };

                    Autodesk.Civil.DatabaseServices.Entity intialTransparentSurface = (Autodesk.Civil.DatabaseServices.Entity)transaction.GetObject(transparentCopySurfaceID, OpenMode.ForRead);
                    // homeStyleID is read once from the first surface, so every later surface is
                    // assigned that same style rather than keeping its own.
                    ObjectId homeStyleID = intialTransparentSurface.StyleId;

                    while (true)
                    {
                        bool design = true;
                        //get target surface and write analyses settings
                        Entity selectedSourceSurface = (Entity)transaction.GetObject(transparentCopySurfaceID, OpenMode.ForRead);

                        // A non-TinSurface is assumed to be a TinVolumeSurface; the exact type
                        // test matches the filter used on the preselection.
                        if (selectedSourceSurface.GetType() == typeof(TinSurface))
                        {
                            TinSurface selectedTinSurface = (TinSurface)transaction.GetObject(transparentCopySurfaceID, OpenMode.ForWrite);
                            selectedTinSurface.Analysis.SetSlopeData(analysisBands);
                            selectedTinSurface.StyleId = homeStyleID; //reassigning style to work around overriding analyses color bug
                        }
                        else
                        {
                            TinVolumeSurface selectedTinVolumeSurface = (TinVolumeSurface)transaction.GetObject(transparentCopySurfaceID, OpenMode.ForWrite);

                            selectedTinVolumeSurface.Analysis.SetSlopeData(analysisBands);
                            selectedTinVolumeSurface.StyleId = homeStyleID;  //reassigning style to work around overriding analyses color bug
                        }

                        editor.Regen();

                        // option to select another surface to style
                        Surface selectedTargetSurface = C3Dprompts.PickSurface("Select another surface to style or press enter to pick from a list, press ESC to finish");

                        if (selectedTargetSurface != null)
                        {
                            transparentCopySurfaceID = selectedTargetSurface.ObjectId;
                        }
                        else
                        {
                            // finish transfering analysies settings
                            transparentCopySurfaceID = ObjectId.Null;
                            break;
                        }
                    }

                    // All styled surfaces are committed together after the user finishes the loop.
                    transaction.Commit();
                }

            }
            else
            {
                editor.WriteMessage("There are no source surface selected");
            }
        }

        /// <summary>
        /// Unlike the other two palettes, this one is only hidden and shown again, so its instance
        /// and state persist between toggles.
        /// </summary>
        public void SurfaceStats()
        {
            if (SurfaceStatsPalette == null)
            {
                SurfaceStatsPaletteSet newPalleteset = new SurfaceStatsPaletteSet
                {
                    Size = new System.Drawing.Size(1300, 400),
                    Name = "Surface Stats"
                };
                newPalleteset.Visible = true;
                SurfaceStatsPalette = newPalleteset;
            }
            else
            {
                if (SurfaceStatsPalette.Visible)
                {
                    SurfaceStatsPalette.Visible = false;
                }
                else
                {
                    SurfaceStatsPalette.Visible = true;
                }
            }
        }

        /// <summary>
        /// Shows or hides the surface panel the same way as SurfaceStats, keeping its instance between toggles.
        /// </summary>
        public void SurfacePanel()
        {
            if (SurfacePanelPalette == null)
            {
                SurfacePanelPalette = new SurfacePanelPaletteSet
                {
                    Size = new System.Drawing.Size(800, 400),
                    Name = "Surface Panel"
                };
                SurfacePanelPalette.Visible = true;
            }
            else
            {
                SurfacePanelPalette.Visible = !SurfacePanelPalette.Visible;
            }
        }
        /// <summary>
        /// Outlines a set of 3D faces. Edges shared by two faces cancel out, so only the outer
        /// boundary edges are joined into 3D polylines. The fromOtherCommand parameter is not read
        /// here.
        /// </summary>
        public void ShrinkwrapFaces(bool fromOtherCommand = false, double fuzzDistance = 0.001)
        {
            ProgressMeter progressMeter = new ProgressMeter();

            //start code
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            // prompt to pick faces preferably from surface
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect 3d faces to shrinkwrap, non-3dfaces objects will automatically be filtered";
            PromptSelectionResult promptResult = editor.GetSelection(pso);

            HashSet<CYVOTOR_TriangleEdge> edges = new HashSet<CYVOTOR_TriangleEdge>();


            // fuzz shrinkwrap joining edges 
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter the fuzz distance for connecting strings (default: " + fuzzDistance + "): ");
            // With AllowNone, pressing Enter returns status None and the default fuzzDistance is
            // kept.
            pdo.AllowNone = true; // Allows the user to press Enter without entering a value

            PromptDoubleResult pdr = editor.GetDouble(pdo);

            if (pdr.Status == PromptStatus.Cancel)
            {
                // User pressed Escape, exit the command
                return;
            }

            if (pdr.Status == PromptStatus.OK)
            {
                fuzzDistance = pdr.Value;
            }

            // create stop watch
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // The fuzz prompt is shown before this check, so it appears even when the face
            // selection was cancelled.
            if (promptResult.Status == PromptStatus.OK)
            {
                ObjectId[] objectIDs = promptResult.Value.GetObjectIds();

                // Set the limit for the progress meter
                progressMeter.SetLimit(objectIDs.Length);
                progressMeter.Start("Building Network Analysis");
                //open as write
                using (Transaction trans = database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in objectIDs)
                    {
                        // Increment the progress meter
                        progressMeter.MeterProgress();
                        Entity entity = (Entity)trans.GetObject(id, OpenMode.ForRead);

                        // The exact type test skips every object that is not a 3D face, so the
                        // shared edges cancel only among the faces selected.
                        if (entity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Face))
                        {
                            Autodesk.AutoCAD.DatabaseServices.Face face = (Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(id, OpenMode.ForRead);

                            // create network diagram
                            for (short i = 0; i < 3; i++)
                            {
                                Point3d seg0PointA = face.GetVertexAt(i);
                                // Only vertices 0 to 2 are read, so each face is treated as a
                                // triangle and the fourth vertex of a quad face is ignored.
                                Point3d seg0PointB = face.GetVertexAt((short)((i + 1) % 3));
                                Point3d midPoint = new Point3d((seg0PointA.X + seg0PointB.X) / 2,
                                    (seg0PointA.Y + seg0PointB.Y) / 2,
                                    (seg0PointA.Z + seg0PointB.Z) / 2);

                                // Create a new edge struct
                                CYVOTOR_TriangleEdge edge = new CYVOTOR_TriangleEdge();
                                edge.StartPoint = seg0PointA;
                                edge.EndPoint = seg0PointB;
                                edge.MidPoint = midPoint;

                                // Check if the edge already exists in the network
                                if (! edges.Any(e => e.MidPoint == edge.MidPoint))
                                {
                                    // Add the edge to the network
                                    edges.Add(edge);
                                }
                                else
                                {
                                    //remove both from search array
                                    //The Remove method of the HashSet class takes an element as its argument and removes it from the set.
                                    //If the element is not found in the set, it returns false and does nothing.
                                    edges.Remove(edge);
                                    // A midpoint seen a second time marks an interior edge, so
                                    // both copies are removed. A third face on the same edge would
                                    // add it back.
                                    edges.Remove(edges.First(e => e.MidPoint == edge.MidPoint));
                                }
                            }
                        }

                    }


                    // End the progress meter
                    progressMeter.Stop();


                    // Reached when nothing was selected or every edge cancelled out. The
                    // transaction is disposed without a commit.
                    if (edges.Count == 0)
                    {
                        editor.WriteMessage("There are no 3d faces select, try again");
                        stopWatch.Stop();
                        return;
                    }

                    List<CYVOTOR_TriangleEdge> edgesDebug = new List<CYVOTOR_TriangleEdge>();
                    edgesDebug = edges.ToList();

                    // The joined polylines are written through this transaction, so they exist
                    // only once the commit below runs.
                    JoinSegmentsToPolyline3D(edgesDebug, fuzzDistance, progressMeter, trans, database); 

                    progressMeter.Dispose();
                    trans.Commit();
                }

                //off to the next time check
                stopWatch.Stop();
                editor.WriteMessage("\nShrinkwrap completed in {0} seconds", stopWatch.Elapsed.TotalSeconds);
            }
        }

        /// <summary>
        /// Lets the user click on a surface Region, and returns an external linear ring for that color of surface
        /// </summary>
        public void SurfaceSlopeZone()
        {
            ProgressMeter progressMeter = new ProgressMeter();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor editor = doc.Editor;

            double angularSweepLimit = 0.001;
            double fuzzDistance = 0.001;

            //get target surface
            TinSurface targetsurface = (TinSurface)C3Dprompts.PickSurface("PICKDEFAULT");

            if (targetsurface == null) //escape from selection
            {
                editor.WriteMessage("\nNo surface selected");
                return;
            }

            List<CYVOTOR_LineSegment3d> allRegionBoundingSegments = new List<CYVOTOR_LineSegment3d>();

            // regionCount starts at 1 and goes up once per region found, so it equals the number
            // of regions plus one.
            int regionCount = 1;
            DBObjectCollection dbObjects = new DBObjectCollection();

            TransientManager tm = TransientManager.CurrentTransientManager;

            IntegerCollection intCollection = new IntegerCollection();

            while (true) //stop point is determined by edge cases: 
                               // the picked location is not on the surface 
                               // the regions don't exist
            {
                // Prompt the user to select a point on the surface that is representative of the slope region change they want to find
                Point3d targetPointInsideRegion = PromptUserPointOnSurface(targetsurface);
                
                //check if the input is empty (occurs when user hits esc) then break
                if (targetPointInsideRegion == default(Point3d))
                {
                    break;
                }
                else
                {
                    //find the region, with a for each region selected create a line string
                    List<CYVOTOR_LineSegment3d> regionBoundingSegments = FindSurfaceRegionByNormal(targetsurface, targetPointInsideRegion,
                        regionCount, angularSweepLimit, fuzzDistance,
                        progressMeter, editor, database);

                    //check if region was a real region
                    if (regionBoundingSegments.Count > 0)
                    {
                        //foreach segment, create a transient line and save references of lines as dbobject collection
                        foreach (CYVOTOR_LineSegment3d lineSegment in regionBoundingSegments)
                        {
                            Autodesk.AutoCAD.DatabaseServices.Line newLine = new Line(lineSegment.StartPoint, lineSegment.EndPoint);
                            dbObjects.Add(newLine);

                            //draw the line with TransientManager.AddTransient

                            //Adds the supplied drawable object as a transient graphic on the given viewports. 
                            //The transDrwMode parameter sets the drawing mode to use, 
                            //and the context parameter provides context for rendering this drawable.
                            //In the case of successful display, the display subsystem copies the supplied array, 
                            //sorts the copy and keeps a copy of the sorted array for itself. You must not 
                            //change the values of the array parameter, since that would invalidate the precondition.

                            tm.AddTransient(newLine, TransientDrawingMode.Highlight, 128, intCollection);
                        }

                        allRegionBoundingSegments.AddRange(regionBoundingSegments);
                    }
                    else
                    {
                        // A pick that finds no bounding segments ends the loop just as cancel
                        // does.
                        break;
                    }

                    regionCount++;
                }
            }

            //no regions were created - user hit esc first try
            if (allRegionBoundingSegments.Count == 0)
            {
                return;
            }
            //if more than one was created
            else if (regionCount > 1)
            {
                PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("\nDo you want to combined the regions [Yes/No]");
                pKeyOpts.Keywords.Add("Yes");
                pKeyOpts.Keywords.Add("No");
                pKeyOpts.AllowNone = true;
                PromptResult pRes = editor.GetKeywords(pKeyOpts);

                // Escape returns at once, so the transients and progress meter below are not
                // cleared on this path.
                if (pRes.Status == PromptStatus.Cancel)
                {
                    // User pressed Escape, exit the command
                    return;
                }

                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    //create a point collection and join lines in feature
                    //If the linear string needs to be closed, the first and the last point supplied should be equal.
                    if (pRes.Status == PromptStatus.OK && pRes.StringResult == "Yes")
                    {
                        //make sure regions aren't overlapping and causing internal rings
                        List<CYVOTOR_LineSegment3d> trimmedAllRegionBoundingSegments = RemoveDuplicateSegments(allRegionBoundingSegments, progressMeter);

                        //join all the line that make up a region 
                        List<Polyline3d> polylines = JoinSegmentsToPolyline3DList(trimmedAllRegionBoundingSegments, fuzzDistance, progressMeter, transaction, database, false);
                    }
                    else
                    {
                        //keep duplicates, then join
                        List<Polyline3d> polylines = JoinSegmentsToPolyline3DList(allRegionBoundingSegments, fuzzDistance, progressMeter, transaction, database, true);
                    }

                    transaction.Commit();
                }
            }

            //clear transients
            foreach (DBObject obj in dbObjects)
            {
                //Erase a previously drawn transient graphic using the TransientManager.
                // Erases the transient graphic erasablee on the given viewports associated with this TransientManager. 
                // The context parameter provides context for rendering this drawable.

                tm.EraseTransient(obj, intCollection);
            }

            tm.Dispose();

            progressMeter.Dispose();
        }
    }
}
