/*
 * Declares a C3DObjectStatic subclass whose only member is a constructor that passes its thirteen
 * arguments unchanged and in order to the base.
 */
namespace TelnoNo;

using Autodesk.AutoCAD.Colors;

public class IntersectionStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Takes the same parameter list as CogoPointTableStatic's constructor and checks no argument
    /// itself.
    /// </summary>
    public IntersectionStatic (ObjectId objectId_, Handle handle_, string name_, 
    ObjectId styleId_, Handle styleHandle_, string styleName_, 
    ObjectId layerId_, Handle layerHandle_, string layerName_, 
    Color layerColor_, bool layerOff_, bool layerFrozen_, 
    bool isSelected_ ) :
    
    base (objectId_, handle_, name_, 
        styleId_, styleHandle_, styleName_, 
        layerId_, layerHandle_, layerName_,
        layerColor_, layerOff_, layerFrozen_,
    isSelected_) {}    
}
