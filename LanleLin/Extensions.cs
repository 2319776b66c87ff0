/*
 * Implements IExtensionApplication so AutoCAD calls Initialize on load, which prints a load
 * message; Terminate does nothing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Acad = Autodesk.AutoCAD.ApplicationServices;

namespace LanleLin
{
  public class Extensions : IExtensionApplication
  {
        
    public void Initialize()
    {
      // Get current document & check if null
      Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
      // Without an open document there is no editor to write to, so it returns quietly.
      if (doc == null)
        return;
      Editor ed = doc.Editor;
      ed.WriteMessage("\nLanleLin loaded.");

    }

    public void Terminate()
    {

    }
  }
}
