/*
 * Holds a snapshot of a pipe together with the id and name of its network; the shared identity,
 * style and layer values are forwarded to C3DObjectStatic.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using System;

namespace LanleLin
{
    public class PipeStatic : C3DObjectStatic
    {
        ObjectId networkId;
        string networkName;

        /// <summary>
        /// The networkId and networkName parameters share the field names, so the this. prefix in
        /// the body is what directs the values into the fields.
        /// </summary>
        public PipeStatic(ObjectId objectId_, Handle handle_, string name_, ObjectId styleId_, Handle styleHandle_, string styleName_,
            ObjectId layerId_, Handle layerHandle_, string layerName_, Autodesk.AutoCAD.Colors.Color layerColor_, Boolean layerOff_, Boolean layerFrozen_, Boolean isSelected_,
            ObjectId networkId, string networkName) : base(objectId_, handle_, name_, styleId_, styleHandle_, styleName_,
                                                                         layerId_, layerHandle_, layerName_, layerColor_, layerOff_, layerFrozen_, isSelected_)
        {
            this.networkId = networkId;
            this.networkName = networkName;


        }
        /// <summary>
        /// The setter notifies even when the id is unchanged.
        /// </summary>
        public ObjectId NetworkId
        {
            get { return this.networkId; }
            set
            {
                this.networkId = value;
                OnPropertyChanged("NetworkId");
            }
        }

        public string NetworkName
        {
            get { return this.networkName; }
            set
            {
                this.networkName = value;
                OnPropertyChanged("NetworkName");
            }
        }
    }
}
