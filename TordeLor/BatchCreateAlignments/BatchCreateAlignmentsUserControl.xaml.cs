/*
 * Binds the alignment batch grid to the view model passed in, disposes that view model when the
 * WPF dispatcher shuts down, and selects a cell's whole text as soon as it enters edit mode.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TordeLor.BatchCreateAlignments
{
    /// <summary>
    /// Interaction logic for BatchCreateAlignmentsUserControl.xaml
    /// </summary>
    public partial class BatchCreateAlignmentsUserControl : System.Windows.Controls.UserControl
    {

        public BatchCreateAlignmentsUserControl(BatchCreateAlignmentsViewModel viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;

            // The handler disposes whatever object is then the DataContext, if it implements
            // IDisposable, without any other call being needed.
            Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;

        }

        // Additional code that is to be executed manually when the shutdown event occurs
        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
        }

        private void newAlignmentList_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            TextBox t = e.EditingElement as TextBox;
            // Whatever caret position the first call sets, SelectAll then leaves the whole cell
            // text selected, so typing replaces the old value instead of appending to it.
            t.Select(t.Text.Length,0);
            t.SelectAll();
        }
    }
}
