/*
 * Code-behind for the section exporter panel: it loads the XAML layout, then binds it to the given
 * view model.
 */
using System.Windows.Controls;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// Interaction logic for SectionExporterUserControl.xaml
    /// </summary>
    public partial class SectionExporterUserControl : UserControl
    {
        public SectionExporterUserControl(SectionExporterViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
