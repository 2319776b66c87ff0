using System.ComponentModel;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

/// <summary>
/// A static representation of CogoPoint Group objects
/// </summary>
public class CogoPointGroupStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// A point group is built without a layer. The base receives ObjectId.Null, a default Handle, a
    /// null layer name, a new Color and both layer flags false. Code reading LayerName must allow
    /// for null on these records.
    /// </summary>
    private ObjectId labelStyleId;
    private Handle labelStyleHandle;
    private string labelStyleName;

    /// <summary>
    /// Constructor for the CogoPointGroupStatic class
    /// </summary>
    /// <param name="objectId_">The object Id</param>
    /// <param name="handle_">The object handle</param>
    /// <param name="name_">The object name</param>
    /// <param name="styleId_">The object style Id</param>
    /// <param name="styleHandle_">The object style handle</param>
    /// <param name="styleName_">The object style name</param>
    /// <param name="isSelected_">The selected property</param>
    /// <param name="labelStyleId_">The Point Group Label Style Id</param>
    /// <param name="labelStyleHandle_">The Pont Group Label Style Handle</param>
    /// <param name="labelStyleName_">The Point Group Label Style Name</param>
    public CogoPointGroupStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, bool isSelected_, ObjectId labelStyleId_, Handle labelStyleHandle_, string labelStyleName_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, ObjectId.Null, new Handle(), null, new Color(), false, false, isSelected_)
    {
        // The label style fields are stored as given, and each can later be changed on its own.
        labelStyleId = labelStyleId_;
        labelStyleHandle = labelStyleHandle_;
        labelStyleName = labelStyleName_;
    }

    /// <summary>
    /// The label style Id
    /// </summary>
    public ObjectId LabelStyleId
    {
        get
        {
            return labelStyleId;
        }

        set
        {
            labelStyleId = value;
            OnPropertyChanged("LabelStyleId");
        }
    }

    /// <summary>
    /// The label style handle
    /// </summary>
    public Handle LabelStyleHandle
    {
        get
        {
            return labelStyleHandle;
        }

        set
        {
            labelStyleHandle = value;
            OnPropertyChanged("LabelStyleHandle");
        }
    }

    /// <summary>
    /// The label style name
    /// </summary>
    public string LabelStyleName
    {
        get
        {
            return labelStyleName;
        }

        set
        {
            labelStyleName = value;
            OnPropertyChanged("LabelStyleName");
        }
    }
}
