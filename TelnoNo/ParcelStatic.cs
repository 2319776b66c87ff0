using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A parcel representation of parcel objects
/// </summary>
public class ParcelStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Site id and name are separate fields. Changing SiteId leaves SiteName as it was.
    /// </summary>
    private ObjectId siteId;
    private string siteName;

    /// <summary>
    /// Constructor for the ParcelStatic class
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
    /// <param name="siteId_">The site Id that contains the parcel</param>
    /// <param name="siteName_">The site object that contains the parcel</param>
    public ParcelStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId siteId_, string siteName_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // Unlike FeatureLineStatic, the inherited values are left as the base constructor set
        // them, so construction raises no PropertyChanged.
        siteId = siteId_;
        siteName = siteName_;
    }

    /// <summary>
    /// The site Id
    /// </summary>
    public ObjectId SiteId
    {
        get
        {
            return siteId;
        }

        set
        {
            siteId = value;
            OnPropertyChanged("SiteId");
        }
    }

    /// <summary>
    /// The site name
    /// </summary>
    public string SiteName
    {
        get
        {
            return siteName;
        }

        set
        {
            siteName = value;
            OnPropertyChanged("SiteName");
        }
    }
}
