/*
 * Converts a Civil 3D profile into lightweight polylines in model space that trace it in the
 * profile view's drawing coordinates. Entities are walked in start-station order. Tangents add
 * their two end points, and circular and parabolic curves are sampled at a fixed station spacing,
 * with every station/elevation pair mapped through
 * C3Dcalc.StationElevationToProfileViewCoordinate. A gap before an entity can close the current
 * polyline, which then takes its layer from GetProfileLayerIdFromSetting, and a new one starts. An
 * optional weeding pass then thins each polyline, all within one transaction under a document
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using Autodesk.AutoCAD.EditorInput;

/// <summary>
/// Both methods are static and hold no state; the layer lookup is shared by every place where a
/// finished polyline is appended.
/// </summary>
public class C3Dextract
{
    /// <summary>
    /// Draws the profile as one or more polylines in model space and returns them already added to
    /// the drawing. Any exception is written to the editor and ends the work. In that case the list
    /// is emptied, and nothing is committed.
    /// </summary>
    public static List<Polyline> ExtractPolylineFromProfileView(ProfileViewStatic profileViewStatic, ObjectId profileId, double curveApproximationDistance, ExtractProfileLayerSettings profileLayerSettings = ExtractProfileLayerSettings.None, bool weedPolyline = false, double weedMaxAngle = 0.1, double weedMinDistance = 1.0, bool fillPolylineGaps = false, double fillPolylineGapDistance = 1.0)
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        // The editor is only used to report an exception caught below.
        Editor ed = doc.Editor;

        List<Polyline> result = new List<Polyline>();

        // Declared outside the try so the catch can release the lock if it was taken before the
        // failure.
        DocumentLock docLock = null;
        try
        {
            // The lock covers the model space writes and is released after the transaction block
            // ends, or in the catch.
            docLock = doc.LockDocument();
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {

                BlockTable blockTable = (BlockTable)tr.GetObject(Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead);
                // Opened for write because each finished polyline is appended here.
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                tr.GetObject(profileViewStatic.ObjectId, OpenMode.ForRead);
                Profile profile = tr.GetObject(profileId, OpenMode.ForRead) as Profile;

                // profile origin
                Point3d profileOrigin = new Point3d(profileViewStatic.BasePoint.X, profileViewStatic.BasePoint.Y - profileViewStatic.ElevationMin, 0);

                // If the id does not open as a Profile, nothing is drawn, but the transaction is
                // still committed and an empty list is returned.
                if (profile != null)
                {
                    // OK - get the list of entities forming the profile and draw them on model space
                    List<ProfileEntity> ProfileEntities = profile.Entities.OrderBy(x => x.StartStation).ToList();

                    // Stays null until the first entity arrives, so a profile with no entities
                    // appends nothing.
                    Polyline profilePolyline = null;

                    foreach (ProfileEntity pEntity in ProfileEntities)
                    {
                        // create a polyline first
                        if (profilePolyline == null)
                            profilePolyline = new Polyline();

                        // The gap check only applies when the current polyline already has
                        // vertices; a freshly started one simply receives this entity.
                        if (profilePolyline.NumberOfVertices > 0)
                        {
                            // Check if great than 0.001 distance from last point
                            // get last vertex of polyline
                            Point2d lastVertex = profilePolyline.GetPoint2dAt(profilePolyline.NumberOfVertices - 1);
                            Point2d startOfPEntity = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, pEntity.StartStation, pEntity.StartElevation);
                            Vector2d distanceVectorToEntity = lastVertex.GetVectorTo(startOfPEntity);
                            // Ends closer than 0.001 drawing units count as continuous, so the
                            // entity extends the same polyline.
                            if (distanceVectorToEntity.Length > 0.001)
                            {
                                // With filling on, only a gap larger than fillPolylineGapDistance
                                // splits the polyline; a smaller one is bridged by the straight
                                // segment from the last vertex to this entity's start. For
                                // example, with a distance of 1.0, a gap of 0.4 is bridged and a
                                // gap of 2.5 splits.
                                if (fillPolylineGaps)
                                {
                                    if (distanceVectorToEntity.Length > fillPolylineGapDistance)
                                    {
                                        // there is gap between the start of this polyline and the end of the vertex
                                        // lets fill in the gap by ending this polyline and starting another
                                        ObjectId LayerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);
                                        // A null id means the polyline keeps its default layer.
                                        if (LayerId != ObjectId.Null)
                                            profilePolyline.LayerId = LayerId;
                                        modelSpace.AppendEntity(profilePolyline);
                                        // Registering the polyline with the transaction makes it
                                        // part of the commit; it is also kept in the returned
                                        // list.
                                        tr.AddNewlyCreatedDBObject(profilePolyline, true);
                                        result.Add(profilePolyline);
                                        // The new polyline begins with this entity's vertices.
                                        profilePolyline = new Polyline();
                                    }
                                }
                                else
                                {
                                    // With filling off, any gap over 0.001 ends the current
                                    // polyline.
                                    ObjectId LayerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);
                                    if (LayerId != ObjectId.Null)
                                        profilePolyline.LayerId = LayerId;
                                    modelSpace.AppendEntity(profilePolyline);
                                    tr.AddNewlyCreatedDBObject(profilePolyline, true);
                                    result.Add(profilePolyline);
                                    profilePolyline = new Polyline();
                                }
                            }

                        }

                        // Only these four entity types add vertices; any other type is skipped and
                        // the current polyline carries on to the next entity.
                        if (pEntity.EntityType == ProfileEntityType.Tangent)
                        {
                            // add a straight line
                            ProfileTangent ProfileTangent = pEntity as ProfileTangent;
                            if (ProfileTangent != null)
                            {
                                var start = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileTangent.StartStation, ProfileTangent.StartElevation);
                                var end = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileTangent.EndStation, ProfileTangent.EndElevation);

                                // Each entity adds its own start point, so where entities meet end
                                // to end the shared point appears twice in a row. Weeding with a
                                // positive weedMinDistance removes the repeat.
                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, start, 0.0, 0.0, 0.0);
                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, end, 0.0, 0.0, 0.0);

                            }

                        }
                        else if (pEntity.EntityType == ProfileEntityType.Circular)
                        {
                            // add a circular

                            ProfileCircular ProfileCircular = pEntity as ProfileCircular;
                            if (ProfileCircular != null)
                            {
                                var start = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileCircular.StartStation, ProfileCircular.StartElevation);
                                var end = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileCircular.EndStation, ProfileCircular.EndElevation);

                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, start, 0.0, 0.0, 0.0);

                                // Interior samples fall at start + d, start + 2d, … while still
                                // short of the entity's length, and the true end is added after
                                // the loop. For example, length 25 with d = 10 samples offsets 10
                                // and 20, then adds the end at 25. curveApproximationDistance must
                                // be positive for the loop to advance.
                                for (double i = curveApproximationDistance; i < (ProfileCircular.EndStation - ProfileCircular.StartStation); i += curveApproximationDistance)
                                {
                                    double Chainage = ProfileCircular.StartStation + i;
                                    // Interior elevations come from the whole profile at that
                                    // station and go through the same view mapping as the end
                                    // points.
                                    double Elevation = profile.ElevationAt(Chainage);
                                    Point2d profileViewPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, Chainage, Elevation);
                                    profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, profileViewPoint, 0.0, 0.0, 0.0);
                                }

                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, end, 0.0, 0.0, 0.0);

                            }

                        }
                        else if (pEntity.EntityType == ProfileEntityType.ParabolaAsymmetric)
                        {
                            // add an asymmetric parabola

                            ProfileParabolaAsymmetric ProfileParabolaAsymmetric = pEntity as ProfileParabolaAsymmetric;
                            if (ProfileParabolaAsymmetric != null)
                            {
                                var start = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileParabolaAsymmetric.StartStation, ProfileParabolaAsymmetric.StartElevation);
                                var end = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileParabolaAsymmetric.EndStation, ProfileParabolaAsymmetric.EndElevation);

                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, start, 0.0, 0.0, 0.0);


                                // Sampled the same way as the circular case.
                                for (double i = curveApproximationDistance; i < (ProfileParabolaAsymmetric.EndStation - ProfileParabolaAsymmetric.StartStation); i += curveApproximationDistance)
                                {
                                    double Chainage = ProfileParabolaAsymmetric.StartStation + i;
                                    double Elevation = profile.ElevationAt(Chainage);
                                    Point2d profileViewPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, Chainage, Elevation);
                                    profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, profileViewPoint, 0.0, 0.0, 0.0);
                                }
                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, end, 0.0, 0.0, 0.0);

                            }

                        }
                        else if (pEntity.EntityType == ProfileEntityType.ParabolaSymmetric)
                        {
                            // add a symmetric parabola

                            ProfileParabolaSymmetric ProfileParabolaSymmetric = pEntity as ProfileParabolaSymmetric;
                            if (ProfileParabolaSymmetric != null)
                            {
                                var start = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileParabolaSymmetric.StartStation, ProfileParabolaSymmetric.StartElevation);
                                var end = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, ProfileParabolaSymmetric.EndStation, ProfileParabolaSymmetric.EndElevation);

                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, start, 0.0, 0.0, 0.0);

                                // Sampled the same way as the circular case.
                                for (double i = curveApproximationDistance; i < (ProfileParabolaSymmetric.EndStation - ProfileParabolaSymmetric.StartStation); i += curveApproximationDistance)
                                {
                                    double Chainage = ProfileParabolaSymmetric.StartStation + i;
                                    double Elevation = profile.ElevationAt(Chainage);
                                    Point2d profileViewPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, Chainage, Elevation);
                                    profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, profileViewPoint, 0.0, 0.0, 0.0);
                                }


                                profilePolyline.AddVertexAt(profilePolyline.NumberOfVertices, end, 0.0, 0.0, 0.0);

                            }

                        }
                    }

                    // append this polyline in model space and open for editing
                    if (profilePolyline != null && profilePolyline.NumberOfVertices > 0)
                    {
                        // The last polyline still open after the loop is appended here, but only
                        // if it received any vertices.
                        ObjectId LayerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);
                        if (LayerId != ObjectId.Null)
                            profilePolyline.LayerId = LayerId;
                        modelSpace.AppendEntity(profilePolyline);
                        tr.AddNewlyCreatedDBObject(profilePolyline, true);
                        result.Add(profilePolyline);
                        profilePolyline = null;
                    }

                    // Weeding runs after every polyline has been appended, so it edits objects
                    // already in model space.
                    if (weedPolyline)
                    {
                        foreach (Polyline polyline in result)
                        {
                            // Opened for write so vertices can be removed, and returned to read
                            // afterwards.
                            polyline.UpgradeOpen();
                            // remove vertices that are close together
                            for (int i = 0; i < polyline.NumberOfVertices - 2; i++)
                            {
                                // The loop bound is re-read on every pass as vertices are removed,
                                // so vertex i + 2 always exists. The first and last vertices are
                                // never removed.
                                Point2d firstVertex = polyline.GetPoint2dAt(i);
                                Point2d secondVertex = polyline.GetPoint2dAt(i + 1);

                                Vector2d distanceFromPoint = firstVertex.GetVectorTo(secondVertex);
                                if (distanceFromPoint.Length < weedMinDistance)
                                {
                                    // remove the second point
                                    polyline.RemoveVertexAt(i + 1);
                                    // Stepping back makes the same first vertex be compared with
                                    // the vertex that has moved up into i + 1. For example, with a
                                    // minimum of 1 and vertices (0,0), (0.4,0), (0.8,0), (3,0),
                                    // both (0.4,0) and (0.8,0) go, and (0,0) is then tested
                                    // against (3,0).
                                    i--;
                                }
                                else
                                {

                                    // find angle tangent to the path between these two points vector between new vertices to the  VECTOR ANGLE
                                    Vector2d nextSegment = secondVertex.GetVectorTo(polyline.GetPoint2dAt(i + 2));
                                    // GetAngleTo gives the unsigned angle in radians between the
                                    // two successive segments. Below weedMaxAngle, by default 0.1
                                    // rad or about 5.7 degrees, the middle vertex counts as almost
                                    // collinear and is removed.
                                    double angle = distanceFromPoint.GetAngleTo(nextSegment);
                                    if (angle < weedMaxAngle)
                                    {
                                        // There is no step back here, so the next pass starts from
                                        // the following index.
                                        polyline.RemoveVertexAt(i + 1);
                                    }
                                }

                            }
                            polyline.DowngradeOpen();
                        }
                    }
                }

                // commit changes
                tr.Commit();
            }
            // Reached only when everything succeeded, after the transaction has been committed and
            // disposed.
            docLock.Dispose();
        }
        catch (System.Exception ex)
        {
            // Polylines already in the list were only appended inside the transaction that is not
            // committed, so the caller gets an empty list.
            result.Clear();
            ed.WriteMessage("\nError extracting profile: " + ex.Message + "\n");
            if (docLock != null)
                docLock.Dispose();
        }

        return result;

    }

    /// <summary>
    /// Maps the layer setting to a layer id. ObjectId.Null tells the caller to keep the polyline's
    /// default layer; None and any other value fall through the switch and return it.
    /// </summary>
    public static ObjectId GetProfileLayerIdFromSetting(Transaction tr, ExtractProfileLayerSettings profileLayerSettings, Profile profile)
    {
        ObjectId LayerID = ObjectId.Null;
        switch (profileLayerSettings)
        {
            // Uses the layer named by the Line display style of the profile's style. If the style
            // does not open as a ProfileStyle, the id stays null.
            case ExtractProfileLayerSettings.Style:
                // lookup profile style and try to get layer and color info
                ProfileStyle profileStyle = tr.GetObject(profile.StyleId, OpenMode.ForRead) as ProfileStyle;
                if (profileStyle != null)
                {
                    // get layer name from the line display style of the profile
                    ProfileDisplayStyle dispStyleLine = profileStyle.GetDisplayStyleProfile(ProfileDisplayStyleProfileType.Line);
                    ObjectId LayerId = AcadTools.GetLayerIdFromName(dispStyleLine.Layer);
                    LayerID = LayerId;
                }
                break;
            case ExtractProfileLayerSettings.SourceName:
                // Uses a layer named after the profile, with colour index 7. This runs for every
                // polyline appended, so each piece of one profile gets the same layer.
                LayerID = AcadTools.CreateLayer(profile.Name, 7); // create/get layer - make white

                // The profile's own layer is taken only if no layer is returned.
                if (LayerID == ObjectId.Null)
                    LayerID = profile.LayerId;
                break;
        }

        return LayerID;

    }
}
