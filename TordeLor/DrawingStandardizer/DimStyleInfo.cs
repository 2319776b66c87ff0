/*
 * Holds a dimension style name and the number of objects using it, summed over the loaded source
 * drawings. Each setter raises a change notification so bound views update.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Information about a dimension style in a drawing
    /// </summary>
    public class DimStyleInfo : ObservableObject
    {
        private string name;

        private int occurrenceCount;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int OccurrenceCount
        {
            get { return occurrenceCount; }
            set
            {
                occurrenceCount = value;
                OnPropertyChanged(nameof(OccurrenceCount));
            }
        }
    }
}
