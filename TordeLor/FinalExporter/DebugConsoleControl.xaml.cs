/*
 * Code-behind for a debug log pane that follows a FinalExporterViewModel supplied as its
 * DataContext. When the DataContext changes, it moves its CollectionChanged subscription from the
 * old view model's DebugMessages to the new one. It scrolls to the newest line on each add. Two
 * buttons copy either the selected lines or the whole log to the clipboard and show brief
 * "Copied!" feedback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Interaction logic for DebugConsoleControl.xaml
    /// </summary>
    public partial class DebugConsoleControl : UserControl
    {
        /// <summary>
        /// Holds the view model whose DebugMessages is subscribed; it is null when DataContext is
        /// not a FinalExporterViewModel.
        /// </summary>
        private FinalExporterViewModel _viewModel;
        public DebugConsoleControl()
        {
            InitializeComponent();

            DataContextChanged += DebugConsoleControl_DataContextChanged;
        }

        private void DebugConsoleControl_DataContextChanged(object sender,
DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the previous collection first means only the current view model's
            // additions trigger scrolling.
            if (_viewModel != null)
            {
                _viewModel.DebugMessages.CollectionChanged -=
      DebugMessages_CollectionChanged;
            }

            _viewModel = DataContext as FinalExporterViewModel;

            if (_viewModel != null)
            {
                _viewModel.DebugMessages.CollectionChanged +=
      DebugMessages_CollectionChanged;
            }
        }

        private void DebugMessages_CollectionChanged(object sender,
    System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions scroll; removals, resets and moves leave the scroll position alone.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (DebugMessagesListBox != null && DebugMessagesListBox.Items.Count > 0)
                {
                    // The scroll is queued at Background priority instead of running inline, so it
                    // runs after the pending work from this same change has been processed. The
                    // count is checked again because the list may have been emptied in between.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (DebugMessagesListBox.Items.Count > 0)
                        {
                            DebugMessagesListBox.ScrollIntoView(
                                DebugMessagesListBox.Items[DebugMessagesListBox.Items.Count - 1]);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        private void CopySelectedButton_Click(object sender, RoutedEventArgs e)
        {
            if (DebugMessagesListBox != null && DebugMessagesListBox.SelectedItems.Count > 0)
            {
                var selectedText = new System.Text.StringBuilder();
                // Each selected item becomes one line through ToString, in the order that
                // SelectedItems returns them.
                foreach (var item in DebugMessagesListBox.SelectedItems)
                {
                    selectedText.AppendLine(item.ToString());
                }

                try
                {
                    System.Windows.Clipboard.SetText(selectedText.ToString());

                    // Visual feedback
                    var button = sender as Button;
                    if (button != null)
                    {
                        button.Content = "Copied!";

                        // Reset after 1 second
                        var timer = new System.Windows.Threading.DispatcherTimer();
                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Tick += (s, args) =>
                        {
                            button.Content = "Copy Selected";
                            timer.Stop();
                        };
                        timer.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Clipboard failures are shown in a modal error box and are not passed on to
                    // the caller.
                    MessageBox.Show($"Failed to copy to clipboard: {ex.Message}", "Copy Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        private void CopyAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no view model is attached or the log is empty, so the clipboard is
            // left untouched in those cases.
            if (_viewModel != null && _viewModel.DebugMessages.Count > 0)
            {
                var allText = new System.Text.StringBuilder();
                foreach (var message in _viewModel.DebugMessages)
                {
                    allText.AppendLine(message);
                }

                try
                {
                    System.Windows.Clipboard.SetText(allText.ToString());

                    // Visual feedback
                    var button = sender as Button;
                    if (button != null)
                    {
                        button.Content = "Copied!";

                        // Reset after 1 second
                        var timer = new System.Windows.Threading.DispatcherTimer();
                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Tick += (s, args) =>
                        {
                            button.Content = "Copy All";
                            timer.Stop();
                        };
                        timer.Start();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to copy to clipboard: {ex.Message}", "Copy Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
