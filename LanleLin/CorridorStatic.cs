/*
 * Holds a snapshot of a corridor: the shared identity, style and layer values go to
 * C3DObjectStatic, and the auto-rebuild flag and code set handle are kept here.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class CorridorStatic : C3DObjectStatic
    {

        Boolean autoRebuild;
        /// <summary>
        /// The code set handle is a string rather than a Handle, unlike the style and layer handles
        /// passed to the base.
        /// </summary>
        string codeSetHandle;

        public CorridorStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            Boolean autoRebuild_, string codeSetHandle_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.autoRebuild = autoRebuild_;
            this.codeSetHandle = codeSetHandle_;

        }

        /// <summary>
        /// Setting AutoRebuild only changes this snapshot and calls OnPropertyChanged; nothing in
        /// this class touches the drawing.
        /// </summary>
        public Boolean AutoRebuild
        {
            get { return this.autoRebuild; }
            set
            {
                this.autoRebuild = value;
                OnPropertyChanged("AutoRebuild");
            }
        }

        public string CodeSetHandle
        {
            get { return this.codeSetHandle; }
            set
            {
                this.codeSetHandle = value;
                OnPropertyChanged("CodeSetHandle");
            }
        }
    }
}
