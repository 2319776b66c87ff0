/*
 * Holds an AutoCAD object's id and handle along with its layer's id, handle, name, color and off
 * and frozen flags, so these can be read later without reopening the database. The constructor
 * fills every field directly and raises no events. After that, each property setter stores its
 * value and then calls OnPropertyChanged with its own name, so listeners see the new value when
 * they are notified.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using System.ComponentModel;

public class ACADobjectStatic : INotifyPropertyChanged
{
    // Fields
    private ObjectId objectId;
    private Handle handle;
    private ObjectId layerId;
    private Handle layerHandle;
    private string layerName;
    private Color layerColor;
    private bool layerOff;
    private bool layerFrozen;

    // Constructor
    public ACADobjectStatic(ObjectId objectId_, Handle handle_, ObjectId layerId, Handle layerHandle, string layerName,
        Color layerColor_, bool layerOff, bool layerFrozen)
    {
        // Fields are assigned directly rather than through the properties, so building an instance
        // fires no PropertyChanged.
        objectId = objectId_;
        handle = handle_;
        this.layerId = layerId;
        this.layerHandle = layerHandle;
        this.layerName = layerName;
        this.layerColor = layerColor_;
        this.layerOff = layerOff;
        this.layerFrozen = layerFrozen;
    }

    public ObjectId ObjectId
    {
        get { return objectId; }
        // There is no equality check, so assigning the current value still raises PropertyChanged.
        // The string passed must match the property name exactly, or listeners keyed on the name
        // miss the change.
        set
        {
            objectId = value;
            OnPropertyChanged("ObjectId");
        }
    }

    public Handle Handle
    {
        get { return handle; }
        set
        {
            handle = value;
            OnPropertyChanged("Handle");
        }
    }

    public ObjectId LayerId
    {
        get { return layerId; }
        set
        {
            layerId = value;
            OnPropertyChanged("LayerId");
        }
    }

    public Handle LayerHandle
    {
        get { return layerHandle; }
        set
        {
            layerHandle = value;
            OnPropertyChanged("LayerHandle");
        }
    }

    public string LayerName
    {
        get { return layerName; }
        set
        {
            layerName = value;
            OnPropertyChanged("LayerName");
        }
    }

    public Color LayerColor
    {
        get { return layerColor; }
        set
        {
            layerColor = value;
            OnPropertyChanged("LayerColor");
        }
    }

    public bool LayerOff
    {
        get { return layerOff; }
        set
        {
            layerOff = value;
            OnPropertyChanged("LayerOff");
        }
    }

    public bool LayerFrozen
    {
        get { return layerFrozen; }
        set
        {
            layerFrozen = value;
            OnPropertyChanged("LayerFrozen");
        }
    }

    // Implement the PropertyChanged event handler
    public event PropertyChangedEventHandler PropertyChanged;

    // Method to invoke the PropertyChanged event
    protected void OnPropertyChanged(string propertyName)
    {
        // With no subscribers the event is null and the null-conditional call does nothing; the
        // sender passed is this instance.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
