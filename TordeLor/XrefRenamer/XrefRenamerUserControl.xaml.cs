/*
 * Code-behind for the Xref Renamer palette's WPF control. It binds to the view model handed over
 * by the palette set. Its path-editing context action asks for a folder and rewrites the pending
 * new path of each selected reference row.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Autodesk.Aec.DatabaseServices;
using System.Windows.Forms;
using TelnoNo;

namespace TordeLor.XrefRenamer
{
    /// <summary>
    /// Interaction logic for XrefRenamerUserControl.xaml
    /// </summary>
    public partial class XrefRenamerUserControl : System.Windows.Controls.UserControl
    {
        public XrefRenamerUserControl(XrefRenamerViewModel viewModel)
        {
            InitializeComponent();
            // Setting DataContext here is what lets the XAML bindings, including the reference
            // grid, resolve against the view model passed in by the palette set.
            this.DataContext = viewModel;
        }

        private void GetFilesInFolder_Click(object sender, RoutedEventArgs e)
        {
        }//GetFilesInFolder_Click

        private void rightclickEditSelectedPaths_Click(object sender, RoutedEventArgs e)
        {
            // Moves every reference that has a selected cell into the chosen folder.
            System.Windows.Forms.FolderBrowserDialog openWindow = new System.Windows.Forms.FolderBrowserDialog();
            openWindow.Description = "Choose a Valid Folder Path";
            if (openWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string newPath = openWindow.SelectedPath;

                // A row with several selected cells is visited once per cell and receives the same
                // value each time; dismissing the dialog leaves every row unchanged.
                foreach (DataGridCellInfo dgci in referenceList.SelectedCells)
                {
                    // Only the file name of the original path is kept: "..\B\x.dwg" with folder
                    // "D:\New" becomes "D:\New\x.dwg", an absolute path that CheckPathIsValid
                    // checks as written.
                    DrawingReference drItem = (DrawingReference)dgci.Item;
                    // This writes DrawingPathNew, so the changed flag,
                    // validity and pending status are recomputed.
                    drItem.DrawingPathNew = System.IO.Path.Combine(newPath, System.IO.Path.GetFileName(drItem.DrawingPath));
                }
            }
        }

        private void rightclickEditSelectedReferenceNames_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
