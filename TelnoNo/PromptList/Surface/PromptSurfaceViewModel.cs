/*
 * Collects the TIN surfaces of the active Civil 3D drawing once, when it is constructed, and holds
 * them for PromptSurfaceListControl along with the user's later choice. selectedSurface starts as
 * null and is set by the window.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using ApplicationAcad = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using AcadCivilApp = Autodesk.Civil.ApplicationServices.CivilApplication;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace TelnoNo.PromptList.Surface
{
    public class PromptSurfaceViewModel
    {
        public List<TinSurface> tinSurfaces { get; set; }
        public TinSurface selectedSurface { get; set; }

        public PromptSurfaceViewModel()
        {
            tinSurfaces = new List<TinSurface>();
            selectedSurface = null;

            GetTinSurfaces();
        }

        private void GetTinSurfaces()
        {
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            // Clearing first means a repeat call rebuilds the list instead of adding the same
            // surfaces twice.
            tinSurfaces.Clear();

            using (Transaction tr = ApplicationAcad.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in civildoc.GetSurfaceIds())
                {
                    // id.GetObject opens the surface through the transaction started just above.
                    // Surfaces of other kinds fail the as-cast and are skipped.
                    TinSurface surface = id.GetObject(OpenMode.ForRead) as TinSurface;

                    if (surface != null)
                    {
                        tinSurfaces.Add(surface);
                    }
                }
                tr.Commit();
            }
        }
    }
}
