using System.Windows;
using System.Windows.Controls;

namespace LanleLin.Dialogs.StyleSelect
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Loads the markup from UserControl1.xaml, which declares no content.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
