/*
 * Declares C3Dvalidate, a class with only an empty parameterless constructor and no fields or
 * other members, inside the LanleLin namespace.
 */
namespace LanleLin
{
    using Autodesk.Civil.ApplicationServices;
    using Autodesk.Civil.DatabaseServices;
    using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using Acad = Autodesk.AutoCAD.ApplicationServices;
    using Db = Autodesk.AutoCAD.DatabaseServices;
    using Civ = Autodesk.Civil.DatabaseServices;
    using Geom = Autodesk.AutoCAD.Geometry;

    public class C3Dvalidate
    {
        public C3Dvalidate() { } 
    }
}
