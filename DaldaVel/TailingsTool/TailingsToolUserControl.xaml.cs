/*
 * Code-behind that builds the XAML view and sets the TailingsToolViewModel it receives as
 * DataContext, so bindings and commands resolve against it.
 */
using LanleLin;
using System.Windows;
using System.Windows.Controls;

namespace DaldaVel.TailingsTool
{
    /// <summary>
    /// Interaction logic for TailingsToolUserControl.xaml
    /// </summary>
    public partial class TailingsToolUserControl : UserControl
    {

	    public TailingsToolUserControl(TailingsToolViewModel viewModel)
	    {
		    InitializeComponent();
		    this.DataContext = viewModel;
	    }
    }
}
