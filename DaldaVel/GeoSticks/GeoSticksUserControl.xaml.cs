/*
 * Code-behind that builds the XAML view and binds it to the GeoSticksViewModel passed in, so data
 * and commands come from that object.
 */
using LanleLin;
using System.Windows;
using System.Windows.Controls;

namespace DaldaVel.GeoSticks
{
    /// <summary>
    /// Interaction logic for GeoSticksUserControl.xaml
    /// </summary>
    public partial class GeoSticksUserControl : UserControl
    {

	    public GeoSticksUserControl(GeoSticksViewModel viewModel)
	    {
		    InitializeComponent();
		    this.DataContext = viewModel;
	    }
    }
}
