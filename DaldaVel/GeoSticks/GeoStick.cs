/*
 * Bindable record of a drawing object's ObjectId, name, description and selection flag. Each
 * setter stores the value and raises PropertyChanged unconditionally, so a bound list updates on
 * every assignment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.Aec.DatabaseServices;

namespace DaldaVel.GeoSticks
{
	public class GeoStick : ObservableObject
	{
		// Private backing fields
		private ObjectId objectId;
		private string name;
		private string description;
		private bool isSelected;

		/// <summary>
		/// IsSelected starts false and the strings stay null until they are set.
		/// </summary>
		public GeoStick() { }

		// Parameterized constructor
		public GeoStick(ObjectId objectId, string name, string description, bool isSelected)
		{
			this.ObjectId = objectId;
			this.Name = name;
			this.Description = description;
			this.IsSelected = isSelected;
		}

		// Properties
		public ObjectId ObjectId
		{
			get => objectId;
			set { objectId = value; OnPropertyChanged(nameof(ObjectId)); }
		}

		public string Name
		{
			get => name;
			set { name = value; OnPropertyChanged(nameof(Name)); }
		}

		public string Description
		{
			get => description;
			set { description = value; OnPropertyChanged(nameof(Description)); }
		}

		public bool IsSelected
		{
			get => isSelected;
			set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
		}
	}
}
