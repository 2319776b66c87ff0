/*
 * Static helpers act on one entity of the active drawing, given its ObjectId: they zoom the
 * current view to its extents, or turn its highlight on or off. Each call opens its own
 * transaction on the active document's database and opens the entity for read. Any exception is
 * reported as false and success as true, and the transaction is committed in both paths. No state
 * is kept between calls.
 */
using System;
using System.Security.Cryptography;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

public class C3Dvisuals
{
    /// <summary>
    /// The view is fitted in plan only and Z is dropped. For extents (0,0,0) to (10,4,3) the center
    /// is (5,2), the width 10 and the height 4.
    /// </summary>
    public static bool ZoomToEntity(ObjectId objectId)
    {
        Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Database acCurDb = acDoc.Database;
        Editor ed = acDoc.Editor;

        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
        {
            try
            {
                // An id that is not an entity makes the cast yield null, so the next line throws
                // and the catch returns false. An entity whose geometric extents cannot be
                // computed ends the same way.
                Entity entity = acTrans.GetObject(objectId, OpenMode.ForRead) as Entity;
                Extents3d extents = (Extents3d)entity.GeometricExtents;

                Point3d minPoint = extents.MinPoint;
                Point3d maxPoint = extents.MaxPoint;

                ViewTableRecord view = new ViewTableRecord();
                view.CenterPoint = new Point2d((minPoint.X + maxPoint.X) / 2.0, (minPoint.Y + maxPoint.Y) / 2.0);
                view.Height = Math.Abs(maxPoint.Y - minPoint.Y);
                view.Width = Math.Abs(maxPoint.X - minPoint.X);

                ed.SetCurrentView(view);
            }
            catch (System.Exception)
            {
                // The transaction only read the entity, so committing here changes nothing in the
                // drawing; it just closes the transaction as the success path does.
                acTrans.Commit();
                return false;
            }

            acTrans.Commit();
            return true;
        }
    }

    public static bool HightlightEntity(ObjectId objectId)
    {

        Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Database acCurDb = acDoc.Database;
        Editor ed = acDoc.Editor;

        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
        {
            try
            {
                Entity entity = acTrans.GetObject(objectId, OpenMode.ForRead) as Entity;
                // Highlighting changes only how the entity is drawn, so read access is enough;
                // UpdateScreen redraws so the change shows at once.
                entity.Highlight();
                ed.UpdateScreen();

            }
            catch (System.Exception)
            {
                acTrans.Commit();
                return false;

            }

            acTrans.Commit();
            return true;
        }
    }

    /// <summary>
    /// Works like HightlightEntity and returns false only when opening or unhighlighting the entity
    /// throws.
    /// </summary>
    public static bool UnhightlightEntity(ObjectId objectId)
    {
        Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Database acCurDb = acDoc.Database;
        Editor ed = acDoc.Editor;

        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
        {
            try
            {
                Entity entity = acTrans.GetObject(objectId, OpenMode.ForRead) as Entity;
                entity.Unhighlight();
                ed.UpdateScreen();
            }
            catch (System.Exception)
            {
                acTrans.Commit();
                return false;

            }

            acTrans.Commit();
            return true;
        }
    }
}
