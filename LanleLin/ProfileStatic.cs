/*
 * Holds a snapshot of a profile: its identity, style and layer data go to the base class, and it
 * keeps its alignment's id and name, its profile type, a data source id and a combined display
 * name. Each setter updates its field and then calls OnPropertyChanged, so PropertyChanged
 * listeners see the change.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Civil.DatabaseServices;


namespace LanleLin
{
    public class ProfileStatic : C3DObjectStatic, INotifyPropertyChanged
    {
        // Champs spécifiques aux profils
        private ObjectId alignmentId;
        private String alignmentName;
        private ProfileType profileType;
        private ObjectId dataSourceId;
        private String nameAlignProfile;

        // Constructeur
        public ProfileStatic(
            ObjectId objectId_,
            Handle handle_,
            String name_,
            ObjectId styleId_,
            Handle styleHandle_,
            String styleName_,
            ObjectId layerId_,
            Handle layerHandle_,
            String layerName_,
            Autodesk.AutoCAD.Colors.Color layerColor_,


            Boolean layerOff_,
            Boolean layerFrozen_,
            Boolean isSelected_,

            // Spécifique au profil
            ObjectId alignmentId_,
            String alignmentName_,
            ProfileType profileType_,
            ObjectId dataSourceId_
            ) :
            base(objectId_, handle_,
             name_, styleId_,
             styleHandle_,
             styleName_,
             layerId_,
             layerHandle_,
             layerName_,
             layerColor_,
             layerOff_,
             layerFrozen_,
             isSelected_)
        {
            alignmentId = alignmentId_;
            alignmentName = alignmentName_;
            // The combined name is built once here from the alignment name, " // " and the profile
            // name. For example, alignment "A1" with profile "Existing" gives "A1 // Existing".
            // Assigning AlignmentName later does not rebuild it.
            nameAlignProfile = alignmentName_ + " // " + name_;
            profileType = profileType_;
            dataSourceId = dataSourceId_;
        }

        /// <summary>
        /// AlignmentId and AlignmentName are set independently, and nothing here checks that they
        /// describe the same alignment.
        /// </summary>
        public ObjectId AlignmentId
        {
            get { return alignmentId; }
            set
            {
                alignmentId = value;
                OnPropertyChanged();
            }
        }

        public String AlignmentName
        {
            get { return alignmentName; }
            set
            {
                alignmentName = value;
                OnPropertyChanged();
            }
        }

        public ProfileType ProfileType
        {
            get { return profileType; }
            set
            {
                profileType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DataSourceId is stored as passed to the constructor, and it raises a notification when
        /// reassigned.
        /// </summary>
        public ObjectId DataSourceId
        {
            get { return dataSourceId; }
            set
            {
                dataSourceId = value;
                OnPropertyChanged();
            }
        }
        public String NameAlignProfile
        {
            get { return nameAlignProfile; }
            set
            {
                nameAlignProfile = alignmentName + " - " + Name;
                OnPropertyChanged(); // Notifier le changement de propriété
            }
        }
    }
}
