using System.Windows;
using System.Windows.Controls;

namespace LanleLin.Dialogs.StyleSelect
{
    /// <summary>
    /// Interaction logic for ComboSelectDialogControl.xaml
    /// </summary>
    public partial class ComboSelectDialogControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Loads the markup from ComboSelectDialogControl.xaml, which declares no content.
        /// </summary>
        public ComboSelectDialogControl()
        {
            InitializeComponent();
        }
    }
}
