/*
 * Holds one named, expandable group of field names that acts as a drag-and-drop source. Every
 * property raises change notification through SetProperty, so bound views refresh, and a new
 * category starts with no fields and expanded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Represents a category of available fields for drag-and-drop
    /// </summary>
    public class FieldCategory : ObservableObject
    {
        private string _name;
        private ObservableCollection<string> _fields;
        private bool _isExpanded;

        public FieldCategory(string name)
        {
            _name = name;
            _fields = new ObservableCollection<string>();
            // Starts expanded so the fields are visible as soon as the category is shown.
            _isExpanded = true;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public ObservableCollection<string> Fields
        {
            get => _fields;
            set => SetProperty(ref _fields, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
