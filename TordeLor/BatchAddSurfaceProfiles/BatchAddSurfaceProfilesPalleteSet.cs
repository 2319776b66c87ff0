/*
 * Shows a palette whose view model lists the drawing's alignments and surfaces and, on request,
 * makes a profile from each ticked surface along each ticked alignment. The palette creates the
 * view model and hands it to the control as its data context, and the view model's commands call
 * RefreshPalette and AddSurfaceProfiles. All profiles are made under one document lock and one
 * transaction. A failing pair is written to the command line and skipped, then the lists are
 * reread and the count is reported.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TordeLor.BatchAddSurfaceProfiles
{
    /// <summary>
    /// Palette that adds a surface profile to each chosen alignment for each chosen surface.
    /// </summary>
    public class BatchAddSurfaceProfilesPalleteSet : PaletteSetWithCloseEvent
    {
        private BatchAddSurfaceProfilesUserControl userControl;
        private BatchAddSurfaceProfilesViewModel viewModel;

        public BatchAddSurfaceProfilesPalleteSet()
            : base("Batch Profiles to Alignments", "CYVOTOR_BATCHADDSURFACEPROFILES", new Guid("{6B0E3C55-0F2A-4F6B-9D43-5C1A2E8B7D19}"))
        {
            Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
            MinimumSize = new System.Drawing.Size(400, 300);
            // A new instance starts with both fields null, so each palette makes its own view
            // model and passes it to its own control.
            if (viewModel == null) viewModel = new BatchAddSurfaceProfilesViewModel();
            if (userControl == null) userControl = new BatchAddSurfaceProfilesUserControl(viewModel);
            AddVisual("Batch Profiles to Alignments", userControl);
        }

        protected override void OnPaletteSetClosed()
        {
            // The view model is disposed on close only while a drawing is active.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
            {
                viewModel.Dispose();
            }
        }
    }

    /// <summary>
    /// Interaction logic for BatchAddSurfaceProfilesUserControl.xaml
    /// </summary>
    public partial class BatchAddSurfaceProfilesUserControl : System.Windows.Controls.UserControl
    {
        public BatchAddSurfaceProfilesUserControl(BatchAddSurfaceProfilesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }

    /// <summary>
    /// Lists the drawing's alignments and surfaces; each ticked alignment gets a profile of each ticked
    /// surface, with the drawing's default profile style and label set.
    /// </summary>
    public class BatchAddSurfaceProfilesViewModel : PaletteViewModel, IDisposable
    {
        private ObservableCollection<AlignmentStatic> alignments;
        private ObservableCollection<SurfaceStatic> surfaces;
        private string statusMessage;

        public ObservableCollection<AlignmentStatic> Alignments
        {
            get { return alignments; }
            set { SetProperty(ref alignments, value); }
        }

        public ObservableCollection<SurfaceStatic> Surfaces
        {
            get { return surfaces; }
            set { SetProperty(ref surfaces, value); }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { SetProperty(ref statusMessage, value); }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand around the method.
        /// </summary>
        public RelayCommand RefreshPaletteCommand => new(RefreshPalette);
        public RelayCommand AddSurfaceProfilesCommand => new(AddSurfaceProfiles);

        public override void RefreshPalette()
        {
            // Assigning new collections through the setters raises change notification, so the
            // bound lists show the new contents.
            Alignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments(false));
            Surfaces = new ObservableCollection<SurfaceStatic>(C3Dobjects.GetSurfaces(false));
            StatusMessage = "Tick the alignments and the surfaces to profile";
        }

        /// <summary>
        /// Creates the profiles, named "alignment - surface"; a pair that fails is reported and skipped.
        /// </summary>
        public void AddSurfaceProfiles()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            int made = 0;
            // The lock is needed to change the drawing from a palette, which runs outside a
            // command.
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Every ticked alignment is paired with every ticked surface: for example, 2
                // alignments and 3 surfaces give 6 attempts, each named like "A1 - EG".
                foreach (AlignmentStatic alignment in Alignments.Where(a => a.IsSelected))
                {
                    foreach (SurfaceStatic surface in Surfaces.Where(s => s.IsSelected))
                    {
                        string name = alignment.Name + " - " + surface.Name;
                        try
                        {
                            // The layer name comes from the profile layer format for this
                            // alignment, so profiles of one alignment share a layer.
                            ObjectId layerId = AcadTools.CreateLayer(C3Dsettings.GetC3DobjectLayerFormat(SettingsObjectLayerType.Profile, alignment.Name), 7);
                            Profile.CreateFromSurface(name, alignment.ObjectId, surface.ObjectId, layerId, C3Dsettings.GetC3DdefaultStyleProfile(), C3Dsettings.GetC3DdefaultStyleProfileLabelSet());
                            made++;
                        }
                        catch (System.Exception ex)
                        {
                            // The loop goes on with the next pair, and made is not increased for
                            // this one.
                            ed.WriteMessage("\nError Creating Profile " + name + ": " + ex.Message);
                        }
                    }
                }
                // A single commit after all pairs keeps every profile that was made, even when
                // some pairs failed.
                tr.Commit();
            }
            // The refresh must come first because RefreshPalette overwrites StatusMessage with its
            // prompt.
            RefreshPalette();
            StatusMessage = made.ToString() + " Surface Profiles Created";
        }

        /// <summary>
        /// Explicit interface implementation that only forwards to the base Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
