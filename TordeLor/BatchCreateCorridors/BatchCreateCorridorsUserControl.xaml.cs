using System;
using System.Windows;
using System.Windows.Controls;

namespace TordeLor.BatchCreateCorridors
{
    /// <summary>
    /// Interaction logic for BatchCreateCorridorsUserControl.xaml
    /// </summary>
    public partial class BatchCreateCorridorsUserControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// The view model is supplied from outside and becomes the binding source for the control.
        /// </summary>
        public BatchCreateCorridorsUserControl(BatchCreateCorridorsViewModel viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;

            // Disposing on dispatcher shutdown releases the view model when the host application
            // exits without closing the palette.
            Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;

        }

        // Additional code that is to be executed manually when the shutdown event occurs
        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
        }
    }
}
