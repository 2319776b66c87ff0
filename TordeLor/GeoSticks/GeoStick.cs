/*
 * Observable row model for a GeoStick in a list. It pairs an AutoCAD ObjectId with a display name,
 * a description and a selection flag. Every setter stores the value and raises PropertyChanged
 * unconditionally, so bindings refresh even when the same value is assigned.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;


namespace TordeLor.GeoSticks
{
    public class GeoStick : ObservableObject
    {

        private ObjectId objectId;
        private string name;
        private string description;
        private bool isSelected;

        /// <summary>
        /// The parameterless constructor leaves ObjectId at its default value and the strings null.
        /// </summary>
        public GeoStick()
        {
            
        }

        /// <summary>
        /// Goes through the property setters, so each assignment raises its own change
        /// notification.
        /// </summary>
        public GeoStick(ObjectId objectId, string name, string description, bool isSelected)
        {
            ObjectId = objectId;
            Name = name;
            Description = description;
            IsSelected = isSelected;
        }


        public ObjectId ObjectId
        {
            get { return objectId; }
            set
            {
                objectId = value;
                OnPropertyChanged(nameof(ObjectId)); // Notify WPF DataGrid of changes
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
