/*
 * Holds a snapshot of a COGO point: the shared id, style and layer data go to C3DObjectStatic,
 * while the point number, description and label style id, handle and name are kept here. Setters
 * assign and then call OnPropertyChanged with the property name, even when the new value equals
 * the old one.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class CogoPointStatic: C3DObjectStatic
    {

        /// <summary>
        /// Unsigned, so the number ranges from 0 to 4294967295 and a negative value cannot be
        /// stored.
        /// </summary>
        uint pointNumber;
        string pointDescription;
        ObjectId pointLabelStyleId;
        Handle pointLabelStyleHandle;
        string pointLabelStyleName;

        /// <summary>
        /// The pointName_ argument fills the base name slot; the label style is kept separately
        /// from the point style passed as styleId_, styleHandle_ and styleName_.
        /// </summary>
        public CogoPointStatic(ObjectId objectId_, Handle handle_, string pointName_, ObjectId styleId_, Handle styleHandle_, string styleName_,
                                ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
                                uint pointNumber_, string pointDescription_, ObjectId pointLabelStyleId_, Handle pointLabelStyleHandle_, string pointLabelStyleName_) 
                                : base(objectId_, handle_, pointName_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.pointNumber = pointNumber_;
            this.pointDescription = pointDescription_;
            this.pointLabelStyleId = pointLabelStyleId_;
            this.pointLabelStyleHandle = pointLabelStyleHandle_;
            this.pointLabelStyleName = pointLabelStyleName_;

        }

        /// <summary>
        /// The notification key is a literal string, so renaming this property also means changing
        /// the string passed to OnPropertyChanged.
        /// </summary>
        public uint PointNumber
        {
            get { return this.pointNumber; }
            set
            {
                this.pointNumber = value;
                OnPropertyChanged("PointNumber");
            }
        }

        public string PointDescription 
        {
            get { return this.pointDescription; }
            set 
            {
                this.pointDescription = value;
                OnPropertyChanged("PointDescription");
            }
        }
        
        /// <summary>
        /// Id, handle and name of the label style are three independent fields; setting one does
        /// not update the other two, so callers keep them in step.
        /// </summary>
        public ObjectId PointLabelStyleId 
        {
            get { return this.pointLabelStyleId; }
            set 
            {
                this.pointLabelStyleId = value;
                OnPropertyChanged("PointLabelStyleId");
            }
        }
        public Handle PointLabelStyleHandle 
        {
            get { return this.pointLabelStyleHandle; }
            set 
            {
                this.pointLabelStyleHandle = value;
                OnPropertyChanged("PointLabelStyleHandle");
            }
        }
        public string PointLabelStyleName 
        {
            get { return this.pointLabelStyleName; }
            set 
            {
                this.pointLabelStyleName = value;
                OnPropertyChanged("PointLabelStyleName");
            }
        }
    }
}
