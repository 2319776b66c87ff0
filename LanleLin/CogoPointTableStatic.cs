/*
 * Holds a snapshot of a point table using only the shared id, name, style, layer and selection
 * fields of C3DObjectStatic; the constructor forwards every argument to the base unchanged and
 * adds no state of its own.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class CogoPointTableStatic: C3DObjectStatic
    {


        public CogoPointTableStatic(ObjectId objectId_, Handle handle_, string pointName_, ObjectId styleId_, Handle styleHandle_, string styleName_,
                                ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_) 
                                : base(objectId_, handle_, pointName_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
        }
    }
}
