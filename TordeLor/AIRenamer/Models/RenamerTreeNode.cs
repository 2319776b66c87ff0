/*
 * Observable tree node for objects offered for renaming, where a node with children acts as a
 * category over its leaves. Selecting or clearing a category cascades down through its
 * descendants, and its display text counts how many direct children are selected. DisplayText is
 * computed on each read and raises no change event when selection changes, so code that changes a
 * child's selection must call NotifyDisplayTextChanged on the parent to refresh it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace TordeLor.AIRenamer.Models
{
    public class RenamerTreeNode : ObservableObject
    {
        private bool isSelected;
        private string name;
        private string objectType;
        private string objectId;
        private ObservableCollection<RenamerTreeNode> children;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string ObjectType
        {
            get => objectType;
            set => SetProperty(ref objectType, value);
        }

        public string ObjectId
        {
            get => objectId;
            set => SetProperty(ref objectId, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Cascading runs only when the value actually changes; a child already at the new
                // value returns early and leaves its own children untouched.
                if (SetProperty(ref isSelected, value))
                {
                    // If this is a category, propagate selection to children
                    if (IsCategory && Children != null)
                    {
                        foreach (var child in Children)
                        {
                            child.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }

        public ObservableCollection<RenamerTreeNode> Children
        {
            get => children;
            set => SetProperty(ref children, value);
        }

        /// <summary>
        /// The constructor always creates an empty collection, so a node is a leaf until a child is
        /// added; a null Children also counts as a leaf.
        /// </summary>
        public bool IsCategory => Children != null && Children.Count > 0;

        public string DisplayText
        {
            get
            {
                if (IsCategory)
                {
                    // Counts direct children only; for example, two of three selected under
                    // "Surfaces" gives "Surfaces (2/3)".
                    var selectedCount = Children.Count(c => c.IsSelected);
                    return $"{Name} ({selectedCount}/{Children.Count})";
                }
                return Name;
            }
        }

        /// <summary>
        /// Declared after its property but initialized here, so every node starts expanded.
        /// </summary>
        private bool isExpanded = true;

        public RenamerTreeNode()
        {
            Children = new ObservableCollection<RenamerTreeNode>();
        }

        public void NotifyDisplayTextChanged()
        {
            OnPropertyChanged(nameof(DisplayText));
        }
    }
}
