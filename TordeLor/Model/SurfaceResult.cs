/*
 * Wraps one Civil 3D surface for display in a bound WPF view. It holds the surface's ObjectId,
 * name, runtime type, an icon pack URI and optional property snapshots. Each constructor picks the
 * icon from the type it is given. The constructors differ only in which property snapshots they
 * fill: terrain, volume or none. Only the name can change after construction, and only the name
 * raises change notifications.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.ComponentModel;

namespace TordeLor.Model
{
    public class SurfaceResult : INotifyPropertyChanged
    {
        ObjectId surfaceId;
        string surfaceName;
        Type surfaceType;
        string surfaceIcon;
        /// <summary>
        /// These four fields are set only by constructors. Any that a constructor does not take
        /// stay null, so readers must null-check them. No constructor sets both the terrain and
        /// volume snapshots.
        /// </summary>
        GeneralSurfaceProperties generalSurfaceProperties;
        TinSurfaceProperties tinSurfaceProperties;
        VolumeSurfaceProperties volumeSurfaceProperties;
        TerrainSurfaceProperties terrainSurfaceProperties;

        
        public ObjectId SurfaceId
        {
            get { return surfaceId; }
        }
        /// <summary>
        /// This is the only setter in the class and the only member that raises PropertyChanged. A
        /// binding therefore refreshes after a rename, but never for the other values, which cannot
        /// change anyway.
        /// </summary>
        public string SurfaceName
        {
            get { return surfaceName; }
            set
            {
                surfaceName = value;
                OnPropertyChanged("SurfaceName");
            }
        }
        public Type SurfaceType
        {
            get { return surfaceType; }
        }
        public string SurfaceIcon
        {
            get { return surfaceIcon; }
        }
        public GeneralSurfaceProperties GeneralSurfaceProperties
        {
            get { return generalSurfaceProperties; }
        }
        public TinSurfaceProperties TinSurfaceProperties
        {
            get { return tinSurfaceProperties; }
        }
        public TerrainSurfaceProperties TerrainSurfaceProperties
        {
            get { return terrainSurfaceProperties; }
        }
        public VolumeSurfaceProperties VolumeSurfaceProperties
        {
            get { return volumeSurfaceProperties; }
        }



        /// <summary>
        /// This overload takes terrain properties and leaves volumeSurfaceProperties null.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_, GeneralSurfaceProperties generalSurfaceProperties_, TinSurfaceProperties tinSurfaceProperties_, TerrainSurfaceProperties terrainSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            // The icon is computed once here. It stays in step with surfaceType because
            // SurfaceType has no setter.
            surfaceIcon = SetSurfaceIcon(surfaceType_);

            //props
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            terrainSurfaceProperties = terrainSurfaceProperties_;

        }

        /// <summary>
        /// This overload stores identity only, so all four property getters return null.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            surfaceIcon = SetSurfaceIcon(surfaceType_);

        }

        /// <summary>
        /// This overload takes volume properties and leaves terrainSurfaceProperties null. Passing
        /// typeof(TinVolumeSurface) gives the volume icon, while any other type gives the TIN icon.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_, GeneralSurfaceProperties generalSurfaceProperties_, TinSurfaceProperties tinSurfaceProperties_, VolumeSurfaceProperties volumeSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            surfaceIcon = SetSurfaceIcon(surfaceType_);

            //props
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            volumeSurfaceProperties = volumeSurfaceProperties_;

        }
        /// <summary>
        /// Only an exact match on TinVolumeSurface gets the volume icon; subclasses, every other
        /// type and null all fall back to the TIN icon. Both paths are WPF pack URIs resolved in
        /// the TordeLor assembly, so the images have to be resources of that assembly.
        /// </summary>
        private string SetSurfaceIcon(Type surfaceType_) {
            var surfaceVolumeIconPath = "/TordeLor;component/Resources/UI/CYVOTOR_TYPE_SurfaceVolume.png";
            var surfaceTinIconPath = "/TordeLor;component/Resources/UI/CYVOTOR_TYPE_SurfaceTin.png";
            
            if (surfaceType_ == typeof(TinVolumeSurface))
            {
                return (surfaceVolumeIconPath);
            }
            else { return (surfaceTinIconPath); }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// When no handler is attached, PropertyChanged is null and raising the event does nothing.
        /// Otherwise every subscriber receives this instance and the given property name.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
