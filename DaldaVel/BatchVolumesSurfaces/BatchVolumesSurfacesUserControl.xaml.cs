/*
 * Code-behind that binds the XAML view to the view model passed in and flashes the status box
 * border whenever its text changes.
 */
using LanleLin;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DaldaVel.BatchVolumesSurfaces
{
    /// <summary>
    /// Interaction logic for BatchVolumesSurfacesUserControl.xaml
    /// </summary>
    public partial class BatchVolumesSurfacesUserControl : UserControl
    {

	    public BatchVolumesSurfacesUserControl(BatchVolumesSurfacesViewModel viewModel)
	    {
		    InitializeComponent();
		    // Setting DataContext after InitializeComponent makes every binding in the XAML
		    // resolve against the shared view model.
		    this.DataContext = viewModel;
	    }

		async void statusMessageBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Three cycles of 500 ms red then 200 ms transparent take about 2.1 seconds; awaiting
			// Task.Delay leaves the UI thread free between colour changes.
			for (int borderFlash = 0; borderFlash < 3; borderFlash++)
			{
				this.statusMessageBox.BorderBrush = System.Windows.Media.Brushes.Red;
				await System.Threading.Tasks.Task.Delay(500);
				
				this.statusMessageBox.BorderBrush = System.Windows.Media.Brushes.Transparent;
				await System.Threading.Tasks.Task.Delay(200);
			}

			return;
		}
	}
}
