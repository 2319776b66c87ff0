/*
 * Binds the alignment view model as the panel's data context, disposes it when the WPF dispatcher
 * starts shutting down, and sets the text selection when a grid cell enters edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DaldaVel.BatchCreateAlignments
{
    /// <summary>
    /// Logika interakcji dla klasy BatchCreateAlignmentsUserControl.xaml
    /// </summary>
    public partial class BatchCreateAlignmentsUserControl : UserControl
    {
        public BatchCreateAlignmentsUserControl(BatchCreateAlignmentsViewModel viewmodel)
        {
            InitializeComponent();

            this.DataContext = viewmodel;

            this.Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;

        }

        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            // The view model class declares IDisposable, so this branch disposes it.
            if (this.DataContext is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
        private void newAlignmentList_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            TextBox editingTextBox = e.EditingElement as TextBox;
            // SelectAll runs last, so the whole cell text ends up selected and the first keystroke
            // replaces the old value.
            editingTextBox.Select(editingTextBox.Text.Length, 0);
            editingTextBox.SelectAll();
        }
    }
}
