using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// A static representation of Assembly objects
/// </summary>
public class AssemblyStatic : C3DObjectStatic, INotifyPropertyChanged
{
    /// <summary>
    /// The lists are stored by reference, not copied. Later changes to the caller's list show up
    /// here, and adding or removing items raises no PropertyChanged.
    /// </summary>
    private List<string> links;
    private List<string> strings;
    /// <summary>
    /// The code set handle is kept as text, unlike the Handle-typed fields inherited from the base.
    /// </summary>
    private string codeSetHandle;
    /// <summary>
    /// Point3d is a value type, so this field holds its own copy, and changing a coordinate means
    /// assigning a whole new point.
    /// </summary>
    private Point3d location;

    /// <summary>
    /// Constructor for the AssemblyStatic class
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
    /// <param name="links_">The string list of assembly links</param>
    /// <param name="strings_">The string list of assembly strings</param>
    /// <param name="codeSetHandle_">The code set handle for this assembly</param>
    /// <param name="location_">The assembly location point</param>
    public AssemblyStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, List<string> links_, List<string> strings_, string codeSetHandle_, Point3d location_)
    : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        links = links_;
        strings = strings_;
        codeSetHandle = codeSetHandle_;
        location = location_;
    }

    /// <summary>
    /// The string list of assembly links
    /// </summary>
    public List<string> Links
    {
        get
        {
            return links;
        }

        set
        {
            // Only replacing the whole list raises a notification. Edits made to the list in place
            // are not reported.
            links = value;
            OnPropertyChanged("Links");
        }
    }

    /// <summary>
    /// The string list of assembly strings
    /// </summary>
    public List<string> Strings
    {
        get
        {
            return strings;
        }

        set
        {
            strings = value;
            OnPropertyChanged("Strings");
        }
    }

    /// <summary>
    /// The code set handle for this assembly
    /// </summary>
    public string CodeSetHandle
    {
        get
        {
            return codeSetHandle;
        }

        set
        {
            codeSetHandle = value;
            OnPropertyChanged("CodeSetHandle");
        }
    }

    /// <summary>
    /// The assembly location point
    /// </summary>
    public Point3d Location
    {
        get
        {
            return location;
        }

        set
        {
            location = value;
            OnPropertyChanged("Location");
        }
    }
}
