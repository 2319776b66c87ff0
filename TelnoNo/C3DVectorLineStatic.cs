/*
 * Keeps a per-object record of an AutoCAD entity: its id, handle and name, its layer's id, handle,
 * name and off and frozen flags, the ConvertToAlignmentType value in ObjectType, and an IsSelected
 * flag. Values arrive once through the constructor, which writes the fields without notifying
 * anyone. After that, every property setter assigns its field and then raises PropertyChanged with
 * that property's name, so listeners see edits such as toggling IsSelected.
 */
using Autodesk.AutoCAD.DatabaseServices;

using System.ComponentModel;

public class C3DVectorLineStatic : INotifyPropertyChanged
{
    private ObjectId objectId;
    private Handle handle;
    private string name;
    private ObjectId layerId;
    private Handle layerHandle;
    private string layerName;
    private bool layerOff;
    private bool layerFrozen;

    private ConvertToAlignmentType objectType;
    private bool isSelected;

    public C3DVectorLineStatic(Autodesk.AutoCAD.DatabaseServices.ObjectId objectId_, Autodesk.AutoCAD.DatabaseServices.Handle handle_, string name_,
        Autodesk.AutoCAD.DatabaseServices.ObjectId layerId, Autodesk.AutoCAD.DatabaseServices.Handle layerHandle, string layerName, bool layerOff, bool layerFrozen,
        ConvertToAlignmentType objectType, bool isSelected_)
    {
        // Each constructor parameter, with or without a trailing underscore, maps one-to-one onto
        // the field with the same stem. None of them goes through a setter, so no PropertyChanged
        // is raised during construction.
        this.objectId = objectId_;
        this.handle = handle_;
        this.name = name_;

        this.layerId = layerId;
        this.layerHandle = layerHandle;
        this.layerName = layerName;
        this.layerOff = layerOff;
        this.layerFrozen = layerFrozen;

        this.objectType = objectType;
        this.isSelected = isSelected_;
    }

    public ObjectId ObjectId
    {
        get { return objectId; }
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

    public string Name
    {
        get { return name; }
        set
        {
            name = value;
            OnPropertyChanged("Name");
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

    public ConvertToAlignmentType ObjectType
    {
        get { return objectType; }
        set
        {
            objectType = value;
            OnPropertyChanged("ObjectType");
        }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        // This is raised even when the value does not change, because nothing compares it with the
        // stored flag. The name string must be kept in step with the property name if the property
        // is renamed.
        set
        {
            isSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }

    // Implement the PropertyChanged event handler
    public event PropertyChangedEventHandler PropertyChanged;

    // Method to invoke the PropertyChanged event
    protected void OnPropertyChanged(string propertyName)
    {
        // The null-conditional invocation makes this a no-op when there are no subscribers, and
        // because it is protected, derived classes can call it too.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
