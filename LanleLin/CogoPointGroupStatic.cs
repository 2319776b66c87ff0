/*
 * Holds a snapshot of a point group's identity, style and selection state plus the id, handle and
 * name of its label style; each setter stores its value and then calls the inherited
 * OnPropertyChanged with the property name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class CogoPointGroupStatic : C3DObjectStatic
    {
        ObjectId labelStyleId;
        Handle labelStyleHandle;
        string labelStyleName;

        /// <summary>
        /// Takes no layer arguments: the base receives ObjectId.Null, a default Handle, a null
        /// layer name, a default Color and false for both layer flags, so the layer members of a
        /// group carry no layer's data.
        /// </summary>
        public CogoPointGroupStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_, Boolean isSelected_, ObjectId labelStyleId_, Handle labelStyleHandle_, string labelStyleName_)
                                : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_, ObjectId.Null, new Handle(), null, new Autodesk.AutoCAD.Colors.Color(), false, false, isSelected_)
        {
            this.labelStyleId = labelStyleId_;
            this.labelStyleHandle = labelStyleHandle_;
            this.labelStyleName = labelStyleName_;
        }

        public ObjectId LabelStyleId
        {
            get { return this.labelStyleId; }
            set
            {
                this.labelStyleId = value;
                OnPropertyChanged("LabelStyleId");
            }
        }
        public Handle LabelStyleHandle
        {
            get { return this.labelStyleHandle; }
            set
            {
                this.labelStyleHandle = value;
                OnPropertyChanged("LabelStyleHandle");
            }
        }
        public string LabelStyleName
        {
            get { return this.labelStyleName; }
            set
            {
                this.labelStyleName = value;
                OnPropertyChanged("LabelStyleName");
            }
        }

    }
}
