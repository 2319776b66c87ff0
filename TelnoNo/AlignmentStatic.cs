using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// A static representation of Alignment objects
/// </summary>
public class AlignmentStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// Stations are stored as given. Nothing here keeps StartStation at or below EndStation.
    /// </summary>
    private double startStation;
    private double endStation;
    private List<ProfileStatic> profiles;

    /// <summary>
    /// Constructor for the AlignmentStatic class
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
    /// <param name="startStation_">The alignment start station</param>
    /// <param name="endStation_">The alignment end station</param>
    public AlignmentStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, double startStation_, double endStation_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        startStation = startStation_;
        endStation = endStation_;
        // The profile list is fetched once, using this alignment's id, while the record is being
        // built. Profiles added to or removed from the drawing later are not picked up.
        profiles = C3Dobjects.GetProfilesForAlignment(objectId_);
    }

    /// <summary>
    /// The alignment start station
    /// </summary>
    public double StartStation
    {
        get
        {
            return startStation;
        }

        set
        {
            startStation = value;
            OnPropertyChanged("StartStation");
        }
    }

    /// <summary>
    /// The alignment end station
    /// </summary>
    public double EndStation
    {
        get
        {
            return endStation;
        }

        set
        {
            endStation = value;
            OnPropertyChanged("EndStation");
        }
    }

    /// <summary>
    /// The profiles for this alignment
    /// </summary>
    public List<ProfileStatic> Profiles
    {
        get
        {
            // There is no setter, so Profiles never raises PropertyChanged. List<T> reports no
            // changes of its own, so a bound view shows only the items present when it first read
            // the list.
            return profiles;
        }
    }
}
