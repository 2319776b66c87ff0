namespace LanleLin
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using System;
    using Acad = Autodesk.AutoCAD.ApplicationServices;
    using Civ = Autodesk.Civil.DatabaseServices;

    public class C3Dvisuals
    {

        /// <summary>
        /// Zooms to an entity.
        /// </summary>
        /// <param name="objectId">The object ID of the entity to zoom to.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool ZoomToEntity(ObjectId objectId)
        {
            // Get the document and database
            Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Start a transaction to fetch the object
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Any failure, including a null cast or an entity without extents, is caught and
                // reported as false.
                try
                {
                    Entity ent = tr.GetObject(objectId, OpenMode.ForRead) as Entity;
                    // Get the extents of the entity
                    Extents3d ext = ent.GeometricExtents;

                    Point3d minPt = ext.MinPoint;
                    Point3d maxPt = ext.MaxPoint;

                    // The view is sized to the extents box itself, so the entity fills the screen
                    // edge to edge with no margin.
                    ViewTableRecord view = new ViewTableRecord();
                    view.CenterPoint = new Point2d((minPt.X + maxPt.X) / 2.0, (minPt.Y + maxPt.Y) / 2.0);
                    // A flat entity gives a zero height or width here, which yields a degenerate
                    // view.
                    view.Height = Math.Abs(maxPt.Y - minPt.Y);
                    view.Width = Math.Abs(maxPt.X - minPt.X);

                    ed.SetCurrentView(view);

                }
                catch
                {
                    // The transaction is committed even on failure; nothing was opened for write,
                    // so committing only ends it.
                    tr.Commit();
                    return false; // Indicates failure
                }

                
                tr.Commit();
                return true; // Indicates success
            }
        }

        /// <summary>
        /// Highlights an entity by its object ID.
        /// </summary>
        /// <param name="objectId">The object ID of the entity to highlight.</param>
        /// <returns>True if highlighting was successful, false otherwise.</returns>
        public static bool HightlightEntity(ObjectId objectId)
        {
            // Get the document and database
            Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Start a transaction to fetch the object
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // A non-entity object casts to null and the next call throws, which the catch
                    // turns into false.
                    Entity ent = tr.GetObject(objectId, OpenMode.ForRead) as Entity;
                    ent.Highlight();
                    // Without the screen update the highlight may not show until the next redraw.
                    ed.UpdateScreen();
                }
                catch
                {
                    tr.Commit();
                    return false; // Indicates failure
                }

                tr.Commit();
                return true; // Indicates success
            }
        }

        /// <summary>
        /// Unhighlights an entity by its object ID.
        /// </summary>
        /// <param name="objectId">The object ID of the entity to unhighlight.</param>
        /// <returns>True if unhighlighting was successful, false otherwise.</returns>
        public static bool UnhightlightEntity(ObjectId objectId)
        {
            // Get the document and database
            Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Start a transaction to fetch the object
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    Entity ent = tr.GetObject(objectId, OpenMode.ForRead) as Entity;
                    // Only clears the highlight on screen; the entity itself is opened read-only
                    // and not changed.
                    ent.Unhighlight();
                    ed.UpdateScreen();
                }
                catch
                {
                    tr.Commit();
                    return false; // Indicates failure
                }

                tr.Commit();
                return true; // Indicates success
            }
        }

    }
}
