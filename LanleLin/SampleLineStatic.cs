/*
 * Holds a snapshot of a sample line with the id and name of both its alignment and its sample line
 * group, alongside the shared identity, style and layer fields forwarded to C3DObjectStatic. Each
 * of the four setters stores its value and calls OnPropertyChanged with the matching property
 * name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class SampleLineStatic : C3DObjectStatic
    {
        ObjectId alignmentId;
        string alignmentName;
        ObjectId sampleLineGroupId;
        string sampleLineGroupName;


        /// <summary>
        /// The last four parameters reuse the field names, so the this. prefix is what stores them
        /// in the fields; without it each line would assign a parameter to itself.
        /// </summary>
        public SampleLineStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId alignmentId, string alignmentName,ObjectId sampleLineGroupId, string sampleLineGroupName ) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.alignmentId = alignmentId;
            this.alignmentName = alignmentName;
            this.sampleLineGroupId = sampleLineGroupId;
            this.sampleLineGroupName = sampleLineGroupName;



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
        /// The group id and the alignment id are separate fields; nothing in this class keeps them
        /// consistent with each other.
        /// </summary>
        public ObjectId SampleLineGroupId
        {
            get { return this.sampleLineGroupId; }
            set
            {
                this.sampleLineGroupId = value;
                OnPropertyChanged("SampleLineGroupId");
            }
        }

        public string SampleLineGroupName
        { 
            get { return this.sampleLineGroupName; }
            set
            {
                this.sampleLineGroupName = value;
                OnPropertyChanged("SampleLineGroupName");
            }
        }
    }
}
