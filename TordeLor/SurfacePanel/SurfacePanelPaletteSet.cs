/*
 * Shows a dockable palette that reports which Civil 3D TIN or TIN volume surfaces are in the
 * drawing's current pickfirst (implied) selection. The palette set builds one view model and hands
 * it to the user control as its data context, so the control's bindings read StatusMessage and
 * SelectedSurfaceInfo from it. The view model hooks the active document's ImpliedSelectionChanged
 * event when it is built and re-hooks it on RefreshPalette. Each change re-reads the selection,
 * keeps only surface IDs and rewrites both strings from how many were kept. Closing the palette
 * disposes the view model, but only while a document is active.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeLor.SurfacePanel;

#region Main Palette
public class SurfacePanelPaletteSet : PaletteSetWithCloseEvent
{
    SurfacePanelUserControl userControl;
    SurfacePanelViewModel viewModel;
    public SurfacePanelPaletteSet() : base("Surface Panel", "CYVOTOR_SURFACEPANEL", new System.Guid("{A8B5C3D2-1E4F-4A9B-8C7D-2E5F6A7B8C9D}"))
    {
        Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton
        | PaletteSetStyles.ShowCloseButton;
        MinimumSize = new System.Drawing.Size(800, 400);
        // Both fields are still unassigned at this point, so each palette set builds its own view
        // model and a control that shares it.
        if (viewModel == null) viewModel = new SurfacePanelViewModel();
        if (userControl == null) userControl = new SurfacePanelUserControl(viewModel);
        AddVisual("Surface Panel", userControl);
    }
    protected override void OnPaletteSetClosed()
    {
        // With no active document the view model is left undisposed.
        if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
        {
            viewModel.Dispose();
        }
    }
}
#endregion
#region UserControl
/// <summary>
/// Interaction logic for SurfacePanelUserControl.xaml
/// </summary>
public partial class SurfacePanelUserControl : System.Windows.Controls.UserControl
{
    public SurfacePanelUserControl(SurfacePanelViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
#endregion
#region ViewModel section
public class SurfacePanelViewModel : PaletteViewModel, INotifyPropertyChanged
{
    private string statusMessage = "Surface Panel - Ready";
    private string selectedSurfaceInfo = "No surface selected";
    /// <summary>
    /// Rebuilt on every update to hold only the TIN and TIN volume surface IDs from the latest
    /// implied selection.
    /// </summary>
    private ObservableCollection<ObjectId> selectedSurfaces = new ObservableCollection<ObjectId>();

    public SurfacePanelViewModel()
    {
        // Attaches to the document that is active at construction time only.
        SubscribeToSelectionEvents();
    }

    public string StatusMessage
    {
        get { return statusMessage; }
        set { SetProperty(ref statusMessage, value); }
    }
    
    public string SelectedSurfaceInfo
    {
        get { return selectedSurfaceInfo; }
        set { SetProperty(ref selectedSurfaceInfo, value); }
    }

    public override void RefreshPalette()
    {
        // Unsubscribe and resubscribe to ensure events are working after document changes
        UnsubscribeFromSelectionEvents();
        // Removing before adding means repeated refreshes on the same document leave the handler
        // attached once, not stacked.
        SubscribeToSelectionEvents();
        // UpdateSelectionInfo runs right after this and, in most of its paths, overwrites this
        // status text.
        StatusMessage = "Surface Panel - Document Changed";

        UpdateSelectionInfo();

    }

    public override void OnBeforeDispose()
    {
        UnsubscribeFromSelectionEvents();
        base.OnBeforeDispose();
    }

    private void SubscribeToSelectionEvents()
    {
        // Any failure is swallowed, so the subscription is skipped without notice.
        try
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.ImpliedSelectionChanged += OnImpliedSelectionChanged;
            }
        }
        catch (System.Exception) { }
    }

    private void UnsubscribeFromSelectionEvents()
    {
        try
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.ImpliedSelectionChanged -= OnImpliedSelectionChanged;
            }
        }
        catch (System.Exception) { }
    }

    private void OnImpliedSelectionChanged(object? sender, System.EventArgs e)
    {
        UpdateSelectionInfo();
    }

    /// <summary>
    /// Reads the pickfirst set inside a read-only transaction and keeps only surfaces. For example,
    /// selecting a polyline, a TinSurface and a TinVolumeSurface keeps 2 IDs, which
    /// UpdateDisplayText shows as "Surfaces Selected (2)".
    /// </summary>
    private void UpdateSelectionInfo()
    {
        try
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                SelectedSurfaceInfo = "No document open";
                StatusMessage = "No active document";
                selectedSurfaces.Clear();
                return;
            }

            var editor = doc.Editor;
            var db = doc.Database;

            // Get the currently selected elements
            PromptSelectionResult selectionResult = editor.SelectImplied();
            
            // Clear previous selection
            selectedSurfaces.Clear();

            // For any other status the list stays empty, so the display falls back to "No surface
            // selected".
            if (selectionResult.Status == PromptStatus.OK)
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (SelectedObject obj in selectionResult.Value)
                    {
                        if (obj != null)
                        {
                            DBObject dbObj = tr.GetObject(obj.ObjectId, OpenMode.ForRead);
                            // Other entity types, including other surface kinds, are dropped.
                            if (dbObj is TinSurface || dbObj is TinVolumeSurface)
                            {
                                selectedSurfaces.Add(obj.ObjectId);
                            }
                        }
                    }
                    tr.Commit();
                }
            }

           


            UpdateDisplayText();
        }
        catch (System.Exception ex)
        {
            // The list may already be partly filled when this runs, and UpdateDisplayText is
            // skipped.
            SelectedSurfaceInfo = $"Error: {ex.Message}";
            StatusMessage = "Error updating selection";
        }
    }

    /// <summary>
    /// Picks the text by count: zero gives the ready prompt, one reads the surface's name, and more
    /// shows the count.
    /// </summary>
    private void UpdateDisplayText()
    {
        try
        {
            if (selectedSurfaces.Count == 0)
            {
                SelectedSurfaceInfo = "No surface selected";
                StatusMessage = "Ready - Select a surface";
            }
            else if (selectedSurfaces.Count == 1)
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        // The cast to the Civil Entity gives access to Name. If there is no
                        // document or the cast fails, both strings keep their previous values.
                        var entity = tr.GetObject(selectedSurfaces[0], OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                        if (entity != null)
                        {
                            SelectedSurfaceInfo = entity.Name;
                            StatusMessage = $"Selected: {entity.Name}";
                        }
                        tr.Commit();
                    }
                }
            }
            else
            {
                // With 3 surfaces this gives "Surfaces Selected (3)" and "3 surfaces selected".
                SelectedSurfaceInfo = $"Surfaces Selected ({selectedSurfaces.Count})";
                StatusMessage = $"{selectedSurfaces.Count} surfaces selected";
            }
        }
        catch (System.Exception ex)
        {
            SelectedSurfaceInfo = "Error reading surface";
            StatusMessage = $"Error: {ex.Message}";
        }
    }
}
#endregion
