using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

/// <summary>
/// A static representation of Alignment profile/sampleline objects
/// </summary>
public class SampleLineStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Each parent is kept as an id plus a name. The two are set independently, and nothing here
    /// keeps them in step.
    /// </summary>
    private ObjectId alignmentId;
    private string alignmentName;
    private ObjectId sampleLineGroupId;
    private string sampleLineGroupName;

    /// <summary>
    /// Constructor for the SampleLineStatic class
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
    /// <param name="alignmentId">The alignment Id for the sample line</param>
    /// <param name="alignmentName">The alignment name for the sample line</param>
    /// <param name="sampleLineGroupId">The sample line group Id for the sample line</param>
    /// <param name="sampleLineGroupName">The sample line group name</param>
    public SampleLineStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId alignmentId, string alignmentName, ObjectId sampleLineGroupId, string sampleLineGroupName)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // The parameters share the field names, so this. is required. Without it, each assignment
        // would write a parameter to itself and leave the field at its default.
        this.alignmentId = alignmentId;
        this.alignmentName = alignmentName;
        this.sampleLineGroupId = sampleLineGroupId;
        this.sampleLineGroupName = sampleLineGroupName;
    }

    /// <summary>
    /// The alignment Id for the sample line
    /// </summary>
    public ObjectId AlignmentId
    {
        get
        {
            return alignmentId;
        }

        set
        {
            alignmentId = value;
            OnPropertyChanged("AlignmentId");
        }
    }

    /// <summary>
    /// The alignment name for the sample line
    /// </summary>
    public string AlignmentName
    {
        get
        {
            return alignmentName;
        }

        set
        {
            alignmentName = value;
            OnPropertyChanged("AlignmentName");
        }
    }

    /// <summary>
    /// The sample line group Id for the sample line
    /// </summary>
    public ObjectId SampleLineGroupId
    {
        get
        {
            return sampleLineGroupId;
        }

        set
        {
            // Changing the group id leaves SampleLineGroupName, AlignmentId and AlignmentName as
            // they were.
            sampleLineGroupId = value;
            OnPropertyChanged("SampleLineGroupId");
        }
    }

    /// <summary>
    /// The sample line group name for the sample line
    /// </summary>
    public string SampleLineGroupName
    {
        get
        {
            return sampleLineGroupName;
        }

        set
        {
            sampleLineGroupName = value;
            OnPropertyChanged("SampleLineGroupName");
        }
    }
}
