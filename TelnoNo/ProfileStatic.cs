using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

/// <summary>
/// A static representation of Alignment profile objects
/// </summary>
public class ProfileStatic : C3DObjectStatic, INotifyPropertyChanged
{
    private ObjectId alignmentId;
    private string alignmentName;
    /// <summary>
    /// ProfileType is the Civil 3D enum and is stored exactly as passed.
    /// </summary>
    private ProfileType profileType;
    private ObjectId dataSourceId;
    /// <summary>
    /// Derived display text that is built from the alignment name and profile name at construction
    /// time.
    /// </summary>
    private string nameAlignProfile;

    /// <summary>
    /// Constructor for the ProfileStatic class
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
    /// <param name="alignmentId_">The alignment Id for the profile</param>
    /// <param name="alignmentName_">The alignment name for the profile</param>
    /// <param name="profileType_">The profile type</param>
    /// <param name="dataSourceId_">The profile data source Id</param>
    public ProfileStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId alignmentId_, string alignmentName_, ProfileType profileType_, ObjectId dataSourceId_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        alignmentId = alignmentId_;
        alignmentName = alignmentName_;
        // Built from the constructor arguments, not the fields. For example, alignment "Main Road"
        // and profile "Existing Ground" give "Main Road // Existing Ground".
        nameAlignProfile = alignmentName_ + " // " + name_;
        profileType = profileType_;
        dataSourceId = dataSourceId_;
    }

    /// <summary>
    /// The alignment Id for the profile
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
            // Changing AlignmentId does not update AlignmentName or NameAlignProfile, so callers
            // that move a profile record to another alignment must set them as well.
            OnPropertyChanged("AlignmentId");
        }
    }

    /// <summary>
    /// The alignment name for the profile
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
    /// The profile type
    /// </summary>
    public ProfileType ProfileType
    {
        get
        {
            return profileType;
        }

        set
        {
            profileType = value;
            OnPropertyChanged("ProfileType");
        }
    }

    /// <summary>
    /// The data source Id
    /// </summary>
    public ObjectId DataSourceId
    {
        get
        {
            return dataSourceId;
        }

        set
        {
            dataSourceId = value;
            OnPropertyChanged("DataSourceId");
        }
    }

    /// <summary>
    /// The alignment - profile name
    /// </summary>
    public string NameAlignProfile
    {
        get
        {
            return nameAlignProfile;
        }

        set
        {
            nameAlignProfile = alignmentName + " - " + Name;
            OnPropertyChanged("NameAlignProfile");
        }
    }
}
