/*
 * Lists statistics for every TIN and TIN volume surface in the active Civil 3D drawing in a
 * dockable palette. The palette set builds the view model and gives it to the user control as its
 * data context. The control's grid binds to SurfaceList, and a menu item copies the whole grid to
 * the clipboard. A refresh, reached through RefreshPaletteCommand or RefreshPalette, walks the
 * drawing's surface IDs in a read-only transaction and builds one SurfaceResult per matching
 * surface. It then reloads the observable list, which stays null until the first refresh.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Media;
using TordeLor.Model;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TordeLor.SurfaceStats;

#region Main Palette
public class SurfaceStatsPaletteSet : PaletteSetWithCloseEvent
{
    SurfaceStatsUserControl userControl;
    SurfaceStatsViewModel viewModel;
    public SurfaceStatsPaletteSet() : base("Surface Stats", "CYVOTOR_SURFSTATS", new System.Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A10}"))
    {
        Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton
        | PaletteSetStyles.ShowCloseButton;
        MinimumSize = new System.Drawing.Size(1000, 200);
        if (viewModel == null) viewModel = new SurfaceStatsViewModel();
        if (userControl == null) userControl = new SurfaceStatsUserControl(viewModel);
        AddVisual("Surface Stats", userControl);
    }
    protected override void OnPaletteSetClosed()
    {
        // Disposal happens only while a document is active.
        if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
        {
            viewModel.Dispose();
        }
    }

}
#endregion
#region UserControl
/// <summary>
/// Interaction logic for SurfaceStatsUserControl.xaml
/// </summary>
public partial class SurfaceStatsUserControl : System.Windows.Controls.UserControl
{
    public SurfaceStatsUserControl(SurfaceStatsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Copy takes the selected cells, so the grid selects everything first, switches to
    /// header-including mode and then clears the selection afterwards.
    /// </summary>
    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        DataGridView.SelectAllCells();
        DataGridView.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        ApplicationCommands.Copy.Execute(null, DataGridView);
        DataGridView.UnselectAllCells();
    }
}

#endregion 
#region ViewModel section
public class SurfaceStatsViewModel : PaletteViewModel, INotifyPropertyChanged
{
    // ---------------------------
    // Constructor Region
    // ---------------------------
    #region Constructor Region
    ObservableCollection<Model.SurfaceResult> surfaceList;
    /// <summary>
    /// The setter raises no change notice. After the first refresh the same instance is cleared and
    /// refilled, so its own collection events carry the updates.
    /// </summary>
    public ObservableCollection<Model.SurfaceResult> SurfaceList
    {
        get { return surfaceList; }
        set { surfaceList = value; }
    }
    public SurfaceStatsViewModel()
    {
    }
    #endregion
    /// <summary>
    /// Each read of this property creates a new command that wraps RefreshPalette.
    /// </summary>
    public RelayCommand RefreshPaletteCommand => new(RefreshPalette);
    public override void RefreshPalette()
    {
        GetSurfaceData();
    }

    /// <summary>
    /// Expects an active document, because its Database is read straight away.
    /// </summary>
    public void GetSurfaceData()
    {
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;
        Database db = doc.Database;
        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        List<Model.SurfaceResult> surfaceResultList = new();

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId objectId in civilDoc.GetSurfaceIds())
            {
                // ObjectId.GetObject opens the object through the top transaction started above.
                Autodesk.Civil.DatabaseServices.Surface surface = (Autodesk.Civil.DatabaseServices.Surface)objectId.GetObject(OpenMode.ForRead);
                // The exact type check skips subclasses and every other surface kind.
                if (surface.GetType() == typeof(TinSurface))
                {
                    try
                    {
                        TinSurface tinSurface = (TinSurface)objectId.GetObject(OpenMode.ForRead);
                        if (tinSurface.Operations.Count > 0)
                        {
                            // A TIN surface gets the general, TIN and terrain property sets.
                            Model.SurfaceResult surfResult = new(objectId, tinSurface.Name, typeof(TinSurface),
                                tinSurface.GetGeneralProperties(), tinSurface.GetTinProperties(), tinSurface.GetTerrainProperties());
                            surfaceResultList.Add(surfResult);
                        }
                        else
                        {
                            Model.SurfaceResult surfResult = new(objectId, tinSurface.Name, typeof(TinSurface),
                            tinSurface.GetGeneralProperties(), tinSurface.GetTinProperties(), tinSurface.GetTerrainProperties());
                            surfaceResultList.Add(surfResult);
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex) { ed.WriteMessage("SurfaceStats::Failed to get tin surface data: " + ex); }
                }
                if (surface.GetType() == typeof(TinVolumeSurface))
                {
                    try
                    {
                        TinVolumeSurface tinVolumeSurface = (TinVolumeSurface)objectId.GetObject(OpenMode.ForRead);
                        if (tinVolumeSurface.IsOutOfDate)
                        {
                            // An out-of-date volume surface is listed with the name suffix and no
                            // property sets.
                            Model.SurfaceResult surfResult = new(objectId, tinVolumeSurface.Name + "(NEEDS REBUILD)", typeof(TinVolumeSurface));
                            surfaceResultList.Add(surfResult);
                        }
                        else
                        {
                            // An up-to-date volume surface gets volume properties in place of
                            // terrain ones.
                            Model.SurfaceResult surfResult = new(objectId, tinVolumeSurface.Name, typeof(TinVolumeSurface),
                            tinVolumeSurface.GetGeneralProperties(), tinVolumeSurface.GetTinProperties(), tinVolumeSurface.GetVolumeProperties());
                            surfaceResultList.Add(surfResult);
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex) { ed.WriteMessage("SurfaceStats::Failed to get Volume Surface data " + ex); }
                }
            }
            // Nothing is written, so the transaction ends without Commit.
            tr.Dispose();
        }
        // Results go to a temporary list first, so the bound collection is touched only after
        // every surface has been read.
        if (SurfaceList == null)
        {
            SurfaceList = new ObservableCollection<SurfaceResult>();
        }
        else
        {
            SurfaceList.Clear();
        }

        foreach (var item in surfaceResultList)
        {
            SurfaceList.Add(item);
        }
    }
}
#endregion
