using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace LanleLin
{
    /// <summary>
    /// The base of the Civil 3D tool classes. The AutoCAD helpers come from ToolsAcad; this class adds
    /// the ones that need Civil 3D objects.
    /// </summary>
    public class Tools : ToolsAcad
    {
    }
}
