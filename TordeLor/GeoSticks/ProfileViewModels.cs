/*
 * Defines the two levels of a tree of alignments and their profile views as bindable objects. Each
 * alignment node owns a collection of profile view nodes. Each profile view node also carries its
 * alignment's ID and name, so that data is available on the child itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.ObjectModel;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Represents a single alignment in the tree view
    /// </summary>
    public class AlignmentProfileViewNode : ObservableObject
    {
        private string _alignmentName;
        private ObjectId _alignmentId;
        private ObservableCollection<ProfileViewNode> _profileViews;

        public string AlignmentName
        {
            get => _alignmentName;
            set => SetProperty(ref _alignmentName, value);
        }

        public ObjectId AlignmentId
        {
            get => _alignmentId;
            set => SetProperty(ref _alignmentId, value);
        }

        public ObservableCollection<ProfileViewNode> ProfileViews
        {
            get => _profileViews;
            set => SetProperty(ref _profileViews, value);
        }

        /// <summary>
        /// Computed on each read and null-safe, returning 0 when no collection is set; it raises no
        /// change notification of its own.
        /// </summary>
        public int ProfileViewCount => ProfileViews?.Count ?? 0;

        public AlignmentProfileViewNode()
        {
            // Starts with an empty collection so ProfileViews is not null on a new node.
            ProfileViews = new ObservableCollection<ProfileViewNode>();
        }
    }

    /// <summary>
    /// Represents a single profile view
    /// </summary>
    public class ProfileViewNode : ObservableObject
    {
        private string _profileViewName;
        private ObjectId _profileViewId;
        private ObjectId _alignmentId;
        private string _alignmentName;
        private bool _isSelected;

        public string ProfileViewName
        {
            get => _profileViewName;
            set => SetProperty(ref _profileViewName, value);
        }

        public ObjectId ProfileViewId
        {
            get => _profileViewId;
            set => SetProperty(ref _profileViewId, value);
        }

        public ObjectId AlignmentId
        {
            get => _alignmentId;
            set => SetProperty(ref _alignmentId, value);
        }

        public string AlignmentName
        {
            get => _alignmentName;
            set => SetProperty(ref _alignmentName, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
