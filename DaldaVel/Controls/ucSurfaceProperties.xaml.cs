/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent to build the
 * layout declared in the matching XAML.
 */
using System.Windows.Controls;
using DaldaVel.Model;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace DaldaVel.Controls
{
    /// <summary>
    /// Interaction logic for ucSurfaceProperties.xaml
    /// </summary>
    public partial class ucSurfaceProperties : UserControl
    {
        public ucSurfaceProperties()
        {
            InitializeComponent();
        }
    }
}
