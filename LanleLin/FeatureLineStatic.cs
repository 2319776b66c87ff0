/*
 * Holds a snapshot of a feature line with the id and name of its site alongside the shared fields
 * of C3DObjectStatic; setters store their value and notify under the property name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class FeatureLineStatic : C3DObjectStatic
    {
        ObjectId siteId;
        string siteName;

        public FeatureLineStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId siteId_, string siteName_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            // After the base constructor has received these values, they are assigned again
            // through the inherited ObjectId, Handle, Name, StyleId, StyleHandle, StyleName and
            // IsSelected setters; the layer values reach the base only through the constructor
            // call.
            this.ObjectId = objectId_;
            this.Handle = handle_;
            this.Name = name_;
            this.StyleId = styleId_;
            this.StyleHandle = styleHandle_;
            this.StyleName = styleName_;
            this.IsSelected = isSelected_;
            this.siteId = siteId_;
            this.siteName = siteName_;


        }
        /// <summary>
        /// Site id and site name are set independently of each other.
        /// </summary>
        public ObjectId SiteId
        {
            get { return this.siteId; }
            set
            {
                this.siteId = value;
                OnPropertyChanged("SiteId");
            }
        }

        public string SiteName
        {
            get { return this.siteName; }
            set
            {
                this.siteName = value;
                OnPropertyChanged("SiteName");
            }
        }
    }
}
