/*
 * Holds a snapshot of a Civil 3D section view's identity, style and layer data together with its
 * alignment and sample line, in the same pattern as the section snapshot: base fields go to the
 * base constructor and each extra property notifies on change.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;


public class SectionViewStatic : C3DObjectStatic, System.ComponentModel.INotifyPropertyChanged
{
    public SectionViewStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, bool layerOff_, bool layerFrozen_, bool isSelected_, ObjectId alignmentId_, string alignmentName_, ObjectId sampleLineId_) :
        base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
    {
        // Direct field assignment keeps construction silent; only later property sets raise
        // notifications.
        this.alignmentId = alignmentId_;
        this.alignmentName = alignmentName_;
        this.sampleLineId = sampleLineId_;
    }

    private ObjectId alignmentId = ObjectId.Null;
    private string alignmentName = "";
    private ObjectId sampleLineId = ObjectId.Null;

    public ObjectId AlignmentId
    {
        get { return alignmentId; }
        set
        {
            alignmentId = value;
            OnPropertyChanged("AlignmentId");
        }
    }
    public string AlignmentName
    {
        get { return alignmentName; }
        set { alignmentName = value; OnPropertyChanged("AlignmentName"); }
    }
    public ObjectId SampleLineId
    {
        get { return sampleLineId; }
        set
        {
            // Unlike the section snapshot, only the sample line's id is kept here, with no name
            // beside it.
            sampleLineId = value;
            OnPropertyChanged("SampleLineId");
        }
    }
}
