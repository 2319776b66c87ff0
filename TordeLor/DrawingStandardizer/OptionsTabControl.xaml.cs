/*
 * Options tab user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    public partial class OptionsTabControl : UserControl
    {
        public OptionsTabControl()
        {
            InitializeComponent();
        }
    }
}
