/*
 * Holds a snapshot of a section with the id and name of its alignment and of a section view, on
 * top of the shared C3DObjectStatic fields. The constructor stores the four extra values directly
 * in fields, and each setter assigns its field and then calls OnPropertyChanged with the
 * property's name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace LanleLin
{
    public class SectionStatic : C3DObjectStatic
    {
        ObjectId alignmentId;
        string alignmentName;
        /// <summary>
        /// The section view is held both as an ObjectId and as a name; the two are set
        /// independently, so updating one through its setter leaves the other unchanged.
        /// </summary>
        ObjectId sectionViewId;
        string sectionViewName;

        public SectionStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId alignmentId_, string alignmentName_, ObjectId sectionViewId_, string sectionViewName_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.alignmentId = alignmentId_;
            this.alignmentName = alignmentName_;
            this.sectionViewId = sectionViewId_;
            this.sectionViewName = sectionViewName_;


        }

        /// <summary>
        /// Notification fires on every assignment, including one that repeats the current id.
        /// </summary>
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
        public ObjectId SectionViewId
        {
            get { return this.sectionViewId; }
            set
            {
                this.sectionViewId = value;
                OnPropertyChanged("SectionViewId");
            }
        }

        public string SectionViewName
        {
            get { return this.sectionViewName; }
            set
            {
                this.sectionViewName = value;
                OnPropertyChanged("SectionViewName");
            }
        }
    }
}
