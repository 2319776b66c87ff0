/*
 * Code-behind for the theme manager panel: it loads its XAML, then binds that layout to the given
 * view model.
 */
using System.Windows.Controls;

namespace TordeLor.ThemeManager
{
    /// <summary>
    /// Interaction logic for ThemeManagerUserControl.xaml
    /// </summary>
    public partial class ThemeManagerUserControl : UserControl
    {
        public ThemeManagerUserControl(ThemeManagerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
