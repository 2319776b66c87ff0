/*
 * WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TordeLor.Controls
{
    public partial class ucSurfaceProperties : UserControl
    {
        public ucSurfaceProperties()
        {
            InitializeComponent();
        }
    }
}
