/*
 * WPF window that lets the user pick one TIN surface from the list held by a
 * PromptSurfaceViewModel. The view model is both the DataContext and the list source. The choice
 * is written back to its selectedSurface, which the caller reads after the window closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Assembly = System.Reflection.Assembly;


namespace TelnoNo.PromptList.Surface
{
    public partial class PromptSurfaceListControl : Window
    {
        /// <summary>
        /// One resolver object is shared by every window of this type; it loads missing assemblies
        /// from the folder passed to InstallLocator.
        /// </summary>
        static Locator loc = new Locator();

        public PromptSurfaceViewModel viewModel;
        public System.Drawing.Image imgTinSurface;

        public PromptSurfaceListControl(PromptSurfaceViewModel promptSurfaceViewModel)
        {
            String sAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The resolver is installed before InitializeComponent, so any assembly requested
            // while the XAML is built is looked for beside this plug-in's own DLL.
            loc.InstallLocator(sAssemblyPath);
            
            this.viewModel = promptSurfaceViewModel;
            this.DataContext = viewModel;

            InitializeComponent();

            listboxSurfaces.ItemsSource = viewModel.tinSurfaces;
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no item selected the cast gives null, so confirming without a choice leaves
            // selectedSurface null.
            viewModel.selectedSurface =  listboxSurfaces.SelectedItem as TinSurface;
            Close();
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.selectedSurface = listboxSurfaces.SelectedItem as TinSurface;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes without touching selectedSurface, so it keeps its earlier value, which is
            // null for a fresh view model.
            Close();
        }
    }
}
