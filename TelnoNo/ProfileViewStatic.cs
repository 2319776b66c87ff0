using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// A static representation of profile view objects
/// </summary>
public class ProfileViewStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// The alignment id and name are stored separately. Changing AlignmentId leaves AlignmentName
    /// unchanged.
    /// </summary>
    private ObjectId alignmentId;
    private string alignmentName;
    /// <summary>
    /// Point3d and Extents3d are value types, so the record holds copies. A later change to the
    /// profile view in the drawing is not seen here.
    /// </summary>
    private Point3d basePoint;
    private Extents3d extents;
    /// <summary>
    /// Stored as given and not checked. With a value of 10, one unit of elevation is drawn ten
    /// times as tall as one unit of station.
    /// </summary>
    private double verticalExag;
    /// <summary>
    /// Nothing here keeps ElevationMin at or below ElevationMax. Each is set on its own and raises
    /// only its own event.
    /// </summary>
    private double elevationMin;
    private double elevationMax;

    /// <summary>
    /// Constructor for the ProfileViewStatic class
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
    /// <param name="alignmentId_">The alignment Id associated with the profile view</param>
    /// <param name="alignmentName_">The alignment name associated with the profile view</param>
    /// <param name="basePoint_">The base point of the profile view</param>
    /// <param name="extents_">The profile view extents</param>
    /// <param name="verticalExag_">The profile view vertical exaggeration</param>
    /// <param name="elevationMin_">The profile view minimum elevation</param>
    /// <param name="elevationMax_">The profile view maximum elevation</param>
    public ProfileViewStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId alignmentId_, string alignmentName_, Point3d basePoint_, Extents3d extents_, double verticalExag_, double elevationMin_, double elevationMax_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // The base point, extents and elevation range are all stored exactly as passed. None is
        // derived from another, so they agree only if the caller supplied matching values.
        alignmentId = alignmentId_;
        alignmentName = alignmentName_;
        basePoint = basePoint_;
        extents = extents_;
        verticalExag = verticalExag_;
        elevationMin = elevationMin_;
        elevationMax = elevationMax_;
    }

    /// <summary>
    /// The alignment Id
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
    /// The alignment name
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
    /// The base point of the profile view
    /// </summary>
    public Point3d BasePoint
    {
        get
        {
            return basePoint;
        }

        set
        {
            basePoint = value;
            OnPropertyChanged("BasePoint");
        }
    }

    /// <summary>
    /// The extents of the profile view
    /// </summary>
    public Extents3d Extents
    {
        get
        {
            return extents;
        }

        set
        {
            // Extents3d is returned by value, so changing it through the getter would alter only a
            // copy. A new value must be assigned here to store it and notify.
            extents = value;
            OnPropertyChanged("Extents");
        }
    }

    /// <summary>
    /// The vertical exaggeration
    /// </summary>
    public double VerticalExag
    {
        get
        {
            return verticalExag;
        }

        set
        {
            // Setting the exaggeration does not change Extents, ElevationMin or ElevationMax.
            // Callers must update those themselves.
            verticalExag = value;
            OnPropertyChanged("VerticalExag");
        }
    }

    /// <summary>
    /// The minimum elevation
    /// </summary>
    public double ElevationMin
    {
        get
        {
            return elevationMin;
        }

        set
        {
            elevationMin = value;
            OnPropertyChanged("ElevationMin");
        }
    }

    /// <summary>
    /// The maximum elevation
    /// </summary>
    public double ElevationMax
    {
        get
        {
            return elevationMax;
        }

        set
        {
            elevationMax = value;
            OnPropertyChanged("ElevationMax");
        }
    }
}
