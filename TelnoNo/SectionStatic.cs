/*
 * Holds a snapshot of a Civil 3D section's identity, style and layer data, plus the alignment and
 * section view it belongs to, for display or binding. Shared fields go to the base constructor,
 * the four extra links are stored here, and each setter raises a change notification carrying the
 * property's name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.ComponentModel;

public class SectionStatic : C3DObjectStatic, System.ComponentModel.INotifyPropertyChanged
{
    // Constructor
    public SectionStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId alignmentId_, string alignmentName_, ObjectId sectionViewId_, string sectionViewName_) :
        base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // Fields are set directly, not through the properties, so no change notification is raised
        // while the object is being built.
        this.alignmentId = alignmentId_;
        this.alignmentName = alignmentName_;
        this.sectionViewId = sectionViewId_;
        this.sectionViewName = sectionViewName_;
    }

    /// <summary>
    /// These defaults are always replaced, since the single constructor assigns every one of these
    /// fields.
    /// </summary>
    private ObjectId alignmentId = ObjectId.Null;
    private string alignmentName = "";
    private ObjectId sectionViewId = ObjectId.Null;
    private string sectionViewName = "";

    public ObjectId AlignmentId
    {
        get { return alignmentId; }
        set
        {
            alignmentId = value;
            // The string must match the property name exactly because listeners match on it;
            // renaming the property without updating this string leaves bound views stale.
            OnPropertyChanged("AlignmentId");
        }
    }
    public string AlignmentName
    {
        get { return alignmentName; }
        set { alignmentName = value; OnPropertyChanged("AlignmentName"); }
    }
    public ObjectId SectionViewId
    {
        get { return sectionViewId; }
        set { sectionViewId = value; OnPropertyChanged("SectionViewId"); }
    }
    public string SectionViewName
    {
        get { return sectionViewName; }
        set { sectionViewName = value; OnPropertyChanged("SectionViewName"); }
    }
}
