/*
 * Declares Maths, an empty class with only a parameterless constructor.
 */
using Autodesk.AutoCAD.Runtime;
using LanleLin;
using Acad = Autodesk.AutoCAD.ApplicationServices;
using Civ = Autodesk.Civil.DatabaseServices;

namespace LanleLin
{
  public class Maths
  {
    public Maths()
    { }
  }
}
