using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace RaldeZa
{
    public partial class AcadTextStylePicker
    {
        /// <summary>
        /// Names of the text styles in the active drawing's text style table. Throws when no document
        /// is open, which LoadTextStyles answers with "Standard".
        /// </summary>
        private List<string> GetTextStylesFromDrawing()
        {
            List<string> names = new List<string>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                TextStyleTable table = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                foreach (ObjectId id in table)
                {
                    TextStyleTableRecord record = (TextStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    names.Add(record.Name);
                }
                tr.Commit();
            }
            return names;
        }
    }
}
