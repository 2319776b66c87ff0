/*
 * Holds one drawing layer's display properties, state flags and occurrence count as bindable
 * values. Each property setter stores the new value and raises a change notification so that a
 * bound view refreshes. Color, line weight and line type are kept as strings, so whatever fills
 * them decides their text format.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Information about a layer in a drawing
    /// </summary>
    public class LayerInfo : ObservableObject
    {
        private string name;

        private string color;

        private string lineWeight;

        private string lineType;

        /// <summary>
        /// The locked, frozen, off and plottable flags are independent of one another, and setting
        /// one never changes another.
        /// </summary>
        private bool isLocked;

        private bool isFrozen;

        private bool isOff;

        private bool isPlottable;

        /// <summary>
        /// Number of times the layer occurs. Nothing in this class counts it; the value is whatever
        /// a caller assigns.
        /// </summary>
        private int occurrenceCount;

        public string Name
        {
            get { return name; }
            // The notification is raised on every assignment, including one that repeats the
            // current value.
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Color
        {
            get { return color; }
            set
            {
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public string LineWeight
        {
            get { return lineWeight; }
            set
            {
                lineWeight = value;
                OnPropertyChanged(nameof(LineWeight));
            }
        }

        public string LineType
        {
            get { return lineType; }
            set
            {
                lineType = value;
                OnPropertyChanged(nameof(LineType));
            }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        public bool IsFrozen
        {
            get { return isFrozen; }
            set
            {
                isFrozen = value;
                OnPropertyChanged(nameof(IsFrozen));
            }
        }

        public bool IsOff
        {
            get { return isOff; }
            set
            {
                isOff = value;
                OnPropertyChanged(nameof(IsOff));
            }
        }

        public bool IsPlottable
        {
            get { return isPlottable; }
            set
            {
                isPlottable = value;
                OnPropertyChanged(nameof(IsPlottable));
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
