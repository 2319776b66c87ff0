using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// A static representation of Corridor objects
/// </summary>
public class CorridorStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// AutoRebuild here is this record's copy, so setting it does not alter the corridor in the
    /// drawing.
    /// </summary>
    private bool autoRebuild;
    /// <summary>
    /// Held as text, like AssemblyStatic.CodeSetHandle, and not as a Handle.
    /// </summary>
    private string codeSetHandle;

    /// <summary>
    /// Constructor for the CorridorStatic class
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
    /// <param name="autoRebuild_">The autorebuild setting for the corridor</param>
    /// <param name="codeSetHandle_">The code set handle for this corridor</param>
    public CorridorStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, bool autoRebuild_, string codeSetHandle_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        autoRebuild = autoRebuild_;
        codeSetHandle = codeSetHandle_;
    }

    /// <summary>
    /// The Auto Rebuild setting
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
    /// The code set handle for this corridor
    /// </summary>
    public string CodeSetHandle
    {
        get
        {
            return codeSetHandle;
        }

        set
        {
            codeSetHandle = value;
            OnPropertyChanged("CodeSetHandle");
        }
    }
}
