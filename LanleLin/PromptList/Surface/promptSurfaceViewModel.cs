/*
 * Collects every TinSurface in the active Civil 3D document at construction, exposing them as
 * tinSurfaces for a list dialog, which writes the user's choice back into selectedSurface.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace LanleLin.PromptList.Surface
{
  public class PromptSurfaceViewModel
  {
    public PromptSurfaceViewModel()
    {
      //initializing the list
      tinSurfaces = new List<TinSurface>();
      selectedSurface = null;
      //getting the surfaces from the model and pouring the elements into the list
      GetTinSurfaces();
    }

    public List<TinSurface> tinSurfaces { get; set; }
    public TinSurface selectedSurface { get; set; }

    //getting the tin surfaces function
    private void GetTinSurfaces()
    {
      var surfaces = CivilApplication.ActiveDocument;
      tinSurfaces.Clear();
      // ObjectId.GetObject uses the top transaction, so this transaction must be started before
      // the loop opens any ids.
      using (var tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
      {
        var surfaceSet = surfaces.GetSurfaceIds();
        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId surfaceId in surfaceSet)
        {
          // The as cast yields null for any surface that is not a TinSurface, so those ids are
          // skipped.
          var surfaceObj = surfaceId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.TinSurface;
          if (surfaceObj != null)
            tinSurfaces.Add(surfaceObj);
        }
        tr.Commit();
      }
    }
  }
}
