/*
 * Pairs a multileader style name with a caller-supplied occurrence count, both bindable. Each
 * setter stores the value and raises a change notification, even when the value is unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Information about a MultiLeader style in a drawing
    /// </summary>
    public class MLeaderStyleInfo : ObservableObject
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
