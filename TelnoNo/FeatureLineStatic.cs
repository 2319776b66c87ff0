using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A feature line representation of FeatureLine objects
/// </summary>
public class FeatureLineStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// The containing site is held as both an id and a name, and each is set on its own.
    /// </summary>
    private ObjectId siteId;
    private string siteName;

    /// <summary>
    /// Constructor for the FeatureLineStatic class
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
    /// <param name="siteId_">The site Id that contains the feature line</param>
    /// <param name="siteName_">The site object name that contains the feature line</param>
    public FeatureLineStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId siteId_, string siteName_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // These values are already stored by the base constructor. Assigning them again through
        // the public setters raises PropertyChanged for each, but no listener can be attached
        // while the object is still being built. The layer values are left as the base stored
        // them.
        ObjectId = objectId_;
        Handle = handle_;
        Name = name_;
        StyleId = styleId_;
        StyleHandle = styleHandle_;
        StyleName = styleName_;
        IsSelected = isSelected_;
        // The site fields are assigned directly, so they raise no event.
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
