/*
 * Immutable name plus an untyped payload object, with a per-instance child collection that is
 * filled after construction.
 */
using System.Collections.ObjectModel;

namespace TordeLor.AIRenamer
{
    public class ObjectTreeNode
    {
        public string Name { get; }
        public object Item { get; }
        public ObservableCollection<ObjectTreeNode> Children { get; } = new ObservableCollection<ObjectTreeNode>();
        public ObjectTreeNode(string name, object item)
        {
            Name = name;
            Item = item;
        }
    }
}
