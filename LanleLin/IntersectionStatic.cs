/*
 * Holds a snapshot of an intersection with only the shared fields of C3DObjectStatic; the
 * constructor passes all thirteen arguments to the base and adds no fields or properties.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class IntersectionStatic : C3DObjectStatic
    {

        public IntersectionStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {

        }

    }
}
