using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// A static representation of Civil 3D objects
/// </summary>
public class C3DObjectStatic : INotifyPropertyChanged
{
    /// <summary>
    /// Ids are valid only for the drawing session that is open, while handles are saved with the
    /// drawing. Each object, style and layer is kept both ways, and the two forms are set
    /// separately.
    /// </summary>
    private ObjectId objectId;
    private Handle handle;
    private string name;
    private ObjectId styleId;
    private Handle styleHandle;
    private string styleName;
    private ObjectId layerId;
    private Handle layerHandle;
    private string layerName;
    /// <summary>
    /// Color is a class in the AutoCAD API, so this field holds the instance the caller passed and
    /// not a copy of it.
    /// </summary>
    private Color layerColor;
    /// <summary>
    /// Off and frozen are separate layer states stored independently, so both can be true at once.
    /// </summary>
    private bool layerOff;
    private bool layerFrozen;
    private bool isSelected;

    /// <summary>
    /// Constructor for the C3DObjectStatic class
    /// </summary>
    /// <param name="objectId_">The object Id</param>
    /// <param name="handle_">The object handle</param>
    /// <param name="name_">The object name</param>
    /// <param name="styleId_">The object style Id</param>
    /// <param name="styleHandle_">The object style handle</param>
    /// <param name="styleName_">The object style name</param>
    /// <param name="layerId">The layer Id</param>
    /// <param name="layerHandle">The layer handle</param>
    /// <param name="layerName">The layer name</param>
    /// <param name="layerColor_">The layer color</param>
    /// <param name="layerOff">The layer state (off)</param>
    /// <param name="layerFrozen">The layer state (frozen)</param>
    /// <param name="isSelected_">The selected property</param>
    public C3DObjectStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId, Handle layerHandle, string layerName, Color layerColor_, bool layerOff, bool layerFrozen, bool isSelected_)
    {
        // Fields are assigned directly instead of through the properties, so building a record
        // raises no PropertyChanged events.
        objectId = objectId_;
        handle = handle_;
        name = name_;
        styleId = styleId_;
        styleHandle = styleHandle_;
        styleName = styleName_;
        this.layerId = layerId;
        this.layerHandle = layerHandle;
        this.layerName = layerName;
        layerColor = layerColor_;
        this.layerOff = layerOff;
        this.layerFrozen = layerFrozen;
        isSelected = isSelected_;
    }

    /// <summary>
    /// The object Id
    /// </summary>
    public ObjectId ObjectId
    {
        get
        {
            return objectId;
        }

        set
        {
            objectId = value;
            // The string must match the property name exactly, or WPF bindings to the property
            // will not refresh. Every set raises the event, even when the new value equals the old
            // one.
            OnPropertyChanged("ObjectId");
        }
    }

    /// <summary>
    /// The object handle
    /// </summary>
    public Handle Handle
    {
        get
        {
            return handle;
        }

        set
        {
            handle = value;
            OnPropertyChanged("Handle");
        }
    }

    /// <summary>
    /// The object name
    /// </summary>
    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
            OnPropertyChanged("Name");
        }
    }

    /// <summary>
    /// The object style ID
    /// </summary>
    public ObjectId StyleId
    {
        get
        {
            return styleId;
        }

        set
        {
            styleId = value;
            OnPropertyChanged("StyleId");
        }
    }

    /// <summary>
    /// The object style handle
    /// </summary>
    public Handle StyleHandle
    {
        get
        {
            return styleHandle;
        }

        set
        {
            styleHandle = value;
            OnPropertyChanged("StyleHandle");
        }
    }

    /// <summary>
    /// The object style name
    /// </summary>
    public string StyleName
    {
        get
        {
            return styleName;
        }

        set
        {
            styleName = value;
            OnPropertyChanged("StyleName");
        }
    }

    /// <summary>
    /// The layer Id
    /// </summary>
    public ObjectId LayerId
    {
        get
        {
            return layerId;
        }

        set
        {
            layerId = value;
            OnPropertyChanged("LayerId");
        }
    }

    /// <summary>
    /// The layer handle
    /// </summary>
    public Handle LayerHandle
    {
        get
        {
            return layerHandle;
        }

        set
        {
            layerHandle = value;
            OnPropertyChanged("LayerHandle");
        }
    }

    /// <summary>
    /// The layer name
    /// </summary>
    public string LayerName
    {
        get
        {
            return layerName;
        }

        set
        {
            layerName = value;
            OnPropertyChanged("LayerName");
        }
    }

    /// <summary>
    /// The layer color
    /// </summary>
    public Color LayerColor
    {
        get
        {
            return layerColor;
        }

        set
        {
            layerColor = value;
            OnPropertyChanged("LayerColor");
        }
    }

    /// <summary>
    /// The layer state (false = On, true = Off)
    /// </summary>
    public bool LayerOff
    {
        get
        {
            return layerOff;
        }

        set
        {
            layerOff = value;
            OnPropertyChanged("LayerOff");
        }
    }

    /// <summary>
    /// The layer state (false = Thawed, true =  Frozen)
    /// </summary>
    public bool LayerFrozen
    {
        get
        {
            return layerFrozen;
        }

        set
        {
            layerFrozen = value;
            OnPropertyChanged("LayerFrozen");
        }
    }

    /// <summary>
    /// Is the object selected or not
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }

        set
        {
            isSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }

    /// <summary>
    /// Event delegate for property changed on this object
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// On property changed
    /// </summary>
    /// <param name="propertyName">The name of the property that changed</param>
    protected void OnPropertyChanged(string propertyName)
    {
        // The handler is copied to a local first. A subscriber that removes itself between the
        // null check and the call then cannot cause a NullReferenceException.
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            // The sender is this instance, so a derived record reports itself and not the base
            // type.
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
