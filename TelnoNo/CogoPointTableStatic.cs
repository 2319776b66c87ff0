/*
 * Declares a C3DObjectStatic subclass with no members of its own beyond a constructor that passes
 * every argument on to the base.
 */
using Autodesk.AutoCAD.Colors;

namespace TelnoNo;

// CogoPoint Table Static Static

public class CogoPointTableStatic : C3DObjectStatic, INotifyPropertyChanged 
{
    /// <summary>
    /// pointName_ fills the base's name slot, and the arguments must stay in the exact order the
    /// base constructor expects.
    /// </summary>
    public CogoPointTableStatic (ObjectId objectId_, Handle handle_, string pointName_, 
    ObjectId styleId_, Handle styleHandle_, string styleName_, 
    ObjectId layerId_, Handle layerHandle_, string layerName_,  
    Color layerColor_, bool layerOff_, bool layerFrozen_,
    bool isSelected_) : 
    
    base (objectId_, handle_, pointName_, 
        styleId_, styleHandle_, styleName_, 
    layerId_, layerHandle_, layerName_, 
        layerColor_, layerOff_, layerFrozen_, 
    isSelected_) 
    { }    
}
