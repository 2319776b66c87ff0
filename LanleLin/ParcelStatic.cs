/*
 * Holds a snapshot of a parcel together with the id and name of its site, on top of the shared
 * identity, style and layer fields that the constructor forwards to C3DObjectStatic.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class ParcelStatic : C3DObjectStatic
    {
        ObjectId siteId;
        string siteName;

        public ParcelStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId siteId_, string siteName_) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
           
            this.siteId = siteId_;
            this.siteName = siteName_;


        }
        /// <summary>
        /// SiteId and SiteName are stored separately, so changing one leaves the other as it was;
        /// each setter calls OnPropertyChanged with its own property name even if the value did not
        /// change.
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
