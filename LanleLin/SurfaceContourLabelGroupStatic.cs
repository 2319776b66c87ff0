/*
 * Holds a snapshot of a contour label group: beside the shared id, style, layer and selection
 * fields of C3DObjectStatic it keeps the id, handle and name of a minor contour style and of a
 * major contour style. Each of the six setters stores its value and then calls OnPropertyChanged
 * with its own property name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class SurfaceContourLabelGroupStatic : C3DObjectStatic
    {
        /// <summary>
        /// The three minor style fields are set one at a time, so a caller changing the style must
        /// set id, handle and name together to keep them describing the same style.
        /// </summary>
        ObjectId minorContourStyleId;
        Handle minorContourStyleHandle;
        string minorContourStyleName;

        /// <summary>
        /// The major style triple mirrors the minor one and is independent of it; nothing stops
        /// both from referring to the same style.
        /// </summary>
        ObjectId majorContourStyleId;
        Handle majorContourStyleHandle;
        string majorContourStyleName;

        /// <summary>
        /// Unlike the other snapshots, there is no name parameter between handle_ and styleId_, so
        /// callers pass eighteen arguments and the base name slot receives null.
        /// </summary>
        public  SurfaceContourLabelGroupStatic(ObjectId objectId_, Handle handle_, 
            ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId minorContourStyleId_, Handle minorContourStyleHandle_, string minorContourStyleName_,
            ObjectId majorContourStyleId_, Handle majorContourStyleHandle_, string majorContourStyleName_)
                                : base(objectId_, handle_, null, styleId_, styleHandle_, styleName_, layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.minorContourStyleId = minorContourStyleId_;
            this.minorContourStyleHandle = minorContourStyleHandle_;
            this.minorContourStyleName = minorContourStyleName_;

            this.majorContourStyleId = majorContourStyleId_;
            this.majorContourStyleHandle = majorContourStyleHandle_;
            this.majorContourStyleName = majorContourStyleName_;
        }

        public ObjectId MinorContourStyleId
        {
            get { return this.minorContourStyleId; }
            set
            {
                this.minorContourStyleId = value;
                OnPropertyChanged("MinorContourStyleId");
            }
        }
        public Handle MinorContourStyleHandle
        {
            get { return this.minorContourStyleHandle; }
            set
            {
                this.minorContourStyleHandle = value;
                OnPropertyChanged("MinorContourStyleHandle");
            }
        }
        public string MinorContourStyleName
        {
            get { return this.minorContourStyleName; }
            set
            {
                this.minorContourStyleName = value;
                OnPropertyChanged("MinorContourStyleName");
            }
        }

        public ObjectId MajorContourStyleId
        {
            get { return this.majorContourStyleId; }
            set
            {
                this.majorContourStyleId = value;
                OnPropertyChanged("MajorContourStyleId");
            }
        }
        public Handle MajorContourStyleHandle
        {
            get { return this.majorContourStyleHandle; }
            set
            {
                this.majorContourStyleHandle = value;
                OnPropertyChanged("MajorContourStyleHandle");
            }
        }
        public string MajorContourStyleName
        {
            get { return this.majorContourStyleName; }
            set
            {
                this.majorContourStyleName = value;
                OnPropertyChanged("MajorContourStyleName");
            }
        }
    }
}
