/*
 * Holds the state of a surface contour label group as plain values. It adds minor and major
 * contour style data to the object, style and layer data kept by the C3DObjectStatic base. Each
 * style is stored three ways, as an ObjectId, a Handle and a name. The three are set
 * independently, so nothing keeps them in step. Every setter raises PropertyChanged so that bound
 * views can refresh.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using System.ComponentModel;

public class SurfaceContourLabelGroupStatic : C3DObjectStatic, INotifyPropertyChanged
{
    private ObjectId minorContourStyleId;
    private Handle minorContourStyleHandle;
    private string minorContourStyleName;

    private ObjectId majorContourStyleId;
    private Handle majorContourStyleHandle;
    private string majorContourStyleName;

    // Constructor
    public SurfaceContourLabelGroupStatic(
        ObjectId objectId_,
        Handle handle_,
        ObjectId styleId_,
        Handle styleHandle_,
        string styleName_,
        ObjectId layerId_,
        Handle layerHandle_,
        string layerName_,
        Autodesk.AutoCAD.Colors.Color layerColor_,
        bool layerOff_,
        bool layerFrozen_,
        bool isSelected_,
        ObjectId minorContourStyleId_,
        Handle minorContourStyleHandle_,
        string minorContourStyleName_,
        ObjectId majorContourStyleId_,
        Handle majorContourStyleHandle_,
        string majorContourStyleName_)
        : base(objectId_, handle_, null, styleId_, styleHandle_, styleName_,
               layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // The six style fields are assigned directly rather than through the setters, so building
        // an instance raises no PropertyChanged events.
        minorContourStyleId = minorContourStyleId_;
        minorContourStyleHandle = minorContourStyleHandle_;
        minorContourStyleName = minorContourStyleName_;
        majorContourStyleId = majorContourStyleId_;
        majorContourStyleHandle = majorContourStyleHandle_;
        majorContourStyleName = majorContourStyleName_;
    }

    // Properties
    public ObjectId MinorContourStyleId
    {
        get => minorContourStyleId;
        // Raises the change event on every assignment, even when the new value equals the old one.
        // The other five properties work the same way.
        set
        {
            minorContourStyleId = value;
            // nameof ties the event's property name to the property itself, so renaming the
            // property keeps bindings notified.
            OnPropertyChanged(nameof(MinorContourStyleId));
        }
    }

    public Handle MinorContourStyleHandle
    {
        get => minorContourStyleHandle;
        set
        {
            minorContourStyleHandle = value;
            OnPropertyChanged(nameof(MinorContourStyleHandle));
        }
    }

    public string MinorContourStyleName
    {
        get => minorContourStyleName;
        set
        {
            minorContourStyleName = value;
            OnPropertyChanged(nameof(MinorContourStyleName));
        }
    }

    public ObjectId MajorContourStyleId
    {
        get => majorContourStyleId;
        set
        {
            majorContourStyleId = value;
            OnPropertyChanged(nameof(MajorContourStyleId));
        }
    }

    public Handle MajorContourStyleHandle
    {
        get => majorContourStyleHandle;
        set
        {
            majorContourStyleHandle = value;
            OnPropertyChanged(nameof(MajorContourStyleHandle));
        }
    }

    public string MajorContourStyleName
    {
        get => majorContourStyleName;
        set
        {
            majorContourStyleName = value;
            OnPropertyChanged(nameof(MajorContourStyleName));
        }
    }
}
