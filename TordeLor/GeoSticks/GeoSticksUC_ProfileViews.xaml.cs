/*
 * Gives a profile view tree a multi-selection handled in code rather than by the TreeView. Plain
 * clicks, Ctrl toggling and Shift ranges update a local list, and a copy of that list is passed to
 * the view model. When the view model raises a SelectedProfileViews change, the local list is
 * rebuilt from it. Alignment nodes only expand and collapse. Checkbox changes go through the same
 * selection path. A flag makes the selection handler ignore calls that arrive while a selection
 * update is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TordeLor.GeoSticks;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksUC_ProfileViews : UserControl
    {
        /// <summary>
        /// Holds the current selection in the order it was added; the view model gets a copy of it.
        /// </summary>
        private List<ProfileViewNode> _selectedNodes = new List<ProfileViewNode>();
        /// <summary>
        /// Set during both a selection and a resync from the view model. While it is set,
        /// HandleProfileViewSelection returns at once.
        /// </summary>
        private bool _isUpdatingSelection = false;
        /// <summary>
        /// Anchor for Shift ranges. Plain and Ctrl clicks move it, Shift clicks do not, so repeated
        /// Shift clicks all extend from the same node.
        /// </summary>
        private ProfileViewNode _lastSelectedNode;

        public GeoSticksUC_ProfileViews(GeoSticksViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeoSticksViewModel.SelectedProfileViews))
            {
                // Update selection list to match ViewModel
                UpdateTreeViewSelections();
            }
        }

        /// <summary>
        /// Walks up the visual tree to the enclosing TreeViewItem and flips its expansion. Marking
        /// the event handled keeps the alignment node from being selected.
        /// </summary>
        private void AlignmentNode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Alignment nodes are just for expansion/organization, not selectable
            var element = sender as FrameworkElement;
            if (element != null && element.DataContext is AlignmentProfileViewNode)
            {
                // Find TreeViewItem and toggle its expansion
                DependencyObject parent = element;
                while (parent != null && !(parent is TreeViewItem))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                if (parent is TreeViewItem tvi)
                {
                    tvi.IsExpanded = !tvi.IsExpanded;
                }

                e.Handled = true;
            }
        }
        
        private void ProfileViewNode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                var profileViewNode = element.DataContext as ProfileViewNode;
                if (profileViewNode != null)
                {
                    HandleProfileViewSelection(profileViewNode, Keyboard.Modifiers);
                    e.Handled = true; // Prevent TreeView selection
                }
            }
        }

        private void HandleProfileViewSelection(ProfileViewNode clickedNode, ModifierKeys modifiers)
        {
            if (_isUpdatingSelection || clickedNode == null) return;

            _isUpdatingSelection = true;
            try
            {
                // When both keys are held, the Ctrl branch is checked first and wins. Shift
                // without an anchor falls through to a plain click.
                bool ctrlPressed = modifiers.HasFlag(ModifierKeys.Control);
                bool shiftPressed = modifiers.HasFlag(ModifierKeys.Shift);

                if (ctrlPressed)
                {
                    // Ctrl+click: toggle selection
                    if (_selectedNodes.Contains(clickedNode))
                    {
                        _selectedNodes.Remove(clickedNode);
                    }
                    else
                    {
                        _selectedNodes.Add(clickedNode);
                    }
                    // The anchor moves even when the click removed the node from the selection.
                    _lastSelectedNode = clickedNode;
                }
                else if (shiftPressed && _lastSelectedNode != null)
                {
                    // Shift+click: range selection from last selected to clicked
                    var allNodes = GetAllProfileViewNodes();
                    // Indices come from the flattened tree order. Example: anchor at index 1 and
                    // clicked node at 4 replace the selection with nodes 1 to 4. If either node is
                    // missing, the selection is unchanged but the view model is still notified.
                    int startIndex = allNodes.IndexOf(_lastSelectedNode);
                    int endIndex = allNodes.IndexOf(clickedNode);

                    if (startIndex >= 0 && endIndex >= 0)
                    {
                        int minIndex = Math.Min(startIndex, endIndex);
                        int maxIndex = Math.Max(startIndex, endIndex);

                        _selectedNodes.Clear();
                        for (int i = minIndex; i <= maxIndex; i++)
                        {
                            // Guards against adding the same node twice if it appears more than
                            // once in the flattened list.
                            if (!_selectedNodes.Contains(allNodes[i]))
                            {
                                _selectedNodes.Add(allNodes[i]);
                            }
                        }
                    }
                }
                else
                {
                    // Regular click: select only this one
                    _selectedNodes.Clear();
                    _selectedNodes.Add(clickedNode);
                    _lastSelectedNode = clickedNode;
                }

                // Notify ViewModel
                var vm = this.DataContext as GeoSticksViewModel;
                if (vm != null)
                {
                    // A new list is passed so later changes to _selectedNodes do not alter what
                    // the view model received.
                    vm.OnProfileViewSelectionChanged(new List<ProfileViewNode>(_selectedNodes));
                }
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// Builds a new list each call by walking alignments in order and appending their profile
        /// views. A null tree, or an alignment with null ProfileViews, adds nothing.
        /// </summary>
        private List<ProfileViewNode> GetAllProfileViewNodes()
        {
            var allNodes = new List<ProfileViewNode>();
            var vm = this.DataContext as GeoSticksViewModel;

            if (vm != null && vm.AlignmentProfileViewTree != null)
            {
                foreach (var alignmentNode in vm.AlignmentProfileViewTree)
                {
                    if (alignmentNode.ProfileViews != null)
                    {
                        foreach (var profileView in alignmentNode.ProfileViews)
                        {
                            allNodes.Add(profileView);
                        }
                    }
                }
            }

            return allNodes;
        }

        /// <summary>
        /// Replaces the local list with the view model's selection; a null selection leaves it
        /// empty. It does not call back into the view model.
        /// </summary>
        private void UpdateTreeViewSelections()
        {
            var vm = this.DataContext as GeoSticksViewModel;
            if (vm == null) return;

            _isUpdatingSelection = true;
            try
            {
                _selectedNodes.Clear();
                if (vm.SelectedProfileViews != null)
                {
                    _selectedNodes.AddRange(vm.SelectedProfileViews);
                }
            }
            finally
            {
                _isUpdatingSelection = false;
            }
        }
        
        private void ProfileViewCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // Get the node from the checkbox's DataContext
                var profileViewNode = checkBox.DataContext as ProfileViewNode;
                if (profileViewNode != null)
                {
                    // Use the same selection logic as clicking the text; unchecking a selected node toggles it off
                    var modifiers = Keyboard.Modifiers;
                    // Adding Control makes unchecking a selected node remove only that node.
                    // Example: with A and B selected, unchecking B leaves A. Checking a box with
                    // no modifiers acts as a plain click and selects just that node.
                    if (checkBox.IsChecked == false && _selectedNodes.Contains(profileViewNode))
                    {
                        modifiers |= ModifierKeys.Control;
                    }
                    HandleProfileViewSelection(profileViewNode, modifiers);
                }
            }
        }
    }
}
