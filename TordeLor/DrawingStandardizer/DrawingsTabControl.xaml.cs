using System.Windows.Controls;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Das Code-Behind für den DrawingsTabControl.
    /// </summary>
    public partial class DrawingsTabControl : UserControl
    {
        public DrawingsTabControl()
        {
            // This loads the XAML layout, so it must run before any element of the panel is used.
            InitializeComponent();
        }


    }
}
