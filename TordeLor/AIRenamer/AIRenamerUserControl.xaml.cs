/*
 * Code-behind that loads the control's XAML and binds it to the view model its palette passes in.
 */
using System.Windows.Controls;

namespace TordeLor.AIRenamer
{
    /// <summary>
    /// Interaction logic for AIRenamerUserControl.xaml
    /// </summary>
    public partial class AIRenamerUserControl : UserControl
    {
        public AIRenamerUserControl(AIRenamerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
