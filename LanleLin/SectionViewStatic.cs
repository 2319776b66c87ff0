/*
 * Holds a snapshot of a section view with the id and name of its alignment and the id of a sample
 * line, alongside the shared fields passed to C3DObjectStatic; setters store their value and then
 * call OnPropertyChanged with the property name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace LanleLin
{
    public class SectionViewStatic : C3DObjectStatic
    {
        ObjectId alignmentId;
        string alignmentName;
        /// <summary>
        /// Only the sample line's ObjectId is kept, with no name or handle beside it, unlike the
        /// alignment which has both an id and a name.
        /// </summary>
        ObjectId sampleLineId;

        public SectionViewStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId alignmentId_, string alignmentName_, ObjectId sampleLineId_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_) 
        {
            this.alignmentId = alignmentId_;
            this.alignmentName = alignmentName_;
            this.sampleLineId = sampleLineId_;

                                                                      
        }

        public ObjectId AlignmentId
        {
            get { return this.alignmentId; }
            set
            {
                this.alignmentId = value;
                OnPropertyChanged("AlignmentId");
            }
        }

        public string AlignmentName
        {
            get { return this.alignmentName; }
            set
            {
                this.alignmentName = value;
                OnPropertyChanged("AlignmentName");
            }
        }

        /// <summary>
        /// Assigning SampleLineId changes only this snapshot; the alignment fields are not updated
        /// to follow it.
        /// </summary>
        public ObjectId SampleLineId
        {
            get { return this.sampleLineId; }
            set
            {
                this.sampleLineId = value;
                OnPropertyChanged("SampleLineId");
            }
        }
    }
}
