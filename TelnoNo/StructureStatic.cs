using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A static representation of Structure objects
/// </summary>
public class StructureStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// The containing network is stored as an id and a name, and nothing links the two once set.
    /// </summary>
    private ObjectId networkId;
    private string networkName;

    /// <summary>
    /// Constructor for the StructureStatic class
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
    /// <param name="networkId">The network Id containig this structure</param>
    /// <param name="networkName">The network containing this structure</param>
    public StructureStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId networkId, string networkName)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // Without this., the parameters named like the fields would be assigned to themselves and
        // the fields would stay at their defaults.
        this.networkId = networkId;
        this.networkName = networkName;
    }

    /// <summary>
    /// The network Id for this structure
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
    /// The name of the network this structure is in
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
