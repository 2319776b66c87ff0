/*
 * Binds the exporter view to the view model its creator supplies, setting it as the DataContext
 * once, right after the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Interaction logic for FinalExporterUserControl.xaml
    /// </summary>
    public partial class FinalExporterUserControl : UserControl
    {
        public FinalExporterUserControl(FinalExporterViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

    }
}
