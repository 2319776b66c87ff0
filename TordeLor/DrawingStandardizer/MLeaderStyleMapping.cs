/*
 * Pairs a source multileader style name with the target style it should become, plus bindable
 * flags for whether the pairing was auto-matched and whether it may be removed. Each setter stores
 * its value and raises a change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Mapping between source MultiLeader style and target MultiLeader style
    /// </summary>
    public class MLeaderStyleMapping : ObservableObject
    {
        private string sourceStyleName;

        private string targetStyleName;

        private bool isAutoMatched;

        private bool canBeRemoved;

        /// <summary>
        /// A mapping built this way counts as manual and removable, and both style names stay null
        /// until they are set.
        /// </summary>
        public MLeaderStyleMapping()
        {
            CanBeRemoved = true;
            IsAutoMatched = false;
        }

        public MLeaderStyleMapping(string sourceStyle, string targetStyle, bool autoMatched = false)
        {
            SourceStyleName = sourceStyle;
            TargetStyleName = targetStyle;
            IsAutoMatched = autoMatched;
            // CanBeRemoved is derived only here. A later change to IsAutoMatched does not update
            // it, so both must be set together to stay in step.
            CanBeRemoved = !autoMatched; // User mappings can be removed, auto-matched cannot
        }

        public string SourceStyleName
        {
            get { return sourceStyleName; }
            set
            {
                sourceStyleName = value;
                OnPropertyChanged(nameof(SourceStyleName));
            }
        }

        public string TargetStyleName
        {
            get { return targetStyleName; }
            set
            {
                targetStyleName = value;
                OnPropertyChanged(nameof(TargetStyleName));
            }
        }

        public bool IsAutoMatched
        {
            get { return isAutoMatched; }
            set
            {
                isAutoMatched = value;
                OnPropertyChanged(nameof(IsAutoMatched));
            }
        }

        public bool CanBeRemoved
        {
            get { return canBeRemoved; }
            set
            {
                canBeRemoved = value;
                OnPropertyChanged(nameof(CanBeRemoved));
            }
        }
    }
}
