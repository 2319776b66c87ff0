using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A static representation of CogoPoint objects
/// </summary>
public class CogoPointStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Unsigned, so a point number can never be negative. Assigning from a signed integer needs an
    /// explicit cast, and a negative value would wrap to a large number under an unchecked cast.
    /// </summary>
    private uint pointNumber;
    private string pointDescription;

    /// <summary>
    /// The label style is distinct from the point style, which is held in the inherited StyleId,
    /// StyleHandle and StyleName.
    /// </summary>
    private ObjectId pointLabelStyleId;
    private Handle pointLabelStyleHandle;
    private string pointLabelStyleName;


    /// <summary>
    /// Constructor for the CogoPointStatic class
    /// </summary>
    /// <param name="objectId_">The object Id</param>
    /// <param name="handle_">The object handle</param>
    /// <param name="pointName_">The point name object</param>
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
    /// <param name="pointNumber_">The point number</param>
    /// <param name="pointDescription_">The point description</param>
    /// <param name="pointLabelStyleId_">The pont label style Id</param>
    /// <param name="pointLabelStyleHandle_">The point label style handle</param>
    /// <param name="pointLabelStyleName_">The point label style name</param>
    public CogoPointStatic(ObjectId objectId_, Handle handle_, string pointName_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, uint pointNumber_, string pointDescription_, ObjectId pointLabelStyleId_, Handle pointLabelStyleHandle_, string pointLabelStyleName_)
    : base(objectId_, handle_, pointName_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // The point name goes to the base Name property, so there is no separate point name field
        // here.
        pointNumber = pointNumber_;
        pointDescription = pointDescription_;

        pointLabelStyleId = pointLabelStyleId_;
        pointLabelStyleHandle = pointLabelStyleHandle_;
        pointLabelStyleName = pointLabelStyleName_;
    }

    /// <summary>
    /// The point number
    /// </summary>
    public uint PointNumber
    {
        get
        {
            return pointNumber;
        }

        set
        {
            pointNumber = value;
            OnPropertyChanged("PointNumber");
        }
    }

    /// <summary>
    /// The point description
    /// </summary>
    public string PointDescription
    {
        get
        {
            return pointDescription;
        }

        set
        {
            pointDescription = value;
            OnPropertyChanged("PointDescription");
        }
    }

    /// <summary>
    /// The point label style
    /// </summary>
    public ObjectId PointLabelStyleId
    {
        get
        {
            return pointLabelStyleId;
        }

        set
        {
            // Label style id, handle and name are set separately. Changing one leaves the other
            // two unchanged and raises only its own event.
            pointLabelStyleId = value;
            OnPropertyChanged("PointLabelStyleId");
        }
    }

    /// <summary>
    /// The point label style
    /// </summary>
    public Handle PointLabelStyleHandle
    {
        get
        {
            return pointLabelStyleHandle;
        }

        set
        {
            pointLabelStyleHandle = value;
            OnPropertyChanged("PointLabelStyleHandle");
        }
    }

    /// <summary>
    /// The point label style
    /// </summary>
    public string PointLabelStyleName
    {
        get
        {
            return pointLabelStyleName;
        }

        set
        {
            pointLabelStyleName = value;
            OnPropertyChanged("PointLabelStyleName");
        }
    }
}
