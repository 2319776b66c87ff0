/*
 * Holds a snapshot of an alignment: its identity, style and layer data go to the base class, and
 * it adds its start and end stations and the profiles attached to it. The profile list is filled
 * once, by the constructor, while the station setters store the new value and then call
 * OnPropertyChanged so PropertyChanged listeners see the change.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Civil.DatabaseServices;


namespace LanleLin
{
    public class AlignmentStatic : C3DObjectStatic, INotifyPropertyChanged
    {
        // Champs spécifiques aux alignements
        private Double startStation;
        private Double endStation;
        private List<ProfileStatic> profiles;
        // Constructeur
        public AlignmentStatic(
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
            // Spécifique à l'alignement
            Double startStation_,
            Double endStation_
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
            startStation = startStation_;
            endStation = endStation_;
            // Profiles are fetched once, here, by the alignment's object id through C3Dobjects.
            // Nothing else assigns this field, so profiles added to or removed from the drawing
            // afterwards are not reflected.
            profiles = C3Dobjects.GetProfilesForAlignment(objectId_);
        }
        public Double StartStation
        {
            get { return startStation; }
            set
            {
                startStation = value;
                OnPropertyChanged();
            }
        }

        public Double EndStation
        {
            get { return endStation; }
            set
            {
                endStation = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This property has no setter and raises no notification. Every read returns the list
        /// instance stored by the constructor, so changes made to that list through one read show
        /// up in every later read.
        /// </summary>
        public List<ProfileStatic> Profiles
        {
            get { return profiles; }
        }
    }
}
