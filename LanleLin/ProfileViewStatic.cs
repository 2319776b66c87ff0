/*
 * Holds a snapshot of a profile view: beside the shared C3DObjectStatic fields it keeps the id and
 * name of an alignment, a base point, 3D extents, a vertical exaggeration and a minimum and
 * maximum elevation. Each setter stores its value and calls OnPropertyChanged with the property
 * name; Point3d and Extents3d are structs, so they are copied on every get and set.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace LanleLin
{
    public class ProfileViewStatic : C3DObjectStatic
    {
        ObjectId alignmentId;
        string alignmentName;
        Point3d basePoint;
        Extents3d extents;
        double verticalExag;
        /// <summary>
        /// The constructor and setters do not compare elevationMin with elevationMax, so a snapshot
        /// holding a minimum above its maximum is stored as given.
        /// </summary>
        double elevationMin;
        double elevationMax;


        public ProfileViewStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId alignmentId_, string alignmentName_, Point3d basePoint_, Extents3d extents_, double verticalExag_, double elevationMin_, double elevationMax_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.alignmentId = alignmentId_;
            this.alignmentName = alignmentName_;
            this.basePoint = basePoint_;
            this.extents = extents_;
            this.verticalExag = verticalExag_;
            this.elevationMin = elevationMin_;
            this.elevationMax = elevationMax_;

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
        /// BasePoint is copied in and out; assigning through this setter is the only way to change
        /// it with a notification.
        /// </summary>
        public Point3d BasePoint
        {
            get { return this.basePoint; }
            set
            {
                this.basePoint = value;
                OnPropertyChanged("BasePoint");
            }
        }
        /// <summary>
        /// Because Extents3d is a struct, changing the returned extents alters only a copy; assign
        /// a whole new Extents3d to update the field and notify.
        /// </summary>
        public Extents3d Extents
        {
            get { return this.extents; }
            set
            {
                this.extents = value;
                OnPropertyChanged("Extents");
            }
        }
        /// <summary>
        /// A plain double with no range check; zero or negative values are stored as given.
        /// </summary>
        public double VerticalExag
        {
            get { return this.verticalExag; }
            set
            {
                this.verticalExag = value;
                OnPropertyChanged("VerticalExag");
            }
        }
        public double ElevationMin
        {
            get { return this.elevationMin; }
            set
            {
                this.elevationMin = value;
                OnPropertyChanged("ElevationMin");
            }
        }
        public double ElevationMax
        {
            get { return this.elevationMax; }
            set
            {
                this.elevationMax = value;
                OnPropertyChanged("ElevationMax");
            }
        }
    }
}
