using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System.ComponentModel;

/// <summary>
/// A static representation of Surface objects
/// </summary>
public class SurfaceStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Both flags are snapshot values. Setting them changes only this record and raises its event,
    /// not the surface in the drawing.
    /// </summary>
    private bool autoRebuild;
    private bool isVolumeSurface;

    /// <summary>
    /// Constructor for the SurfaceStatic class
    /// </summary>
    /// <param name="objectId_">The object Id</param>
    /// <param name="handle_">The object handle</param>
    /// <param name="name_">The object name</param>
    /// <param name="styleId_">The object style Id</param>
    /// <param name="styleHandle_">The object style handle</param>
    /// <param name="styleName_">The object style name</param>
    /// <param name="layerId_">The layer Id</param>
    /// <param name="layerHandle_">The layer handle</param>
    /// <param name="layerName_">The layer name</param>
    /// <param name="layerColor_">The layer color</param>
    /// <param name="layerOff_">The layer state (off)</param>
    /// <param name="layerFrozen_">The layer state (frozen)</param>
    /// <param name="isSelected_">The selected property</param>
    /// <param name="autoRebuild_">The Auto rebuild property</param>
    /// <param name="isVolumeSurface">The IsVolumeSurface property</param>
    public SurfaceStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, bool autoRebuild_, bool isVolumeSurface)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        autoRebuild = autoRebuild_;
        // this. is needed because the parameter isVolumeSurface shadows the field. autoRebuild_
        // carries a suffix and needs none.
        this.isVolumeSurface = isVolumeSurface;
    }

    /// <summary>
    /// The autorebuild flag
    /// </summary>
    public bool AutoRebuild
    {
        get
        {
            return autoRebuild;
        }

        set
        {
            autoRebuild = value;
            OnPropertyChanged("AutoRebuild");
        }
    }

    /// <summary>
    /// The isVolumeSurface flag
    /// </summary>
    public bool IsVolumeSurface
    {
        get
        {
            return isVolumeSurface;
        }

        set
        {
            isVolumeSurface = value;
            OnPropertyChanged("IsVolumeSurface");
        }
    }
}
