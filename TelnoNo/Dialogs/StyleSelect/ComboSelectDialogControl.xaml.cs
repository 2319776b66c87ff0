/*
 * WPF user control code-behind; the constructor only loads the XAML layout and adds no behavior.
 */
using System.Windows.Controls;

namespace TelnoNo.Dialogs.StyleSelect
{
    /// <summary>
    /// Interaction logic for ComboSelectDialogControl.xaml
    /// </summary>
    public partial class ComboSelectDialogControl : UserControl
    {
        public ComboSelectDialogControl()
        {
            // Builds the XAML-declared elements, so it must run before they are used.
            InitializeComponent();
        }
    }
}
