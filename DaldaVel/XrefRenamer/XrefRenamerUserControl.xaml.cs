/*
 * Code-behind for the renamer control: the constructor makes the given view model the DataContext,
 * so the XAML bindings resolve against it. The right-click folder command keeps each selected
 * row's file name and swaps in the picked folder for its new path, leaving the old path untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Forms;

namespace DaldaVel.XrefRenamer
{
    public partial class XrefRenamerUserControl : System.Windows.Controls.UserControl
    {
        public XrefRenamerUserControl(XrefRenamerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel; // Set the DataContext here
        }

        private void GetFilesInFolder_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true treats an indeterminate box
            // like an unchecked one.
            if (GetSubDirectories.IsChecked == true)
            {
            }
            else
            {
            }
            
        }

        /// <summary>
        /// Points every selected cell's row at its file in the one folder picked (the new path that
        /// Apply writes); nothing changes if the dialog is cancelled.
        /// </summary>
        private void rightclickEditSelectedPaths_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = "Choose a Valid Folder Path";


            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                string newpath = folderBrowserDialog.SelectedPath;

                var selectedCells = referenceList.SelectedCells;

                // SelectedCells has one entry per cell, so a row with several selected cells is
                // rewritten more than once, each time to the same value.
                foreach (DataGridCellInfo cellInfo in selectedCells)
                {
                    DrawingReference drawingReference = (DrawingReference)cellInfo.Item;
                    // For example, DrawingPath C:\old\a.dwg with folder D:\new picked gives
                    // DrawingPathNew D:\new\a.dwg.
                    drawingReference.DrawingPathNew = Path.Combine(newpath, Path.GetFileName(drawingReference.DrawingPath));
                }
                
            }
        }

        private void rightclickEditSelectedReferenceNames_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
