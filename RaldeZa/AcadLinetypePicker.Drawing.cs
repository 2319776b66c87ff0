using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace RaldeZa
{
    public partial class AcadLinetypePicker
    {
        /// <summary>
        /// Names of the linetypes in the active drawing's linetype table, ByLayer and ByBlock included.
        /// Throws when no document is open, which LoadLinetypes answers with its defaults.
        /// </summary>
        private List<string> GetLinetypesFromDrawing()
        {
            List<string> names = new List<string>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LinetypeTable table = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                foreach (ObjectId id in table)
                {
                    LinetypeTableRecord record = (LinetypeTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    names.Add(record.Name);
                }
                tr.Commit();
            }
            return names;
        }
    }
}
