using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A static representation of Pipe objects
/// </summary>
public class PipeStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// The network id and name are separate. Changing NetworkId leaves NetworkName unchanged.
    /// </summary>
    private ObjectId networkId;
    private string networkName;

    /// <summary>
    /// Constructor for the PipeStatic class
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
    /// <param name="networkId">The network Id containig this pipe</param>
    /// <param name="networkName">The network containing this pipe</param>
    public PipeStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId networkId, string networkName)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // The parameters carry the same names as the fields, so this. is required for the fields
        // to receive the values.
        this.networkId = networkId;
        this.networkName = networkName;
    }

    /// <summary>
    /// The network Id for this pipe
    /// </summary>
    public ObjectId NetworkId
    {
        get
        {
            return networkId;
        }

        set
        {
            networkId = value;
            OnPropertyChanged("NetworkId");
        }
    }

    /// <summary>
    /// The name of the network this pipe is in
    /// </summary>
    public string NetworkName
    {
        get
        {
            return networkName;
        }

        set
        {
            networkName = value;
            OnPropertyChanged("NetworkName");
        }
    }
}
