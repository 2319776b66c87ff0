/*
 * Holds a snapshot of an assembly's data on top of the shared C3DObjectStatic fields. The
 * constructor forwards the id, handle, name, style, layer and selection values to the base, and
 * keeps here the two string lists, the code set handle and a Point3d location. Each property
 * setter stores the new value and then calls the inherited OnPropertyChanged with the property's
 * own name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;
using System.Collections.Generic;

namespace LanleLin
{
    public class AssemblyStatic : C3DObjectStatic
    {
        List<string> links;
        List<string> strings;
        string codeSetHandle;
        Autodesk.AutoCAD.Geometry.Point3d location;


        public AssemblyStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            List<string> links_, List<string> strings_, string codeSetHandle_, Autodesk.AutoCAD.Geometry.Point3d location_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            // The lists are stored by reference, not copied, so later edits to the caller's lists
            // show through Links and Strings without any notification; only assigning a new list
            // through a setter notifies.
            this.links = links_;
            this.strings = strings_;
            this.codeSetHandle = codeSetHandle_;
            this.location = location_;
           


        }

        public List<string> Links
        {
            get { return this.links; }
            set
            {
                this.links = value;
                OnPropertyChanged("Links");
            }
        }

        public List<string> Strings
        {
            get { return this.strings; }
            set
            {
                this.strings = value;
                OnPropertyChanged("Strings");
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

        public Autodesk.AutoCAD.Geometry.Point3d Location
        {
            get { return this.location; }
            set
            {
                this.location = value;
                OnPropertyChanged("Location");
            }
        }
    }
}
