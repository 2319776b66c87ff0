/*
 * Holds one Civil 3D surface's id, display name, type, icon path and optional property groups so a
 * WPF view can bind to them. Callers pick one of three constructors depending on which property
 * groups they have: one takes terrain properties, one takes volume properties, and one takes none.
 * Any group not passed stays null, so bindings to those groups must tolerate null. The icon path
 * is derived once from the type during construction. Only SurfaceName has a setter and raises
 * PropertyChanged; every other value is fixed once the constructor returns.
 */
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;

namespace DaldaVel.Model
{
    public class SurfaceResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Identity fields are assigned only in the constructors; the public properties expose them
        /// read-only.
        /// </summary>
        ObjectId surfaceId;
        string surfaceName;
        Type surfaceType;
        string surfaceIcon;

        /// <summary>
        /// No constructor fills both the terrain and the volume group, so at least one of them is
        /// always null.
        /// </summary>
        private GeneralSurfaceProperties generalSurfaceProperties;
        private TinSurfaceProperties tinSurfaceProperties;
        private VolumeSurfaceProperties volumeSurfaceProperties;
        private TerrainSurfaceProperties terrainSurfaceProperties;

        public ObjectId SurfaceId
        {
            get { return surfaceId; }
        }
        public string SurfaceName
        {
            get { return surfaceName; }
            // Only the stored name and the change notification are updated here; nothing is
            // written to the drawing object behind SurfaceId.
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

        public SurfaceResult(ObjectId surfaceId_,
                             string surfaceName_,
                             Type surfaceType_,
                             GeneralSurfaceProperties generalSurfaceProperties_,
                             TinSurfaceProperties tinSurfaceProperties_,
                             TerrainSurfaceProperties terrainSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            // The icon is chosen from the type argument, not from the object the id points to.
            surfaceIcon = SetSurfaceIcon(surfaceType_);
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            terrainSurfaceProperties = terrainSurfaceProperties_;
        }

        /// <summary>
        /// All four property groups stay null with this constructor, so only the name, type and
        /// icon are available.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_,
                             string surfaceName_,
                             Type surfaceType_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            surfaceIcon = SetSurfaceIcon(surfaceType_);
        }

        public SurfaceResult(ObjectId surfaceId_,
                             string surfaceName_,
                             Type surfaceType_,
                             GeneralSurfaceProperties generalSurfaceProperties_,
                             TinSurfaceProperties tinSurfaceProperties_,
                             VolumeSurfaceProperties volumeSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            surfaceIcon = SetSurfaceIcon(surfaceType_);
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            volumeSurfaceProperties = volumeSurfaceProperties_;
        }

        /// <summary>
        /// The type comparison is exact, so only TinVolumeSurface gets the volume icon. Any other
        /// type, including a derived type or null, gets the TIN icon. Both values are WPF pack URIs
        /// into this assembly's resources.
        /// </summary>
        private string SetSurfaceIcon(Type surfaceType_)
        {
            string surfaceIconVol = "/DaldaVel;component/Resources/UI/CYVOTOR_TYPE_SurfaceVolume.png";
            string surfaceIconTin = "/DaldaVel;component/Resources/UI/CYVOTOR_TYPE_SurfaceTin.png";

            if (surfaceType_ == typeof(TinVolumeSurface))
            {
                return surfaceIconVol;
            }
            else
            {
                return surfaceIconTin;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
