/*
 * Builds 3D polyline strings for tops, toes, ridges, valleys and outer edges from the triangles of
 * a Civil 3D TIN surface or from selected 3D faces. ExtractGradeSegments prompts for settings and
 * turns each triangle into three edge segments, each carrying that triangle's normal, centroid
 * height and grade. It then passes the shared segmentFullList through GroupSegmentsByMidpoint,
 * CategorizeSegments and DrawStrings, in that order. Pairing must come before categorizing,
 * because categories compare the two faces on either side of an edge. The layers must exist before
 * drawing, because DrawStrings looks them up by name and empties the list as it joins segments
 * into strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using TelnoNo;
using Autodesk.Civil.DatabaseServices;
using ExcelDataReader;
using Autodesk.AutoCAD.Colors;
using Autodesk.Gis.Map.ObjectData;
using System.Windows;
using Autodesk.Civil;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
namespace TordeLor
{
    /// <summary>
    /// Keeps its working segments in an instance field, so one instance runs one extraction at a
    /// time, and ExtractGradeSegments does not clear the list before adding to it.
    /// </summary>
    public class StringExtractor
    {

      /// <summary>
      /// After grouping, this holds one entry per shared edge whose two faces differ plus one per
      /// unshared edge; the fields ending in 2 carry the second face's normal, centroid Z and
      /// grade.
      /// </summary>
      private List<SegmentInfo> segmentFullList = new List<SegmentInfo>();

        /// <summary>
        /// Escape at any prompt ends the command before anything is drawn; only the optional
        /// clearing of old strings can change the drawing before that point.
        /// </summary>
        public void ExtractGradeSegments()
        {
            
            // A failed entitlement check ends the command silently, before any prompt.
            if (!Tools.CheckEntitlements()) { return; }

            var pm = new Autodesk.AutoCAD.Runtime.ProgressMeter();


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor editor = doc.Editor;


            
            // These are the defaults kept when the user presses Enter: gradeSplit is a grade in
            // percent (12 means a rise of 12 over a run of 100), fuzzDistance is the gap in
            // drawing units allowed when joining segment ends, and normalThreshold is the
            // tolerance on one minus the dot product of two face normals.
            double gradeSplit = 12.0; 
            double fuzzDistance = 0.001;
            double normalThreshold = 0.001;
            
            
            // The question is asked only when something already sits on a 0-CYVOTOR_ layer, so new
            // strings do not pile up unnoticed on top of old ones.
            if (CheckObjectsOnLayers(db))
            {
                PromptKeywordOptions pkoClearLayers = new PromptKeywordOptions("\nWould you like to delete existing strings before generating new ones (deletes data on 0-CYVOTOR_ layers)?");
                pkoClearLayers.Keywords.Add("Yes");
                pkoClearLayers.Keywords.Add("No");
                PromptResult prClearLayers = doc.Editor.GetKeywords(pkoClearLayers);

                if (prClearLayers.Status != PromptStatus.OK)
                    return;

                // Only "Yes" clears the old strings; "No" keeps them, and the new strings are
                // added alongside them.
                if (prClearLayers.StringResult == "Yes")
                {
                    ClearObjectsOnLayers(db);
                }
            }

            // The helper returns the prompt status and the value as a tuple; only Cancel is
            // tested, so any other status takes Item2 as the value.
            var fuzzDistanceResult = HelperPrompt.GetDoubleFuzzDistance(
    editor,
    fuzzDistance
);




            // 1. If the user pressed ESC, just return (no message).
            if (fuzzDistanceResult.Item1 == PromptStatus.Cancel)
            {
                return;
            }

            // 2. Otherwise update your local variable:
            fuzzDistance = fuzzDistanceResult.Item2;

            // Prompt for the gradient split
            PromptDoubleOptions pdoGradeSplit = new PromptDoubleOptions($"\nEnter the gradient(typ. 12%) split for toes and tops (, default: {gradeSplit}): ");
            // With AllowNone set, pressing Enter returns status None, which skips the assignment
            // below and keeps the default of 12.
            pdoGradeSplit.AllowNone = true;
            PromptDoubleResult pdrGradeSplit = doc.Editor.GetDouble(pdoGradeSplit);
            if (pdrGradeSplit.Status == PromptStatus.Cancel)
                return;

            if (pdrGradeSplit.Status == PromptStatus.OK)
            {
                gradeSplit = pdrGradeSplit.Value;
            }

            PromptDoubleOptions pdoNormalThreshold = new PromptDoubleOptions($"\nEnter the normal threshold (change in triangle slope) (default: {normalThreshold}): ");
            // Pressing Enter likewise keeps the default threshold of 0.001.
            pdoNormalThreshold.AllowNone = true;
            PromptDoubleResult pdrNormalThreshold = doc.Editor.GetDouble(pdoNormalThreshold);
            if (pdrNormalThreshold.Status == PromptStatus.Cancel)
                return;
            if (pdrNormalThreshold.Status == PromptStatus.OK)
            {
                normalThreshold = pdrNormalThreshold.Value;
            }

            // The transaction only reads surface triangles or faces; a return inside it disposes
            // it without a commit, which loses nothing because nothing was written.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptKeywordOptions pkoSetting = new PromptKeywordOptions("\nUse a TinSurface or 3D faces? ");
                pkoSetting.Keywords.Add("Faces");
                pkoSetting.Keywords.Add("TinSurface");
                pkoSetting.Keywords.Add("Help");
                PromptResult prSetting = doc.Editor.GetKeywords(pkoSetting);

                if (prSetting.Status != PromptStatus.OK)
                    return;

                if (pdrGradeSplit.Status == PromptStatus.Cancel)
                    return;

                // Help prints guidance and ends the command, so the user has to run it again to
                // extract strings.
                if (prSetting.StringResult == "Help")
                {
                    editor.WriteMessage("\nThis tool will extract strings from a design TinSurface or 3D faces,\n " +
                        "it will analyse the triangles and extract the strings based on the gradient threshold " +
                        "and normal threshold you set.\n It will not work for survey or highly irregular triangles\n" +
                        "If you find you are getting lots of zig zagging lines on curves try decreasing your " +
                        "normal threshold by a factor of 10 (i.e 0.01 becomes 0.001)\n" +
                        "If your tops and toes are not splitting correctly. try decreasing/increasing " +
                        "your gradient threshold in steps of 2% \nOnly increase fuzz distance for highly " +
                        "irregular triangulations");
                    return;
                }

                if (prSetting.StringResult == "TinSurface")
                {
                    Surface tinSurface = C3Dprompts.PickSurface("PICKDEFAULT", false);

                    // If no surface is picked, collection is skipped and the list stays empty, so
                    // the later stages report that no strings were found.
                    if (tinSurface != null)
                    {
                        // The picked surface is reopened by its id in this transaction and cast to
                        // TinSurface to read its triangles.
                        TinSurfaceTriangleCollection TriangleCollection = ((TinSurface)tr.GetObject(tinSurface.ObjectId, OpenMode.ForRead))
                                                                             .Triangles;
                        
                        // The meter advances one step per triangle.
                        pm.SetLimit(TriangleCollection.Count); // Set the limit based on TinSurface triangles
                        pm.Start("Processing Triangles");
                        foreach (TinSurfaceTriangle triangle in TriangleCollection) // Loop through each triangle in the TinSurface
                        {
                            pm.MeterProgress();
                            Point3dCollection p3dc = new Point3dCollection();
                            p3dc.Add(triangle.Vertex1.Location);
                            p3dc.Add(triangle.Vertex2.Location);
                            p3dc.Add(triangle.Vertex3.Location);
                            // Calculate the normal vector of the triangle
                            Vector3d normalVector = Tools.GetPointsNormal(p3dc[0], p3dc[1], p3dc[2]);

                            // Calculate the steepness (fall in %) using the Z component of the normal vector
                            double faceGrade = 1.0 / (normalVector.Z / Math.Sqrt(normalVector.X * normalVector.X + normalVector.Y * normalVector.Y)) * 100;
                            // Calculate the centroid of the triangle
                            double centroidZ = (p3dc[0].Z + p3dc[1].Z + p3dc[2].Z) / 3;
                            // Each triangle yields three edges, and (i + 1) % 3 wraps i = 2 back
                            // to the first vertex; a neighbouring triangle may list the shared
                            // edge in the other direction, which is why pairing later compares
                            // midpoints rather than end points.
                            for (short i = 0; i < 3; i++)
                            {

                                Point3d startPoint = p3dc[i];
                                Point3d endPoint = p3dc[(i + 1) % 3];
                                Point3d midpoint = new Point3d((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2, (startPoint.Z + endPoint.Z) / 2);

                                SegmentInfo segmentInfo = new SegmentInfo
                                {
                                    StartPoint = startPoint,
                                    EndPoint = endPoint,
                                    MidPoint = midpoint,
                                    Normal1 = normalVector,
                                    centroidZ1 = centroidZ,
                                    faceGrade1 = faceGrade
                                };

                                segmentFullList.Add(segmentInfo);

                            }
                        }

                        pm.Stop();

                    }

                }
                if (prSetting.StringResult == "Faces")
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\nSelect 3D faces to analyse: ";
                    pso.MessageForRemoval = "\nSelect 3D faces to remove from analysis: ";

                    // Segments are collected only when the selection returns OK; otherwise the
                    // list stays empty.
                    PromptSelectionResult psr = doc.Editor.GetSelection();
                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] selectedIds = psr.Value.GetObjectIds();

                        pm.SetLimit(selectedIds.Length);
                        pm.Start("Processing Triangles");
                        foreach (ObjectId id in selectedIds)
                        {
                            pm.MeterProgress();
                            
                            // Only entities whose runtime type is exactly Face are analysed; any
                            // other selected object is skipped without a message.
                            if (((Entity)tr.GetObject(id, OpenMode.ForRead)).GetType() == typeof(Face))
                            {
                                Face face = (Face)tr.GetObject(id, OpenMode.ForRead);
                                AnalyzeAndAddSegments(face, gradeSplit);
                            }
                        }

                        pm.Stop();
                    }

                }

                // Commit the transaction
                tr.Commit();

            }
            // Pairing has to run first, because CategorizeSegments reads the second-face values
            // that pairing fills in.
            GroupSegmentsByMidpoint(normalThreshold,pm);
            CategorizeSegments(gradeSplit, normalThreshold, pm);
            if (segmentFullList.Count > 0)
            {
                // DrawStrings looks up all six layers by name, so they are created before drawing,
                // and only when there is something to draw.
                CheckAndCreateLayers(db);
                editor.WriteMessage("\nAnalysis Complete, strings have been extracted to 0-CYVOTOR_ layers.");
                DrawStrings(doc, db, pm, editor, fuzzDistance);
            }
            else editor.WriteMessage("\nNo strings were found, please try again with different settings.");


            // The meter is reused by every stage and disposed only after the last one.
            pm.Dispose();
        }

        /// <summary>
        /// Erases every entity on any layer whose name starts with "0-CYVOTOR_" (a case-sensitive
        /// match) in every block table record, so model space, layouts and block definitions are
        /// all affected; the layers themselves are kept.
        /// </summary>
        void ClearObjectsOnLayers(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTable != null)
                {
                    foreach (ObjectId layerId in layerTable)
                    {
                        LayerTableRecord layerRecord = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                        if (layerRecord != null && layerRecord.Name.StartsWith("0-CYVOTOR_"))
                        {
                            BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                            if (blockTable != null)
                            {
                                // The block table is reopened and every record is rescanned once
                                // for each matching layer.
                                foreach (ObjectId blockId in blockTable)
                                {
                                    BlockTableRecord blockRecord = tr.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                                    if (blockRecord != null)
                                    {
                                        foreach (ObjectId entityId in blockRecord)
                                        {
                                            Entity entity = tr.GetObject(entityId, OpenMode.ForRead) as Entity;
                                            if (entity != null && entity.LayerId == layerId)
                                            {
                                                // Entities are opened read-only for the layer test
                                                // and upgraded to write only when they are about to
                                                // be erased.
                                                entity.UpgradeOpen();
                                                entity.Erase();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The commit makes the erasures permanent.
                tr.Commit();
            }
        }

        /// <summary>
        /// Runs the same scan as ClearObjectsOnLayers but stops at the first entity it finds; it
        /// returns false when no layer has the prefix or when those layers hold nothing.
        /// </summary>
        bool CheckObjectsOnLayers(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTable != null)
                {
                    foreach (ObjectId layerId in layerTable)
                    {
                        LayerTableRecord layerRecord = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                        if (layerRecord != null && layerRecord.Name.StartsWith("0-CYVOTOR_"))
                        {
                            BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                            if (blockTable != null)
                            {
                                foreach (ObjectId blockId in blockTable)
                                {
                                    BlockTableRecord blockRecord = tr.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                                    if (blockRecord != null)
                                    {
                                        foreach (ObjectId entityId in blockRecord)
                                        {
                                            Entity entity = tr.GetObject(entityId, OpenMode.ForRead) as Entity;
                                            if (entity != null && entity.LayerId == layerId)
                                            {
                                                // Returning here disposes the transaction without a
                                                // commit, which is harmless because only reads were
                                                // done.
                                                return true; // Return true if any entity is found on a 0-CYVOTOR_ layer
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }
            return false; // Return false if no entities are found on 0-CYVOTOR_ layers
        }


        /// <summary>
        /// Makes sure the six result layers exist; a layer that already exists keeps its current
        /// settings, including its colour.
        /// </summary>
        void CheckAndCreateLayers(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                // The ACI colours are 4 cyan for tops, 2 yellow for toes, 3 green for valleys and
                // 5 blue for ridges, with 6 magenta shared by edges and unknown.
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Top", Color.FromColorIndex(ColorMethod.ByAci, 4));
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Toe", Color.FromColorIndex(ColorMethod.ByAci, 2));
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Valley", Color.FromColorIndex(ColorMethod.ByAci, 3));
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Ridge", Color.FromColorIndex(ColorMethod.ByAci, 5));
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Edge", Color.FromColorIndex(ColorMethod.ByAci, 6));
                CreateLayerIfNotExists(tr, layerTable, "0-CYVOTOR_Unknown", Color.FromColorIndex(ColorMethod.ByAci, 6));

                tr.Commit();
            }
        }

        /// <summary>
        /// The caller opens the table for read, and it is upgraded to write only when a layer is
        /// missing; the new record must be added to both the table and the transaction to become
        /// part of the drawing.
        /// </summary>
        void CreateLayerIfNotExists(Transaction tr, LayerTable layerTable, string layerName, Color color)
        {
            if (!layerTable.Has(layerName))
            {
                LayerTableRecord newLayer = new LayerTableRecord();
                newLayer.Name = layerName;
                newLayer.Color = color;

                layerTable.UpgradeOpen();
                layerTable.Add(newLayer);
                tr.AddNewlyCreatedDBObject(newLayer, true);
            }
        }

        

        /// <summary>
        /// Pairs each edge with the first remaining segment whose midpoint equals its own, so the
        /// two triangles' copies of one edge merge even if their directions differ. Each pass
        /// searches the rest of the list, so the cost grows with the square of the segment count.
        /// </summary>
        void GroupSegmentsByMidpoint(double normalThreshold, ProgressMeter pm)
        {
            List<SegmentInfo> tempList = new List<SegmentInfo>();
            // Stops any meter still running from collection before reusing it with a new limit.
            pm.Stop();
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Removing Duplicates");
            while (segmentFullList.Count > 0)
            {
                pm.MeterProgress();
                // Taking the segment off the front of the list means the search cannot find the
                // segment itself.
                SegmentInfo currentSegment = segmentFullList[0];
                segmentFullList.RemoveAt(0);
                
                // Find a matching segment by midpoint that is not null and not the current segment

               SegmentInfo matchingSegment = segmentFullList.FirstOrDefault(s => s.MidPoint == currentSegment.MidPoint && !ReferenceEquals(s, currentSegment));
                
                if (matchingSegment != null)
                {
                    // If a match is found, copy the matching segment's normal/centroid/grade
                    currentSegment.Normal2 = matchingSegment.Normal1;
                    currentSegment.centroidZ2 = matchingSegment.centroidZ1;
                    currentSegment.faceGrade2 = matchingSegment.faceGrade1;

                    // The partner is removed so that a shared edge produces one entry; a third
                    // segment with the same midpoint is left to pair with another segment or to
                    // become an Edge.
                    segmentFullList.Remove(matchingSegment);
                    // The meter steps a second time because two segments were consumed.
                    pm.MeterProgress();

                    // Faces that are nearly coplanar have no break between them, so their shared
                    // edge is dropped. The segment was already removed at the top of the loop, so
                    // the Remove below leaves the list unchanged; it is leaving the segment out of
                    // tempList that drops it.
                    if (AreNormalsSimilar(currentSegment.Normal1, currentSegment.Normal2, normalThreshold))
                    {
                        segmentFullList.Remove(currentSegment);
                    }
                    else
                    {
                        tempList.Add(currentSegment); // Add segment with assigned neighbor to temp list
                    }
                    
                }
                else
                {
                    
                    // An edge without a partner lies on the outer boundary of the triangles and
                    // keeps only its own face's values; marking it Edge here makes
                    // CategorizeSegments skip it.
                    currentSegment.Category = SegmentCategory.Edge;
                    tempList.Add(currentSegment);

                }
                
            }
            pm.Stop();
            // From here on, the working list holds only the kept segments.
            segmentFullList = tempList;
            tempList = null;
        }

        /// <summary>
        /// Builds three edge segments from a 3D face the same way the TinSurface branch does, using
        /// only the first three vertices, so the fourth vertex of a four-sided face is ignored.
        /// </summary>
        void AnalyzeAndAddSegments(Face face, double gradientThreshold)
        {
            Vector3d normalVector = Tools.GetFaceNormal(face);
            double x = normalVector.X;
            double y = normalVector.Y;
            double z = normalVector.Z;
            // The grade in percent is the horizontal length of the normal over its vertical part.
            // For a normal of (0.12, 0, 1), sqrt(x²+y²) is 0.12, z divided by that is 8.333, and 1
            // / 8.333 × 100 gives 12. A flat face (x = y = 0) divides by zero to infinity and ends
            // as 0, and a vertical face (z = 0) gives infinity. The length of the normal does not
            // change the result.
            double faceGrade = 1.0 / (z / Math.Sqrt(x * x + y * y)) * 100;

            Point3d vertex1 = face.GetVertexAt(0);
            Point3d vertex2 = face.GetVertexAt(1);
            Point3d vertex3 = face.GetVertexAt(2);

            // The centroid height is the mean Z of the three vertices, and categorizing compares
            // it between the two faces that share an edge.
            double centroidZ = (vertex1.Z + vertex2.Z + vertex3.Z) / 3.0;

            for (short i = 0; i < 3; i++)
            {
                Point3d startPoint = face.GetVertexAt(i);
                Point3d endPoint = face.GetVertexAt((short)((i + 1) % 3));

                Point3d midpoint = new Point3d((startPoint.X + endPoint.X) / 2,
                                                (startPoint.Y + endPoint.Y) / 2,
                                                (startPoint.Z + endPoint.Z) / 2);


                SegmentInfo segmentInfo = new SegmentInfo
                {
                    StartPoint = startPoint,
                    EndPoint = endPoint,
                    MidPoint = midpoint,
                    Normal1 = normalVector,
                    centroidZ1 = centroidZ,
                    faceGrade1 = faceGrade
                };

                segmentFullList.Add(segmentInfo);

            }
        }

        /// <summary>
        /// Assigns each paired segment a category from the grades and centroid heights of its two
        /// faces. Grades are compared strictly, so a grade exactly equal to the threshold counts as
        /// neither above nor below it.
        /// </summary>
        void CategorizeSegments(double gradientThreshold, double normalThreshold, ProgressMeter pm)
        {
            pm.Stop();
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Categorizing Segments");
            foreach (var segment in segmentFullList)
            {
                
                pm.MeterProgress();
                // Boundary edges keep the Edge category and are drawn on the edge layer.
                if (segment.Category == SegmentCategory.Edge)
                {
                    // this will be skipped over.
                }
                else if ((segment.faceGrade1 > gradientThreshold && segment.faceGrade2 > gradientThreshold) || (segment.faceGrade1 < gradientThreshold && segment.faceGrade2 < gradientThreshold))
                {
                    // When both faces are steep or both are flat there is no grade break, so the
                    // height of the edge decides. A midpoint Z of 15 with centroids at 14 and 13
                    // (mean 13.5) gives a Ridge, while a midpoint Z of 13 would give a Valley.
                    if (segment.MidPoint.Z > (segment.centroidZ1 + segment.centroidZ2) / 2) //the edge sits above both faces, then it's a ridge
                    {
                        segment.Category = SegmentCategory.Ridge;
                    }
                    else
                    {
                        segment.Category = SegmentCategory.Valley;
                    }
                }

                // This below will check the grade difference and the centroid elevation to determine if it's a top or toe:
                // at a top the steep face lies below the flat one, at a toe above it.
                // If we have a top and ridge similar to a half pipe, it doesn't matter
                // these strings should be sequential so the "hump" of the half pipe will only be one of the 2 triangles in each direction.

                else if (segment.faceGrade1 > gradientThreshold || segment.faceGrade2 > gradientThreshold)
                {
                    // Unknown is only a starting value: the enclosing test requires one grade
                    // above the threshold, so one of the two branches below always replaces it
                    // with Top or Toe. A segment that fails every earlier test keeps the category
                    // it already had, for example when one grade equals the threshold and the
                    // other is not above it; DrawStrings then puts it on the Unknown layer.
                    segment.Category = SegmentCategory.Unknown;

                    if (segment.faceGrade1 > gradientThreshold)
                    {
                        // With a threshold of 12, face 1 at 30% with a centroid Z of 10 and face 2
                        // at 5% with a centroid Z of 12 puts the steep face lower, so the edge is
                        // a Top; a centroid Z of 14 on the steep face would make it a Toe.
                        if (segment.centroidZ1 < segment.centroidZ2)
                        {
                            segment.Category = SegmentCategory.Top;
                        }
                        else
                        {
                            segment.Category = SegmentCategory.Toe;
                        }

                    }
                    else if (segment.faceGrade2 > gradientThreshold)
                    {
                        // This is the same test with face 2 as the steep face.
                        if (segment.centroidZ2 < segment.centroidZ1)
                        {
                            segment.Category = SegmentCategory.Top;
                        }
                        else
                        {
                            segment.Category = SegmentCategory.Toe;
                        }
                    }
                }

            }
            pm.Stop();
        }

        bool AreNormalsSimilar(Vector3d normal1, Vector3d normal2, double normalThreshold)
        {
            // For unit normals the dot product is the cosine of the angle between them, so a
            // threshold of 0.001 accepts angles under about 2.6 degrees (cos 2.6° ≈ 0.999).
            // Opposite normals give a dot product of -1, a difference of 2, and are never similar.
            // Normals that are not unit length change the dot product, so the test depends on
            // normalized input.
            if (Math.Abs(normal1.DotProduct(normal2) - 1.0) < normalThreshold)
            {
                return true;
            }
            else
            return false;
        }

        /// <summary>
        /// Joins segments of the same category into open 3D polylines by repeatedly extending a
        /// chain at either end, then puts each polyline in the current space on its category's
        /// layer. The meter advances once for each segment consumed.
        /// </summary>
        void DrawStrings(Document doc, Database db, ProgressMeter pm, Editor editor, double fuzzDistance)
        {
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Constructing Strings");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // ObjectID variables
                ObjectId topLayerId = ObjectId.Null;
                ObjectId toeLayerId = ObjectId.Null;
                ObjectId valleyLayerId = ObjectId.Null;
                ObjectId ridgeLayerId = ObjectId.Null;
                ObjectId edgeLayerId = ObjectId.Null;
                ObjectId unknownLayerId = ObjectId.Null;

                LayerTable layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                // Find existing ObjectId for each layer
                if (layerTable != null)
                {
                    // The LayerTable indexer throws when a name is missing; the catch reports the
                    // error and leaves before anything is removed from the segment list or drawn.
                    try
                    {
                        topLayerId = layerTable["0-CYVOTOR_Top"];
                        toeLayerId = layerTable["0-CYVOTOR_Toe"];
                        valleyLayerId = layerTable["0-CYVOTOR_Valley"];
                        ridgeLayerId = layerTable["0-CYVOTOR_Ridge"];
                        edgeLayerId = layerTable["0-CYVOTOR_Edge"];
                        unknownLayerId = layerTable["0-CYVOTOR_Unknown"];
                    }
                    catch
                    {
                        editor.WriteMessage("\nError: One or more of the required layers are missing, please run the tool again.");
                        return;
                    }
                }

                // Attach a new 3D line for each type
                var blockTableRecord = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // Each pass starts a new string from the first remaining segment and finishes when
                // no remaining segment of the same category touches either end of the chain.
                while (segmentFullList.Count > 0)
                {
                    pm.MeterProgress();
                    var category = segmentFullList[0].Category;

                    Point3dCollection lineCollection = new Point3dCollection();
                    lineCollection.Add(segmentFullList[0].StartPoint);
                    lineCollection.Add(segmentFullList[0].EndPoint);
                    Point3d start = segmentFullList[0].StartPoint;
                    Point3d end = segmentFullList[0].EndPoint;
                    segmentFullList.RemoveAt(0);
                    for (int j = 0; j < segmentFullList.Count; j++)
                    {
                        // Only segments of the chain's category can join it.
                        if (segmentFullList[j].Category == category)
                        {
                            // A segment attaches at the end when one of its points lies within
                            // fuzzDistance of the chain's end, and its other point becomes the new
                            // end. For example, with a chain (0,0)-(1,0) and a segment
                            // (2,0)-(1,0), the segment's EndPoint matches, so (2,0) is appended.
                            if (segmentFullList[j].StartPoint.DistanceTo(end) <= fuzzDistance)
                            {
                                end = segmentFullList[j].EndPoint;
                                lineCollection.Add(end);
                                pm.MeterProgress();
                                
                                segmentFullList.RemoveAt(j);
                                // Setting j to -1 makes the loop restart at 0 after the increment,
                                // because the chain's ends have moved and segments passed over
                                // earlier may now connect.
                                j = -1;
                            }
                            else if (segmentFullList[j].EndPoint.DistanceTo(end) <= fuzzDistance)
                            {
                                end = segmentFullList[j].StartPoint;
                                lineCollection.Add(end);
                                pm.MeterProgress();
                                
                                segmentFullList.RemoveAt(j);
                                j = -1;
                            }
                            else if(segmentFullList[j].StartPoint.DistanceTo(start) <= fuzzDistance)
                            {
                                // A segment that matches the chain's start prepends its far point,
                                // which keeps the points in order along the string.
                                start = segmentFullList[j].EndPoint;
                                lineCollection.Insert(0, start);
                                pm.MeterProgress();
                                
                                segmentFullList.RemoveAt(j);
                                j = -1;
                            }
                            else if (segmentFullList[j].EndPoint.DistanceTo(start) <= fuzzDistance)
                            {
                                start = segmentFullList[j].StartPoint;
                                lineCollection.Insert(0, start);
                                pm.MeterProgress();
                                
                                segmentFullList.RemoveAt(j);
                                j = -1;
                            }
                        }

                    }
                    // The polyline is open and runs through the points in chain order. At a
                    // junction of three or more strings of one category, only the first match
                    // found is followed, and the remaining segments start new strings.
                    using (Polyline3d line3d = new Polyline3d(Poly3dType.SimplePoly, lineCollection, false))
                    {
                        // Database defaults are applied first, so the explicit layer set after
                        // appending overrides the default current layer.
                        line3d.SetDatabaseDefaults();
                        
                        
                                blockTableRecord.AppendEntity(line3d);

                        // String styling 
                        if (category == SegmentCategory.Top)
                            line3d.SetLayerId(topLayerId, true);

                        else if (category == SegmentCategory.Toe)
                            line3d.SetLayerId(toeLayerId, true);

                        else if (category == SegmentCategory.Valley)
                            line3d.SetLayerId(valleyLayerId, true);

                        else if (category == SegmentCategory.Ridge)
                            line3d.SetLayerId(ridgeLayerId, true);

                        else if (category == SegmentCategory.Edge)
                            line3d.SetLayerId(edgeLayerId, true);

                        else
                            line3d.SetLayerId(unknownLayerId, true);


                        // Registering the new polyline with the transaction keeps it in the
                        // drawing when the transaction commits.
                        tr.AddNewlyCreatedDBObject(line3d, true);
                    }

                }
                // Commit transaction
                tr.Commit();
            }
            // Stopping the meter here ends the last stage; ExtractGradeSegments disposes the meter
            // afterwards.
            pm.Stop();
        }
        
         
        
    }
}
