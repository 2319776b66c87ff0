using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.IO;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Autodesk.Civil.DatabaseServices.Styles;

using System.ComponentModel;

#if _8_0
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
#else
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.PropertyData;
#endif
using Autodesk.AutoCAD.ApplicationServices;
using static LanleLin.C3Dprompts;

namespace DaldaVel
{
    public class StringExtractor
    {
        private List<SegmentInfo> segmentFullList = new List<SegmentInfo>();
        public void ExtractGradeSegments()
        {
            if (!Tools.CheckEntitlements()) return;
            ProgressMeter pm = new ProgressMeter();
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor editor = doc.Editor;



            double gradientThreshold = 12.0; // Change this value according to your requirement
            double normalThreshold = 0.001; // Define your normal threshold
            double fuzzDistance = 0.001; // Define your fuzz distance

            if (CheckObjectsOnLayers(db))
            {
                PromptKeywordOptions ClearLayersQuestion = new PromptKeywordOptions("\nWould you like to delete existing strings before generating new ones (deletes data on 0-CYVOTOR_ layers)?");
                ClearLayersQuestion.Keywords.Add("Yes");
                ClearLayersQuestion.Keywords.Add("No");

                PromptResult ClearLayersResult = doc.Editor.GetKeywords(ClearLayersQuestion);
                if (ClearLayersResult.Status != PromptStatus.OK) return;

                if (ClearLayersResult.StringResult == "Yes")
                {
                    ClearObjectsOnLayers(db);
                }
            }
            var fuzzdistresult = LanleLin.HelperPrompt.GetDoubleFuzzDistance(editor, fuzzDistance);
            if (fuzzdistresult.Item1 == PromptStatus.Cancel) { return; }
            fuzzDistance = fuzzdistresult.Item2;

            // Prompt the user for input for gradient threshold
            PromptDoubleOptions gradOpt = new PromptDoubleOptions($"\nEnter the gradient(typ. 12%) split for toes and tops (, default: {gradientThreshold}): ");
            gradOpt.AllowNone = true;
            PromptDoubleResult grad = doc.Editor.GetDouble(gradOpt);
            if (grad.Status == PromptStatus.Cancel)
            {
                return;
            }
            else if (grad.Status == PromptStatus.OK)
            {
                gradientThreshold = grad.Value;
            }
            // Prompt the user for input for Normal threshold


            PromptDoubleOptions pdo = new PromptDoubleOptions($"\nEnter the normal threshold (change in triangle slope) (default: {normalThreshold}): ");
            pdo.AllowNone = true;
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status == PromptStatus.Cancel)
            {
                return;
            }
            else if (pdr.Status == PromptStatus.OK)
            {
                normalThreshold = pdr.Value;
            }


            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {


                PromptKeywordOptions pko = new PromptKeywordOptions("\nUse a TinSurface or 3D faces? ");
                pko.Keywords.Add("Faces");
                pko.Keywords.Add("TinSurface");
                pko.Keywords.Add("Help");
                PromptResult pr = doc.Editor.GetKeywords(pko);
                if (pr.Status != PromptStatus.OK) return;


                if (grad.Status == PromptStatus.Cancel)
                {
                    return;
                }
                //if help then print help to prompt
                else if (pr.StringResult == "Help")
                {
                    editor.WriteMessage("\nThis tool will extract strings from a design TinSurface or 3D faces,\n it will analyse the triangles and extract the strings based on the gradient threshold and normal threshold you set.\n It will not work for survey or highly irregular triangles\nIf you find you are getting lots of zig zagging lines on curves try decreasing your normal threshold by a factor of 10 (i.e 0.01 becomes 0.001)\nIf your tops and toes are not splitting correctly. try decreasing/increasing your gradient threshold in steps of 2% \nOnly increase fuzz distance for highly irregular triangulations");
                    return;
                }
                else if (pr.StringResult == "TinSurface")
                {

                    var srfId = LanleLin.C3Dprompts.PickSurface();
                    if (srfId != null)
                    {
                        TinSurface tinSurface = (TinSurface)tr.GetObject(srfId.ObjectId, OpenMode.ForRead);
                        TinSurfaceTriangleCollection tinSurfaceTriangleCollection = tinSurface.Triangles;
                        pm.SetLimit(tinSurfaceTriangleCollection.Count);
                        pm.Start("Processing Triangles");
                        foreach (TinSurfaceTriangle triangle in tinSurfaceTriangleCollection)
                        {
                            pm.MeterProgress();
                            Point3dCollection points = new Point3dCollection();
                            points.Add(triangle.Vertex1.Location);
                            points.Add(triangle.Vertex2.Location);
                            points.Add(triangle.Vertex3.Location);

                            Autodesk.AutoCAD.Geometry.Vector3d normal = Tools.GetPointsNormal(points[0], points[1], points[2]);

                            double faceSlope = 100 / (normal.Z / Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y));
                            double centroidZ = (points[0].Z + points[1].Z + points[2].Z)/3;

                            // Extract the edges
                            for (short i = 0; i < 3; i++)
                            {
                                Point3d startPoint = points[i];
                                Point3d endPoint = points[(i + 1) % 3];

                                Point3d midpoint = new Point3d((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2, (startPoint.Z + endPoint.Z) / 2);

                                SegmentInfo segmentInfo = new SegmentInfo()
                                {
                                    StartPoint = startPoint,
                                    EndPoint = endPoint,
                                    MidPoint = midpoint,
                                    Normal1 = normal,
                                    centroidZ1 = centroidZ,
                                    faceGrade1 = faceSlope,
                                };
                                segmentFullList.Add(segmentInfo);
                            }

                        }
                        pm.Stop();




                    }

                }

                else if (pr.StringResult == "Faces")
                {

                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\nSelect 3D faces to analyse: ";
                    pso.MessageForRemoval = "\nSelect 3D faces to remove from analysis: ";
                    PromptSelectionResult psr = doc.Editor.GetSelection();


                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] solidIds = psr.Value.GetObjectIds();


                        pm.SetLimit(solidIds.Length);
                        pm.Start("Processing Triangles");
                        foreach (ObjectId id in solidIds)
                        {

                            pm.MeterProgress();
                            Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);

                            if (ent.GetType() == typeof(Face))
                            {
                                Autodesk.AutoCAD.DatabaseServices.Face entityFace = (Autodesk.AutoCAD.DatabaseServices.Face)tr.GetObject(id, OpenMode.ForRead);
                                AnalyzeAndAddSegments(entityFace, gradientThreshold);
                            }
                        }
                        pm.Stop();

                    }

                }


                tr.Commit();
            }

            // Remove adjacent duplicates
            GroupSegmentsByMidpoint(normalThreshold, pm);
            // Categorize segments

            CategorizeSegments(gradientThreshold, normalThreshold, pm);
            // Check and create layers if not existing
            if (segmentFullList.Count > 0)
            {

                CheckAndCreateLayers(db);
                doc.Editor.WriteMessage("\nAnalysis Complete, strings have been extracted to 0-CYVOTOR_ layers.");
                // Call the function to draw lines
                DrawStrings(doc, db, pm, editor, fuzzDistance);
            }
            else
            {
                doc.Editor.WriteMessage("\nNo strings were found, please try again with different settings.");
            }

            pm.Dispose();

        }





        private void ClearObjectsOnLayers(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (lt != null)
                {
                    foreach (ObjectId layerId in lt)
                    {
                        LayerTableRecord ltr = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;

                        if (ltr != null)
                        {
                            // Check if the layer name starts with "0-CYVOTOR_"
                            if (ltr.Name.StartsWith("0-CYVOTOR_"))
                            {
                                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                                if (bt != null)
                                {
                                    foreach (ObjectId btrId in bt)
                                    {
                                        BlockTableRecord btr = tr.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                                        if (btr != null)
                                        {
                                            foreach (ObjectId entityId in btr)
                                            {
                                                Entity entity = tr.GetObject(entityId, OpenMode.ForRead) as Entity;

                                                if (entity != null && entity.LayerId == layerId)
                                                {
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
                }

                tr.Commit();
            }
        }




        //check if there are any objects on the layers
        private bool CheckObjectsOnLayers(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (lt != null)
                {
                    foreach (ObjectId layerId in lt)
                    {
                        LayerTableRecord ltr = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;

                        if (ltr != null)
                        {
                            // Check if the layer name starts with "0-CYVOTOR_"
                            if (ltr.Name.StartsWith("0-CYVOTOR_"))
                            {
                                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                                if (bt != null)
                                {
                                    foreach (ObjectId btrId in bt)
                                    {
                                        BlockTableRecord btr = tr.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                                        if (btr != null)
                                        {
                                            foreach (ObjectId entityId in btr)
                                            {
                                                Entity entity = tr.GetObject(entityId, OpenMode.ForRead) as Entity;

                                                if (entity != null && entity.LayerId == layerId)
                                                {
                                                    return true;
                                                }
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
            return false;
        }





        private void CheckAndCreateLayers(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // Check and create layers for Top, Toe, Valley, Ridge, Edge and Unknown
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Top", Color.FromColorIndex(ColorMethod.ByAci, 4)); // Default color is cyan (color index 4)
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Toe", Color.FromColorIndex(ColorMethod.ByAci, 2)); // Default color is yellow (color index 2)
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Valley", Color.FromColorIndex(ColorMethod.ByAci, 3)); // Default color is green (color index 3)
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Ridge", Color.FromColorIndex(ColorMethod.ByAci, 5)); // Default color is blue (color index 5)
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Edge", Color.FromColorIndex(ColorMethod.ByAci, 6)); // Default color is magenta (color index 6)
                CreateLayerIfNotExists(tr, lt, "0-CYVOTOR_Unknown", Color.FromColorIndex(ColorMethod.ByAci, 6)); // Default color is magenta (color index 6)

                tr.Commit();
            }
        }





        private void CreateLayerIfNotExists(Autodesk.AutoCAD.DatabaseServices.Transaction tr, LayerTable layerTable, string layerName, Color color)
        {
            if (!layerTable.Has(layerName))
            {
                LayerTableRecord layer = new LayerTableRecord();
                layer.Name = layerName;
                layer.Color = color;
                layerTable.UpgradeOpen();
                layerTable.Add(layer);
                tr.AddNewlyCreatedDBObject(layer, true);
            }
        }




        private void GroupSegmentsByMidpoint(double normalThreshold, ProgressMeter pm)
        {


            List<SegmentInfo> compareList = new List<SegmentInfo>();
            pm.Stop();
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Removing Duplicates");
            while (segmentFullList.Count > 0)
            {
                pm.MeterProgress();
                var currentSegment = segmentFullList[0];
                segmentFullList.RemoveAt(0);

                SegmentInfo segmentResult = segmentFullList.FirstOrDefault(s => s.MidPoint == currentSegment.MidPoint && !ReferenceEquals(s, currentSegment));

                if (segmentResult != null)
                {
                    currentSegment.Normal2 = segmentResult.Normal1;
                    currentSegment.centroidZ2 = segmentResult.centroidZ1;
                    currentSegment.faceGrade2 = segmentResult.faceGrade1;
                    segmentFullList.Remove(segmentResult);
                    pm.MeterProgress();
                    bool isSimilar = AreNormalsSimilar(currentSegment.Normal1, currentSegment.Normal2, normalThreshold);
                    if (isSimilar)
                    {
                        segmentFullList.Remove(currentSegment);

                    }
                    else
                    {
                        compareList.Add(currentSegment);
                    }

                }
                else //it's an edge
                {
                    currentSegment.Category = SegmentCategory.Edge;
                    compareList.Add(currentSegment);
                }
            }
            pm.Stop();
            segmentFullList = compareList;

            compareList = null;


        }




        private void AnalyzeAndAddSegments(Face face, double gradientThreshold)
        {
            // Calculate the face normal

            Autodesk.AutoCAD.Geometry.Vector3d faceNormal = Tools.GetFaceNormal(face);

            // Calculate the face angles and slopes
            double dotProductX = faceNormal.X;
            double dotProductY = faceNormal.Y;
            double dotProductZ = faceNormal.Z;
            double faceGrad = 100 / (dotProductZ / Math.Sqrt(dotProductX * dotProductX + dotProductY * dotProductY));

            Point3d pt1 = face.GetVertexAt(0);
            Point3d pt2 = face.GetVertexAt(1);
            Point3d pt3 = face.GetVertexAt(2);
            double centroid = (pt1.Z + pt2.Z + pt3.Z) / 3;

            // Extract the edges
            for (short i = 0; i < 3; i++)
            {
                Point3d startPoint = face.GetVertexAt(i);
                Point3d endPoint = face.GetVertexAt((short)((i + 1) % 3));

                Point3d midpoint = new Point3d((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2, (startPoint.Z + endPoint.Z) / 2);

                SegmentInfo segmentInfo = new SegmentInfo()
                {
                    StartPoint = startPoint,
                    EndPoint = endPoint,
                    MidPoint = midpoint,
                    Normal1 = faceNormal,
                    centroidZ1 = centroid,
                    faceGrade1 = faceGrad,
                };
                segmentFullList.Add(segmentInfo);
            }
        }




        private void CategorizeSegments(double gradientThreshold, double normalThreshold, ProgressMeter pm)
        {

            pm.Stop();
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Categorizing Segments");
            foreach (SegmentInfo segment in segmentFullList)
            {
                pm.MeterProgress();
                if (segment.Category == SegmentCategory.Edge)
                {
                    continue; //skips the edges as their category is already set.
                }
                // Check if both faces are on the same side of the threshold
                if (segment.faceGrade1 > gradientThreshold && segment.faceGrade2 > gradientThreshold || (segment.faceGrade1 < gradientThreshold && segment.faceGrade2 < gradientThreshold))
                {
                    if (segment.MidPoint.Z > (segment.centroidZ1 + segment.centroidZ2) / 2) //the edge sits above both faces, then it's a ridge
                    {
                        segment.Category = SegmentCategory.Ridge;
                    }
                    else
                    {
                        segment.Category = SegmentCategory.Valley;
                    }

                }
                //if one face is greater than the threshold and the other is lower
                else if (segment.faceGrade1 > gradientThreshold || segment.faceGrade2 > gradientThreshold)
                {
                    segment.Category = SegmentCategory.Unknown;


                    if (segment.faceGrade1 > gradientThreshold)


                        if (segment.centroidZ1 > segment.centroidZ2) //the steeper face is the higher one, then it's a top
                        {
                            segment.Category = SegmentCategory.Top;
                        }
                        else //it's a toe
                        {
                            segment.Category = SegmentCategory.Toe;
                        }
                    else if (segment.faceGrade2 > gradientThreshold)

                        if (segment.centroidZ2 > segment.centroidZ1) //the steeper face is the higher one, then it's a top
                        {
                            segment.Category = SegmentCategory.Top;
                        }
                        else //it's a toe
                        {
                            segment.Category = SegmentCategory.Toe;
                        }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
            pm.Stop();
        }




        private bool AreNormalsSimilar(Autodesk.AutoCAD.Geometry.Vector3d normal1, Autodesk.AutoCAD.Geometry.Vector3d normal2, double normalThreshold)
        {
            double dotProduct = normal1.DotProduct(normal2) - 1;
            if (Math.Abs(dotProduct) < normalThreshold)
            {
                return true;

            }
            else
            {
                return false;

            }
        }





        private void DrawStrings(Autodesk.AutoCAD.ApplicationServices.Document doc, Autodesk.AutoCAD.DatabaseServices.Database db, ProgressMeter pm, Editor editor, double fuzzDistance)
        {
            pm.SetLimit(segmentFullList.Count);
            pm.Start("Constructing Strings");
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId top = ObjectId.Null;
                ObjectId toe = ObjectId.Null;
                ObjectId valley = ObjectId.Null;
                ObjectId ridge = ObjectId.Null;
                ObjectId edge = ObjectId.Null;
                ObjectId unknown = ObjectId.Null;

                // Get the layer table
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

                // Check if the layer table is not null
                if (lt != null)
                {
                    try
                    {
                        top = lt["0-CYVOTOR_Top"];
                        toe = lt["0-CYVOTOR_Toe"];
                        valley = lt["0-CYVOTOR_Valley"];
                        ridge = lt["0-CYVOTOR_Ridge"];
                        edge = lt["0-CYVOTOR_Edge"];
                        unknown = lt["0-CYVOTOR_Unknown"];
                    }
                    catch
                    {
                        editor.WriteMessage("\nError: One or more of the required layers are missing, please run the tool again.");
                        return;

                    }


                }
                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord bloRcd = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                while (segmentFullList.Count > 0)
                {
                    pm.MeterProgress();
                    SegmentCategory currentcategory = segmentFullList[0].Category;
                    Point3dCollection points = new Point3dCollection();
                    points.Add(segmentFullList[0].StartPoint);
                    points.Add(segmentFullList[0].EndPoint);
                    Point3d firststartPoint = segmentFullList[0].StartPoint;
                    Point3d endPoint = segmentFullList[0].EndPoint;


                    segmentFullList.RemoveAt(0);
                    for (int iteration = 0; iteration < segmentFullList.Count; iteration++)
                    {
                        if (segmentFullList[iteration].Category == currentcategory)
                        {
                            if (segmentFullList[iteration].StartPoint.DistanceTo(endPoint) <= fuzzDistance)
                            {
                                endPoint = segmentFullList[iteration].EndPoint;
                                points.Add(endPoint);
                                pm.MeterProgress();
                                segmentFullList.RemoveAt(iteration);
                                iteration = -1;
                            }
                            else if (segmentFullList[iteration].EndPoint.DistanceTo(endPoint) <= fuzzDistance)
                            {
                                endPoint = segmentFullList[iteration].StartPoint;
                                points.Add(endPoint);
                                pm.MeterProgress();
                                segmentFullList.RemoveAt(iteration);
                                iteration = -1;
                            }
                            else if (segmentFullList[iteration].StartPoint.DistanceTo(firststartPoint) <= fuzzDistance)
                            {
                                firststartPoint = segmentFullList[iteration].EndPoint;
                                points.Insert(0, firststartPoint);
                                pm.MeterProgress();
                                segmentFullList.RemoveAt(iteration);
                                iteration = -1;
                            }
                            else if (segmentFullList[iteration].EndPoint.DistanceTo(firststartPoint) <= fuzzDistance)
                            {
                                firststartPoint = segmentFullList[iteration].StartPoint;
                                points.Insert(0, firststartPoint);
                                pm.MeterProgress();
                                segmentFullList.RemoveAt(iteration);
                                iteration = -1;
                            }
                        }
                    }


                    // Create a polyline from the joined points

                    using (Autodesk.AutoCAD.DatabaseServices.Polyline3d polyline = new Autodesk.AutoCAD.DatabaseServices.Polyline3d(Poly3dType.SimplePoly, points, false))
                    {
                        polyline.SetDatabaseDefaults();
                        bloRcd.AppendEntity(polyline);
                        // Set properties and layer for the line
                        if (currentcategory == SegmentCategory.Top)
                        {

                            polyline.SetLayerId(top, true);
                        }
                        else if (currentcategory == SegmentCategory.Toe)
                        {

                            polyline.SetLayerId(toe, true);
                        }
                        else if (currentcategory == SegmentCategory.Valley)
                        {
                            polyline.SetLayerId(valley, true);
                        }
                        else if (currentcategory == SegmentCategory.Ridge)
                        {
                            polyline.SetLayerId(ridge, true);
                        }
                        else if (currentcategory == SegmentCategory.Edge)
                        {
                            polyline.SetLayerId(edge, true);
                        }
                        else
                        {
                            polyline.SetLayerId(unknown, true);
                        }
                        tr.AddNewlyCreatedDBObject(polyline, true);
                    }


                }
                // Commit changes after creating all lines
                tr.Commit();
            }
            pm.Stop();
        }
    }
}
