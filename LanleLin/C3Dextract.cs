using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;

namespace LanleLin
{
    /// <summary>
    /// Turns Civil 3D profiles into model space polylines drawn in profile view coordinates.
    /// </summary>
    public class C3Dextract
    {
        /// <summary>
        /// Extract Profile in profile view
        /// </summary>
        /// <param name="profileViewStatic"> ProfileViewStatic T get info on profile view</param>
        /// <param name="profileId"> the profile</param>
        /// <param name="curveApproximationDistance"> the breakup of an arc (curve)</param>
        /// <returns></returns>
        public static List<Polyline> ExtractPolylineFromProfileView(ProfileViewStatic profileViewStatic, ObjectId profileId, double curveApproximationDistance, ExtractProfileLayerSettings profileLayerSettings = ExtractProfileLayerSettings.None, Boolean weedPolyline = false, double weedMaxAngle = 0.1, double weedMinDistance = 1.0, bool fillPolylineGaps = false, double fillPolylineGapDistance = 1.0)
        {

            // Works on the active document; the profile view and profile must belong to it.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Polylines are added here in the order they are appended to model space; the list
            // is emptied if an exception stops the work part way.
            List<Polyline> extPol = new List<Polyline>();

            //Get the Document database lock
            try
            {
                // The document lock is needed because model space is opened for write, for example
                // when called from a modeless context.
                using (DocumentLock docLock = doc.LockDocument())
                {
                    //Get model space for appending new polyline to modelspace
                    using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        BlockTable blkTbl = tr.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                        // Model space is opened for write because every finished polyline is
                        // appended to it.
                        BlockTableRecord btr = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        ProfileView profView = tr.GetObject(profileViewStatic.ObjectId, OpenMode.ForRead) as ProfileView;

                        Profile profile = tr.GetObject(profileId, OpenMode.ForRead) as Profile;

                        //calculate base point for the polyline
                        Point3d basePoint = new Point3d(profileViewStatic.BasePoint.X, profileViewStatic.BasePoint.Y - profileViewStatic.ElevationMin, 0);

                        //Test if profile is not null
                        if (profile != null)
                        {
                            //Get Entities of profile
                            ProfileEntityCollection profEntities = profile.Entities;

                            //Order Entities from low to high stations
                            List<ProfileEntity> orderedEntities = profEntities.OrderBy(x => x.StartStation).ToList();

                            Polyline pl = null;

                            //loop through the Profile Entities to extract the geometry from it and create a polyline in the profile view from it
                            foreach (ProfileEntity profileEntity in orderedEntities)
                            {
                                //new empty polyline
                                if (pl == null)
                                { 
                                    // One polyline collects consecutive entities until a gap
                                    // splits it.
                                    pl = new Polyline();
                                }
                                //check for gaps inbetween curves
                                if (pl.NumberOfVertices > 0)
                                {
                                    Point2d p1 = pl.GetPoint2dAt(pl.NumberOfVertices - 1);
                                    // The new entity's start is compared with the last vertex
                                    // drawn, in view coordinates, so vertical exaggeration scales
                                    // the gap.
                                    Point2d p2 = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileEntity.StartStation, profileEntity.StartElevation);

                                    // Gaps up to 0.001 drawing units count as continuous and the
                                    // entities share one polyline.
                                    Vector2d dist = p1.GetVectorTo(p2);

                                    //if there is a gap, start a new polyline
                                    if (dist.Length > 0.001)
                                    {
                                        // With gap filling on, gaps up to fillPolylineGapDistance
                                        // are bridged by the next vertex; only larger ones split
                                        // the polyline.
                                        if (fillPolylineGaps)
                                        {
                                            if (dist.Length > fillPolylineGapDistance)
                                            {
                                                //the polyline should get the corrisponding layer depening on the option in profilestyle. We are using profilestyle as base
                                                ObjectId layerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);

                                                if (layerId != ObjectId.Null)
                                                {
                                                    pl.LayerId = layerId;
                                                }

                                                //add polyline to model space
                                                btr.AppendEntity(pl);
                                                tr.AddNewlyCreatedDBObject(pl, true);
                                                // The closed polyline is committed with its layer
                                                // before a new one is started, so each piece keeps
                                                // its own vertices.
                                                extPol.Add(pl);

                                                //restart polyline
                                                pl = new Polyline();
                                            }
                                        }
                                        else
                                        {
                                            //the polyline should get the corrisponding layer depening on the option in profilestyle. We are using profilestyle as base
                                            ObjectId layerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);

                                            if (layerId != ObjectId.Null)
                                            {
                                                pl.LayerId = layerId;
                                            }

                                            //add polyline to model space
                                            btr.AppendEntity(pl);
                                            tr.AddNewlyCreatedDBObject(pl, true);
                                            extPol.Add(pl);

                                            //restart polyline
                                            pl = new Polyline();
                                        }
                                    }
                                }


                                //Test if ProfileEntity is ProfileTangent
                                if (profileEntity.EntityType == Autodesk.Civil.ProfileEntityType.Tangent)
                                {
                                    //Create Profile Tangent
                                    ProfileTangent profileTangent = profileEntity as ProfileTangent;

                                    //Test if ProfileTangent exists
                                    if (profileTangent != null)
                                    {
                                        Point2d startPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileTangent.StartStation, profileTangent.StartElevation);
                                        Point2d endPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileTangent.EndStation, profileTangent.EndElevation);

                                        // Each entity adds its own start vertex, so a joined
                                        // polyline gets a duplicate vertex at every shared point.
                                        pl.AddVertexAt(pl.NumberOfVertices, startPoint, 0.0, 0.0, 0.0);
                                        pl.AddVertexAt(pl.NumberOfVertices, endPoint, 0.0, 0.0, 0.0);
                                    }
                                }

                                //Test if ProfileEntity is ProfileCircular
                                if (profileEntity.EntityType == Autodesk.Civil.ProfileEntityType.Circular)
                                {
                                    //Create Profile Arc in point coordinate
                                    ProfileCircular profileCircular = profileEntity as ProfileCircular;

                                    //Test if Profile Arc in point coordinate exists
                                    if (profileCircular != null)
                                    {
                                        Point2d startPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileCircular.StartStation, profileCircular.StartElevation);
                                        Point2d endPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileCircular.EndStation, profileCircular.EndElevation);

                                        // Curves are sampled every curveApproximationDistance of
                                        // station; a zero or negative step would never end the
                                        // loop.
                                        pl.AddVertexAt(pl.NumberOfVertices, startPoint, 0.0, 0.0, 0.0);

                                        //loop from start station to end station for creating a polyline for the lenght of the arc
                                        for (double i = curveApproximationDistance; i < (profileCircular.EndStation - profileCircular.StartStation); i = i + curveApproximationDistance)
                                        {
                                            //calculate pvi of the arc
                                            double currStation = profileCircular.StartStation + i;
                                            // Elevation comes from the whole profile at this
                                            // station, not from the entity itself.
                                            double currElev = profile.ElevationAt(currStation);
                                            Point2d currPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, currStation, currElev);

                                            //add the vertex to the polyline
                                            pl.AddVertexAt(pl.NumberOfVertices, currPoint, 0.0, 0.0, 0.0);
                                        }
                                        pl.AddVertexAt(pl.NumberOfVertices, endPoint, 0.0, 0.0, 0.0);
                                    }

                                }

                                //Test if ProfileEntity is ProfileParabola
                                if (profileEntity.EntityType == Autodesk.Civil.ProfileEntityType.ParabolaAsymmetric)
                                {
                                    ProfileParabolaAsymmetric profileParabola = profileEntity as ProfileParabolaAsymmetric;

                                    //Test if ProfileParabola exists
                                    if (profileParabola != null)
                                    {
                                        Point2d startPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileParabola.StartStation, profileParabola.StartElevation);
                                        Point2d endPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileParabola.EndStation, profileParabola.EndElevation);

                                        pl.AddVertexAt(pl.NumberOfVertices, startPoint, 0.0, 0.0, 0.0);

                                        //loop from start station to end station for creating a polyline for the lenght of the arc
                                        for (double i = curveApproximationDistance; i < (profileParabola.EndStation - profileParabola.StartStation); i = i + curveApproximationDistance)
                                        {
                                            //calculate pvi of the arc
                                            double currStation = profileParabola.StartStation + i;
                                            double currElev = profile.ElevationAt(currStation);
                                            Point2d currPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, currStation, currElev);

                                            //add the vertex to the polyline
                                            pl.AddVertexAt(pl.NumberOfVertices, currPoint, 0.0, 0.0, 0.0);
                                        }
                                        pl.AddVertexAt(pl.NumberOfVertices, endPoint, 0.0, 0.0, 0.0);
                                    }
                                }

                                //Test if ProfileEntity is ProfileParabola symmtric
                                if (profileEntity.EntityType == Autodesk.Civil.ProfileEntityType.ParabolaSymmetric)
                                {
                                    ProfileParabolaSymmetric profileParabola = profileEntity as ProfileParabolaSymmetric;

                                    //Test if ProfileParabola exists
                                    if (profileParabola != null)
                                    {
                                        Point2d startPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileParabola.StartStation, profileParabola.StartElevation);
                                        Point2d endPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, profileParabola.EndStation, profileParabola.EndElevation);

                                        pl.AddVertexAt(pl.NumberOfVertices, startPoint, 0.0, 0.0, 0.0);

                                        //loop from start station to end station for creating a polyline for the lenght of the arc
                                        for (double i = curveApproximationDistance; i < (profileParabola.EndStation - profileParabola.StartStation); i = i + curveApproximationDistance)
                                        {
                                            //calculate pvi of the arc
                                            double currStation = profileParabola.StartStation + i;
                                            double currElev = profile.ElevationAt(currStation);
                                            Point2d currPoint = C3Dcalc.StationElevationToProfileViewCoordinate(profileViewStatic, currStation, currElev);

                                            //add the vertex to the polyline
                                            pl.AddVertexAt(pl.NumberOfVertices, currPoint, 0.0, 0.0, 0.0);
                                        }
                                        pl.AddVertexAt(pl.NumberOfVertices, endPoint, 0.0, 0.0, 0.0);
                                    }
                                }
                            }

                            //not sure if the polyline is null. just to make sure no zero point polyline fill the list
                            if (pl != null)
                            {
                                if (pl.NumberOfVertices > 0)
                                {
                                    //the polyline should get the corrisponding layer depening on the option in profilestyle. We are using profilestyle as base
                                    ObjectId layerId = GetProfileLayerIdFromSetting(tr, profileLayerSettings, profile);

                                    if (layerId != ObjectId.Null)
                                    {
                                        pl.LayerId = layerId;
                                    }

                                    //add polyline to model space
                                    btr.AppendEntity(pl);
                                    tr.AddNewlyCreatedDBObject(pl, true);
                                    extPol.Add(pl);
                                    // Cleared so this polyline cannot be appended a second time.
                                    pl = null;
                                }
                            }

                            // Weeding runs after all pieces are in model space, changing them
                            // inside the same transaction.
                            if (weedPolyline)
                            {
                                //weed polylines
                                foreach (Polyline plItem in extPol)
                                {
                                    // The entity was opened for write when created; UpgradeOpen
                                    // keeps weeding working on an object that is already open.
                                    plItem.UpgradeOpen();
                                    // The last two vertices are never tested, so the end vertex
                                    // always stays; the limit is read again after every removal.
                                    for (int vert = 0; vert < plItem.NumberOfVertices - 2; vert++)
                                    {
                                        Point2d p1 = plItem.GetPoint2dAt(vert);
                                        Point2d p2 = plItem.GetPoint2dAt(vert + 1);

                                        Vector2d dist = p1.GetVectorTo(p2);

                                        //remove vertice because it is too close to the next
                                        if (dist.Length < weedMinDistance)
                                        {
                                            // After removing the too close vertex, vert is stepped
                                            // back so the same start vertex is tested again
                                            // against its new neighbour.
                                            plItem.RemoveVertexAt(vert + 1);
                                            vert--;
                                            continue;
                                        }

                                        // The next segment, from the second vertex to the one after it.
                                        Vector2d nextSegment = p2.GetVectorTo(plItem.GetPoint2dAt(vert + 2));

                                        //get the angle to the next segment
                                        double angle = dist.GetAngleTo(nextSegment);

                                        //if the angle is below the maximum angle, remove the next vertice
                                        if (angle < weedMaxAngle)
                                        {
                                            plItem.RemoveVertexAt(vert + 1);
                                            continue;
                                        }
                                    }
                                    plItem.DowngradeOpen();
                                }
                            }
                        }

                        // Committing makes the appended polylines and weed edits permanent; an
                        // exception skips this and the transaction is disposed.
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is reported on the command line; polylines of the rolled back
                // transaction are removed from the list.
                extPol.Clear();
                ed.WriteMessage("\nError extracting profile: " + ex.Message + "\n");
            }

            return extPol;
        }

        /// <summary>
        /// Get the layers from the profile styles setting
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="profileLayerSettings"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public static ObjectId GetProfileLayerIdFromSetting(Transaction tr, ExtractProfileLayerSettings profileLayerSettings, Profile profile)
        {
            // ObjectId.Null means no layer was chosen, and callers then leave the polyline on its
            // default layer.
            ObjectId objId = ObjectId.Null;

            switch (profileLayerSettings)
            {
                case ExtractProfileLayerSettings.Style:

                    ProfileStyle profileStyle = tr.GetObject(profile.StyleId, OpenMode.ForRead) as ProfileStyle;

                    if (profileStyle != null)
                    {
                        // The layer is the one of the style's Line display component, looked up by
                        // name.
                        String layerName = profileStyle.GetDisplayStyleProfile(ProfileDisplayStyleProfileType.Line).Layer;
                        objId = AcadTools.GetLayerIdFromName(layerName);
                    }
                    break;

                case ExtractProfileLayerSettings.SourceName:
                    // The layer named after the profile is used; the profile's own layer is
                    // taken only if no layer is returned.
                    objId = AcadTools.CreateLayer(profile.Name, 7);
                    if (objId == ObjectId.Null)
                        objId = profile.LayerId;
                    break;

                // None and any other setting give ObjectId.Null.
                default:
                    break;
            }
            return objId;
        }

    }

}
