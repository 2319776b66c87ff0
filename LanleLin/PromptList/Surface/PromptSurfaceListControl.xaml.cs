/*
 * Shows a WPF window listing the view model's tin surfaces; Button_Click or a double-click stores
 * the selected item in selectedSurface and closes, while Button_Click_1 closes without setting it.
 * Callers read selectedSurface after ShowDialog returns.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LanleLin.PromptList.Surface
{
  /// <summary>
  /// Interaction logic for PromptSurfaceListControl.xaml
  /// </summary>
  //needs to be public
  public partial class PromptSurfaceListControl : Window
  {
    static Locator loc = new Locator();
    public PromptSurfaceViewModel viewModel;
    public Image imgTinSurface;
    public PromptSurfaceListControl(PromptSurfaceViewModel promptSurfaceViewModel)
    {

      // installs a delegate into the appDomain's _resourceResolve handler.
      string assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      // Installed before InitializeComponent so assemblies that fail to load while the XAML is
      // built are looked up in this assembly's folder.
      loc.InstallLocator(assemblyPath);
      //populating the surface list
      this.viewModel = promptSurfaceViewModel;
      
      this.DataContext = viewModel;
      
      InitializeComponent();

      listboxSurfaces.ItemsSource = viewModel.tinSurfaces;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      
      var obj = ((ListBox)listboxSurfaces).SelectedItem;

      // With nothing selected, SelectedItem is null and the cast leaves selectedSurface null, so
      // the caller sees no choice.
      viewModel.selectedSurface = (Autodesk.Civil.DatabaseServices.TinSurface)obj;
      this.Close();
    }

    private void ListBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

      var obj = ((ListBox)listboxSurfaces).SelectedItem;

      viewModel.selectedSurface = (Autodesk.Civil.DatabaseServices.TinSurface)obj;
      this.Close();
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
