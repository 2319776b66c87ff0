/*
 * Holds a snapshot of a surface with its auto-rebuild flag and whether it is a volume surface,
 * alongside the shared fields forwarded to C3DObjectStatic; setters store the flag and call
 * OnPropertyChanged with the property name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class SurfaceStatic : C3DObjectStatic
    {
        Boolean autoRebuild;
        Boolean isVolumeSurface;

        /// <summary>
        /// The last parameter is named isVolumeSurface like the field, so the this. prefix is what
        /// stores it; autoRebuild_ has its own suffixed name.
        /// </summary>
        public SurfaceStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            Boolean autoRebuild_, bool isVolumeSurface) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.autoRebuild = autoRebuild_;
            this.isVolumeSurface = isVolumeSurface;
        }

        public Boolean AutoRebuild
        {
            get { return this.autoRebuild; }
            set
            {
                this.autoRebuild = value;
                OnPropertyChanged("AutoRebuild");
            }
        }

        public Boolean IsVolumeSurface
        {
            get { return this.isVolumeSurface; }
            set
            {
                this.isVolumeSurface = value;
                OnPropertyChanged("IsVolumeSurface");
            }
        }
    }
}
