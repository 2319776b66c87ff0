using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using static Autodesk.Civil.DatabaseServices.Entity;
using Autodesk.Civil.Settings;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Application = System.Windows.Application;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;


namespace TordeLor.BatchCreateAlignments
{
    /// <summary>
    /// View model that backs a palette window that allows batch creating alignments from features
    /// </summary>
    public class BatchCreateAlignmentsViewModel : PaletteViewModel, System.IDisposable
    {
        private ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle> alignmentStyles;
        private ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle> labelSetStyles;
        private ObservableCollection<NewAligment> newAligments;
        private ObservableCollection<AlignmentStatic> existingAlignments;
        private int selectedAlignmentIndex;
        private bool canCreateAlignments;
        private string statusMessage;
        private Autodesk.AutoCAD.DatabaseServices.Polyline selectedPolylineTransients = null;
        private List<Leader> selectedPolylineLeaderTransients = null;
        private int selectedPolylineColorIndex = 1;

        /// <summary>
        /// The collections stay null until RefreshPalette runs, so the palette must call it before
        /// any command touches NewAligments or the style lists.
        /// </summary>
        public BatchCreateAlignmentsViewModel() { }

        /// <summary>
        /// Gets or sets a collection of Alignment Styles that are in the drawing.
        /// </summary>
        public ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle> AlignmentStyles
        {
            get { return this.alignmentStyles; }
            set { SetProperty(ref this.alignmentStyles, value); }
        }

        /// <summary>
        /// Gets or sets a collection of Label Set Styles that are in the drawing.
        /// </summary>
        public ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle> LabelSetStyles
        {
            get { return this.labelSetStyles; }
            set { SetProperty(ref this.labelSetStyles, value); }
        }

        /// <summary>
        /// Gets or sets a collection of Alignments that will be created from polylines.
        /// </summary>
        public ObservableCollection<NewAligment> NewAligments
        {
            get { return this.newAligments; }
            set { SetProperty(ref this.newAligments, value); }
        }

        /// <summary>
        /// Gets or sets a collection of Alignments that are already in the drawing.
        /// </summary>
        public ObservableCollection<AlignmentStatic> ExistingAlignments
        {
            get { return this.existingAlignments; }
            set { SetProperty(ref this.existingAlignments, value); }
        }

        /// <summary>
        /// Gets or sets the selected index of the new alignments
        /// </summary>
        public int SelectedAlignmentIndex
        {
            get { return this.selectedAlignmentIndex; }
            set
            {
                SetProperty(ref this.selectedAlignmentIndex, value);
                // Every index change redraws the highlight, including the programmatic change at
                // the end of GetFeaturesForConverting.
                HighlightSelectedEntity();
            }
        }

        /// <summary>
        /// Gets or sets a flag to control if the Create Alignments button is enabled or disabled.
        /// </summary>
        public bool CanCreateAlignments
        {
            get { return this.canCreateAlignments; }
            set { SetProperty(ref this.canCreateAlignments, value); }
        }

        /// <summary>
        /// The overall status message of the tool.
        /// </summary>
        public string StatusMessage
        {
            get { return this.statusMessage; }
            set { SetProperty(ref this.statusMessage, value); }
        }

        public Autodesk.AutoCAD.DatabaseServices.Polyline SelectedPolylineTransient
        {
            get { return this.selectedPolylineTransients; }
            set { SetProperty(ref this.selectedPolylineTransients, value); }
        }

        public List<Leader> SelectedPolylineLeaderTransients
        {
            get { return this.selectedPolylineLeaderTransients; }
            set { SetProperty(ref this.selectedPolylineLeaderTransients, value); }
        }

        /// <summary>
        /// Command to refresh the palette.
        /// </summary>
        public RelayCommand RefreshPaletteCommand { get => new RelayCommand(RefreshPalette); }

        public override void OnBeforeDispose()
        {
            // Transients live in the drawing's display rather than the palette, so they are erased
            // here; otherwise the highlight would stay on screen after the palette closes.
            ClearTransientGraphics(); // Clear any highlight graphics
            base.OnBeforeDispose(); // Always call this at the end to maintain proper cleanup
        }


        public override void RefreshPalette()
        {
            ClearTransientGraphics(); // Clear any existing highlight graphics

            this.AlignmentStyles = new ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle>(C3Dobjects.GetAlignmentStyles());
            this.LabelSetStyles = new ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle>(C3Dobjects.GetAlignmentLabelSetStyles());
            this.NewAligments = new ObservableCollection<NewAligment>();
            // This gives the next highlight or clear a non-null object to erase and dispose, so
            // that path always runs the same way.
            this.SelectedPolylineTransient = new Autodesk.AutoCAD.DatabaseServices.Polyline(2); // Initialize empty polyline for transients

            this.StatusMessage = "Select Polylines or 3D polylines to convert to Alignments";

            // NewAligments was just replaced with an empty collection, so this branch always sets
            // CanCreateAlignments to false after a refresh.
            if (this.NewAligments.Count > 0)
            {
                this.CanCreateAlignments = true;
            }
            else
            {
                this.CanCreateAlignments = false;
            }
        }

        /// <summary>
        /// Command to refresh the alignment styles and label set styles.
        /// </summary>
        public RelayCommand RefreshStylesCommand { get => new RelayCommand(RefreshStyles); }

        /// <summary>
        /// Method to refresh the alignment styles and label set styles in this palette.
        /// </summary>
        public void RefreshStyles()
        {
            this.AlignmentStyles = new ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle>(C3Dobjects.GetAlignmentStyles());
            this.LabelSetStyles = new ObservableCollection<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle>(C3Dobjects.GetAlignmentLabelSetStyles());
            this.StatusMessage = "Styles Refreshed!, Select Polylines or 3D polylines to convert to Alignments";
        }

        /// <summary>
        /// Command to batch create new alignments from this list.
        /// </summary>
        public RelayCommand BatchCreateAlignmentsCommand { get => new RelayCommand(BatchCreateAlignments); }

        /// <summary>
        /// Method to create alignments from the list of new alignments.
        /// </summary>
        internal void BatchCreateAlignments()
        {
            // The highlight is removed first because rows may erase their source polyline below,
            // and the transient clones would otherwise outlive it.
            ClearTransientGraphics(); // Clear any existing highlight graphics before processing

            // This makes names unique within the batch. The check against existing drawing names
            // happens per row further down, and that list does not grow with the names created in
            // this run.
            RepairDuplicateAlignmentNames();

            int alignmentsMade = 0;
            int profilesMade = 0;
            Document acDoc = AcadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Editor acCurEd = acDoc.Editor;


            //get list of alignment names in drawing to make sure new created alignments do not use existing names
            List<string> nameList = new List<string>();
            // The existing alignments are reloaded on every run, so names added since the last
            // refresh are still avoided.
            this.ExistingAlignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments(false));

            foreach (AlignmentStatic existingAlign in this.ExistingAlignments)
            {
                nameList.Add(existingAlign.Name);
            }

            if (this.NewAligments.Count == 0)
            {
                this.StatusMessage = "No Alignments to Create";
                return;
            }

            // The palette is modeless, so the document must be locked before the database is
            // written from a UI event.
            using (DocumentLock docLock = acDoc.LockDocument())
            {
                //Start a single transaction for all alignments being created.
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    foreach (NewAligment newAlign in this.NewAligments)
                    {
                        ObjectId plineToAlignId = newAlign.ObjectIdToConvert;
                        ObjectId alignId = ObjectId.Null;
                        string finalAlignmentName = null;
                        //Create a new alignment from the polyline object being passed in.
                        try
                        {
                            PolylineOptions pso = new PolylineOptions();
                            pso.EraseExistingEntities =
                                false; //Set whether or not to erase the existing polyline
                            pso.AddCurvesBetweenTangents = newAlign.FilletCurves;
                            pso.PlineId = plineToAlignId;
                            ObjectId siteId = ObjectId.Null;
                            ObjectId layerId = ObjectId.Null;

                            // Replace Layer name in name with actual layer name
                            finalAlignmentName = ReplaceLayerNameField(newAlign.Name, newAlign.ObjectToConvertLayerName);

                            // The layer is created from the name before the duplicate suffix is
                            // added. Two rows that differ only by suffix therefore share one
                            // layer.
                            layerId = AcadTools.CreateLayer(C3Dsettings.GetC3DobjectLayerFormat(SettingsObjectLayerType.AlignmentReferences, finalAlignmentName), 7);

                            // Make sure the name does not conflict with existing alignment names
                            int dupNameCount = 1;
                            string originalName = finalAlignmentName;
                            // The counter keeps growing until a free name is found. For example,
                            // if "Road" and "Road (1)" both exist, the result is "Road (2)".
                            while(nameList.Contains(finalAlignmentName))
                            {
                                finalAlignmentName = originalName + " (" + dupNameCount.ToString() + ")";
                                dupNameCount += 1;
                            }

                            alignId = Alignment.Create(civilDoc,
                                                       pso,
                                                       finalAlignmentName,
                                                       siteId,
                                                       layerId,
                                                       newAlign.AlignmentStyle.ObjectId,
                                                       newAlign.LabelSetStyle.ObjectId);
                        }
                        catch (System.Exception ex)
                        {
                            // finalAlignmentName is still null here if the failure happened before
                            // it was assigned.
                            acCurEd.WriteMessage("\nError Creating Alignment " + finalAlignmentName + ": " +
                                                 ex.Message);
                        }
                        finally
                        {
                            // The counter runs in finally, so it counts every row attempted,
                            // including rows whose creation threw.
                            alignmentsMade++;
                        }

                        // Reversal, the profile and erasing the source only apply to rows whose
                        // alignment was actually created.
                        if (alignId != ObjectId.Null)
                        {
                            if (newAlign.ReverseDirection)
                            {
                                // The alignment is reversed before the profile is built, so the
                                // PVI stations below are measured in the final direction.
                                Alignment alignment = (acTrans.GetObject(alignId, OpenMode.ForWrite) as Alignment);
                                alignment.Reverse();
                            }

                            //Create a design profile if true
                            if (newAlign.CreateDesignProfile)
                            {
                                // The profile name uses the suffixed alignment name, so it matches
                                // the alignment that was actually created.
                                string newProfileName = finalAlignmentName + "_LAYOUT";
                                ObjectId layerId =
                                    AcadTools.CreateLayer(C3Dsettings.GetC3DobjectLayerFormat(SettingsObjectLayerType
                                        .ProfileLayoutLines, finalAlignmentName), 7);
                                ObjectId styleId = C3Dsettings.GetC3DdefaultStyleProfile();
                                ObjectId labelSetId = C3Dsettings.GetC3DdefaultStyleProfileLabelSet();
                                ObjectId profileId = Autodesk.Civil.DatabaseServices.Profile.CreateByLayout(newProfileName, alignId, layerId, styleId, labelSetId);

                                //This code below adds the points from the polyline levels
                                //to the profile as PVI points
                                try
                                {
                                    // The PVI step is skipped when no profile id came back; the
                                    // profile counter still increases in finally.
                                    if (profileId != ObjectId.Null)
                                    {
                                        Autodesk.Civil.DatabaseServices.Profile profileZero =
                                            acTrans.GetObject(profileId, OpenMode.ForWrite) as
                                                Autodesk.Civil.DatabaseServices.Profile;
                                        Alignment alignmentZero =
                                            acTrans.GetObject(alignId, OpenMode.ForRead) as Alignment;
                                        ProfilePVICollection pVICollectionA = profileZero.PVIs;

                                        // Use the design profile level at start and end
                                        if (newAlign.OverridePolylineLevels)
                                        {
                                            // An override gives a flat profile, with two PVIs at
                                            // the design level at the start and end stations.
                                            pVICollectionA.AddPVI(alignmentZero.StartingStation,
                                                                  (double)newAlign.DesignProfileLevel);
                                            pVICollectionA.AddPVI(alignmentZero.EndingStation,
                                                                  (double)newAlign.DesignProfileLevel);
                                        }
                                        else
                                        {
                                            // Create profile from polyline levels
                                            if (newAlign.ObjectTypeToConvert == ConvertToAlignmentType.Polyline3d)
                                            {
                                                Autodesk.AutoCAD.DatabaseServices.Polyline3d polyline3d =
                                                    acTrans.GetObject(newAlign.ObjectIdToConvert, OpenMode.ForRead) as
                                                        Autodesk.AutoCAD.DatabaseServices.Polyline3d;
                                                PolylineVertex3d vert1 = null;
                                                // Vertices closer than 0.002 drawing units to the
                                                // last kept vertex are skipped. Two PVIs at nearly
                                                // the same station would otherwise be added.
                                                double tol = 0.002; // Tolerance for checking zero length segments
                                                foreach (ObjectId vertId in polyline3d)
                                                {
                                                    // Skip any zero length segments
                                                    if (vert1 != null)
                                                    {
                                                        // vert1 only advances when a vertex is kept, so the
                                                        // distance is measured from the last kept vertex,
                                                        // not the previous one in the list.
                                                        if (vert1.Position.DistanceTo((acTrans.GetObject(vertId, OpenMode.ForRead) as PolylineVertex3d).Position) < tol)
                                                            continue;
                                                    }

                                                    PolylineVertex3d vert2 = (acTrans.GetObject(vertId, OpenMode.ForRead) as PolylineVertex3d);
                                                    double sta = 0.0;
                                                    double off = 0.0;
                                                    bool onAlign = false;
                                                    // The out-of-range variant still returns a station
                                                    // for vertices that project past the alignment ends,
                                                    // such as ones lost when curves are added between
                                                    // tangents.
                                                    alignmentZero.StationOffsetAcceptOutOfRange(vert2.Position.X, vert2.Position.Y, ref sta, ref off, ref onAlign);
                                                    pVICollectionA.AddPVI(sta, vert2.Position.Z);
                                                    vert1 = vert2;
                                                }
                                            }
                                            if (newAlign.ObjectTypeToConvert == ConvertToAlignmentType.Polyline)
                                            {
                                                Autodesk.AutoCAD.DatabaseServices.Polyline polyline =
                                                    acTrans.GetObject(newAlign.ObjectIdToConvert, OpenMode.ForRead) as
                                                        Autodesk.AutoCAD.DatabaseServices.Polyline;
                                                // A 2D polyline has a single elevation, so its
                                                // profile is flat from the start station to the end
                                                // station.
                                                pVICollectionA.AddPVI(alignmentZero.StartingStation,
                                                                      polyline.Elevation);
                                                pVICollectionA.AddPVI(alignmentZero.EndingStation,
                                                                      polyline.Elevation);
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    acCurEd.WriteMessage("\nError Creating Profile on Alignment " + finalAlignmentName +
                                                         ": " + ex.Message);
                                }
                                finally
                                {
                                    profilesMade++;
                                }
                            }

                            //delete the pline if needed
                            if (newAlign.DeleteExisting)
                            {
                                // The source is erased only after the profile step, because that
                                // step reads the polyline's levels.
                                DBObject dbObj = acTrans.GetObject(newAlign.ObjectIdToConvert, OpenMode.ForWrite);
                                dbObj.Erase();
                            }
                        }
                    }

                    //save transaction after all new alignments
                    acTrans.Commit();
                } // using (Transaction acTrans
            } // using (DocumentLock docLock

            // Refreshing empties the list and clears transients, so the status message must be set
            // after this call or it would be overwritten.
            RefreshPalette();
            //Status message if everything is done
            this.StatusMessage = alignmentsMade.ToString() + " Alignments Created with " + profilesMade.ToString() + " profiles";
        } //public void BatchCreateAlignments()

        /// <summary>
        /// If any two rows share a name, every row gets a running suffix, and the check repeats
        /// until all names are unique. For example, A, A, B becomes A_1, A_2, B_3. Each pass uses
        /// counter values not used before, so the loop ends.
        /// </summary>
        internal void RepairDuplicateAlignmentNames()
        {
            // Go through new alignments and see if any have duplicate names, if they do rename them with a number
            int dupCount = 1;

            bool doAgain = true;
            while (doAgain)
            {
                doAgain = false;
                foreach (NewAligment item in this.NewAligments)
                {
                    // This is quadratic in the row count; it is acceptable for a palette-sized
                    // list.
                    if (this.NewAligments.Where(x => x.Name == item.Name).Count() > 1)
                    {
                        doAgain = true;
                        break;
                    }
                    else
                    {
                        doAgain = false;
                    }
                }

                if (doAgain)
                {
                    foreach (NewAligment item in this.NewAligments)
                    {
                        item.Name = item.Name + "_" + dupCount.ToString();
                        dupCount += 1;
                    }
                }
            }
        }


        internal string ReplaceLayerNameField(string objectName, string layerName)
        {
            string name = objectName;
            // Every occurrence of the token is replaced. A name without the token is returned
            // unchanged.
            if (objectName.Contains("<UseLayerName>"))
            {
                name = objectName.Replace("<UseLayerName>", layerName);
            }

            return name;
        }


        /// <summary>
        /// Command to remove a selected row from the data grid.
        /// </summary>
        public RelayCommand RemoveRowCommand { get => new RelayCommand(RemoveRow); }

        /// <summary>
        /// Method to delete a row from the table.
        /// </summary>
        public void RemoveRow()
        {
            // Removing the last remaining row is done as a full refresh, which empties the list
            // and resets the button state.
            if (this.NewAligments.Count < 2)
            {
                RefreshPalette();
                return;
            }

            // An index of -1 means no row is selected in the grid.
            if (this.SelectedAlignmentIndex < 0 || this.SelectedAlignmentIndex >= this.NewAligments.Count)
            {
                return;
            }

            ClearTransientGraphics();
            // The transients are cleared before removal because the index they were drawn for is
            // about to point at a different row.
            this.NewAligments.RemoveAt(this.SelectedAlignmentIndex);
            this.StatusMessage = "Row Removed," + this.NewAligments.Count.ToString() + " alignments will be created";
        }


        /// <summary>
        /// Gets command to start the process of reversing the alignment of the selected row
        /// </summary>
        public RelayCommand ReverseSelectedEntityCommand { get => new RelayCommand(ReverseSelectedEntity); }

        /// <summary>
        /// Method to start the process of reversing the alignment of the selected row.
        /// </summary>
        public void ReverseSelectedEntity()
        {
            if (this.SelectedAlignmentIndex < this.NewAligments.Count && this.SelectedAlignmentIndex >= 0)
            {
                if (this.NewAligments[this.SelectedAlignmentIndex].ReverseDirection)
                {
                    this.NewAligments[this.SelectedAlignmentIndex].ReverseDirection = false;
                }
                else
                {
                    this.NewAligments[this.SelectedAlignmentIndex].ReverseDirection = true;
                }
                // The highlight is redrawn so the arrows show the new direction.
                HighlightSelectedEntity(); // Highlight with new direction
            }
        }

        /// <summary>
        /// Gets command to start the process of start zooming to the selected entity.
        /// </summary>
        public RelayCommand ZoomToSelectedEntityCommand { get => new RelayCommand(ZoomToSelectedEntity); }

        /// <summary>
        /// Method to start the process of zoom to the selected entity.
        /// </summary>
        public void ZoomToSelectedEntity()
        {
            if (this.SelectedAlignmentIndex < this.NewAligments.Count && this.SelectedAlignmentIndex >= 0)
            {
                C3Dvisuals.ZoomToEntity(this.NewAligments[this.SelectedAlignmentIndex].ObjectIdToConvert);
            }
        }

        /// <summary>
        /// Command to select features for converting to alignments.
        /// </summary>
        public RelayCommand GetFeaturesForConvertingCommand { get => new RelayCommand(GetFeaturesForConverting); }

        public void GetFeaturesForConverting()
        {
            List<C3DVectorLineStatic> featuresSelected = C3Dprompts.PromptPolyLinesForAlignments("Select Features for Converting to Alignments");
            // Get the alignment and label default styles
            ObjectId defaultAlignmentStyle = C3Dsettings.GetC3DdefaultStyleAlignmentId();
            // IndexOf gives -1 when the drawing's default style is not in the loaded list.
            // The style lists are then reloaded from the drawing before they are indexed below.
            int defaultAliIndex = this.AlignmentStyles.IndexOf(this.AlignmentStyles.Where(x => x.ObjectId == defaultAlignmentStyle).FirstOrDefault());

            ObjectId defaultLabelSetStyle = C3Dsettings.GetC3DdefaultStyleAlignmentLabelSetId();
            int defaultLabelIndex = this.LabelSetStyles.IndexOf(this.LabelSetStyles.Where(x => x.ObjectId == defaultLabelSetStyle).FirstOrDefault());
            if (defaultAliIndex < 0 || defaultLabelIndex < 0)
            {
                RefreshStyles();
                defaultAliIndex = this.AlignmentStyles.IndexOf(this.AlignmentStyles.Where(x => x.ObjectId == defaultAlignmentStyle).FirstOrDefault());
                defaultLabelIndex = this.LabelSetStyles.IndexOf(this.LabelSetStyles.Where(x => x.ObjectId == defaultLabelSetStyle).FirstOrDefault());
            }

            //if no features are selected then exit command
            if (featuresSelected == null)
            {
                this.StatusMessage = "No Features Selected";
                return;
            }
            
            // add selected features to the list as new alignments
            if (featuresSelected.Count > 0)
            {
                foreach (C3DVectorLineStatic feature in featuresSelected)
                {
                    // get points from the polyline object
                    List<Point3d> points = new List<Point3d>();
                    if (feature.ObjectType == ConvertToAlignmentType.Polyline)
                    {
                        points = AcadTools.GetPolyLinePoints(feature.ObjectId);
                    }
                    else
                    {
                        points = AcadTools.GetPolyLine3dPoints(feature.ObjectId);
                    }
                    
                    //create a feature name
                    int nameCount = this.NewAligments.Count + 1;

                    // Create alignment and add to list
                    if (!IsObjectDuplicate(feature.ObjectId))
                    {
                        this.NewAligments.Add(new NewAligment(feature.ObjectId,
                                                                feature.LayerName,
                                                                feature.ObjectType,
                                                                "<UseLayerName>_" + nameCount.ToString(),
                                                                "Description",
                                                                this.alignmentStyles[defaultAliIndex],
                                                                this.LabelSetStyles[defaultLabelIndex],
                                                                points));
                    }
                }
            }
            else
            {
                this.StatusMessage = "No Features Selected";
                return;
            }


            if (this.NewAligments.Count > 0)
            {
                this.CanCreateAlignments = true;
                // Setting the index also highlights the last added row, through the property
                // setter.
                this.SelectedAlignmentIndex = this.NewAligments.Count - 1; // Reset to last added alignment
                // The message reports the number of features selected, which includes any
                // duplicates that were skipped.
                this.StatusMessage = featuresSelected.Count.ToString() + " Features Added, Add more or change settings and create Alignments";
            }
            else
            {
                this.CanCreateAlignments = false;
            }
        }

        internal bool IsObjectDuplicate(ObjectId objectToConvert)
        {
            foreach (NewAligment item in NewAligments)
            {
                if (item.ObjectIdToConvert == objectToConvert)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Method to highlight the selected entity
        /// </summary>
        public void HighlightSelectedEntity()
        {
            Document acDoc = AcadApp.DocumentManager.MdiActiveDocument;
            
            try
            {
                if (this.NewAligments.Count > 0)
                {
                    TransientManager tm = TransientManager.CurrentTransientManager;
                    // An empty viewport collection applies the transient to all viewports.
                    IntegerCollection intCol = new IntegerCollection();

                    // First, remove any existing highlight (original or moved) to avoid duplication
                    if (SelectedPolylineTransient != null)
                    {
                        tm.EraseTransient(SelectedPolylineTransient, intCol);
                        // The clone is not in the database, so it must be disposed here after it
                        // is erased from the display.
                        SelectedPolylineTransient.Dispose();
                        SelectedPolylineTransient = null;
                    }

                    // Remove arrowheads
                    if (SelectedPolylineLeaderTransients != null)
                    {
                        foreach (Leader selectedPolylineLeaderTransient in SelectedPolylineLeaderTransients)
                        {
                            tm.EraseTransient(selectedPolylineLeaderTransient, intCol);
                            selectedPolylineLeaderTransient.Dispose();
                        }
                        // The list is cleared and reused rather than replaced.
                        SelectedPolylineLeaderTransients.Clear();
                    }
                    else
                    {
                        SelectedPolylineLeaderTransients = new List<Leader>();
                    }

                    if (this.SelectedAlignmentIndex < this.NewAligments.Count && selectedAlignmentIndex >= 0)
                    {
                        // Get the selected new alignment
                        NewAligment drawPolyline = this.NewAligments[this.SelectedAlignmentIndex];

                        // Get the direction needs to be reversed or not
                        bool reverseDirection = this.NewAligments[this.SelectedAlignmentIndex].ReverseDirection;

                        using Transaction acTrans = acDoc.TransactionManager.StartTransaction();
                        //create a transient Polyline based on the points from the select alignment
                        if (drawPolyline.ObjectTypeToConvert == ConvertToAlignmentType.Polyline)
                        {
                            // Create transient Polyline from source object
                            Autodesk.AutoCAD.DatabaseServices.Polyline acTlPl =
                                acTrans.GetObject(drawPolyline.ObjectIdToConvert, OpenMode.ForRead) as
                                    Autodesk.AutoCAD.DatabaseServices.Polyline;
                            // Clone the polyline for transient display
                            SelectedPolylineTransient = (Autodesk.AutoCAD.DatabaseServices.Polyline)acTlPl.Clone();
                        }
                        else
                        {
                            // Create new points lwpolyline for polyline3d
                            Autodesk.AutoCAD.DatabaseServices.Polyline pline = new Autodesk.AutoCAD.DatabaseServices.Polyline();
                            // 3D points are flattened to XY with zero bulge, so the highlight of a
                            // 3D polyline is its plan projection.
                            foreach (Point3d point in drawPolyline.Points)
                            {
                                pline.AddVertexAt(pline.NumberOfVertices, new Point2d(point.X, point.Y), 0, 0, 0);
                            }
                            SelectedPolylineTransient = pline;
                        }


                        // Set Polyline color index
                        SelectedPolylineTransient.ColorIndex = selectedPolylineColorIndex;

                        // Draw the transient polyline
                        tm.AddTransient(SelectedPolylineTransient, TransientDrawingMode.DirectShortTerm, 128,
                            intCol);

                        // Create transients for direction arrowheads
                        // Loop through polyline points
                        for (int i = 0; i < SelectedPolylineTransient.NumberOfVertices - 1; i++)
                        {
                            // One arrow is drawn per segment. For n vertices, that gives n-1
                            // leaders.
                            Point3d point1 = SelectedPolylineTransient.GetPoint3dAt(i);
                            Point3d point2 = SelectedPolylineTransient.GetPoint3dAt(i + 1);
                            Vector3d vector = point2 - point1;
                            if (reverseDirection)
                            {
                                vector = point1 - point2; // Reverse direction
                            }
                            vector = vector.GetNormal();

                            // Set leader arrow params
                            double leaderSize = 8.0; // Adjust size as needed
                            // For example, 8 / 2.1 gives an arrowhead of about 3.81 units.
                            double arrowSize = leaderSize / 2.1;

                            Point3d leaderStart;
                            Point3d leaderEnd;
                            
                            // Set the points so they start inside the polyline
                            if (reverseDirection)
                            {
                                // The arrowhead sits at the second leader vertex, which is the
                                // segment end for reversed rows and the segment start otherwise.
                                // The tail lies 8 units back along the segment, inside it.
                                leaderStart = point2 + (vector * leaderSize);
                                leaderEnd = point2;
                            }
                            else
                            {
                                leaderStart = point1 + (vector * leaderSize);
                                leaderEnd = point1;
                            }
                            {
                                Leader leader = new Leader();
                                leader.AppendVertex(leaderStart);
                                leader.AppendVertex(leaderEnd);
                                leader.ColorIndex = selectedPolylineColorIndex; // Set color to red for visibility
                                leader.Dimasz = arrowSize; // Set arrowhead size
                                leader.SetDatabaseDefaults();
                                SelectedPolylineLeaderTransients.Add(leader);
                                tm.AddTransient(leader, TransientDrawingMode.DirectShortTerm, 128, intCol);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.StatusMessage = $"Error Highlighting Entity: {ex.Message}";
            }
        }

        /// <summary>
        /// Method to clear transient graphics
        /// </summary>
        public void ClearTransientGraphics()
        {
            // First, remove any existing highlight (original or moved) to avoid duplication
            try
            {
                // The transient objects are disposed after erasing, and the polyline field is set
                // to null. A second call therefore does nothing for the polyline, and only an
                // empty list remains for the leaders.
                TransientManager tm = TransientManager.CurrentTransientManager;
                IntegerCollection intCol = new IntegerCollection();

                if (SelectedPolylineTransient != null)
                {
                    tm.EraseTransient(SelectedPolylineTransient, intCol);
                    SelectedPolylineTransient.Dispose();
                    SelectedPolylineTransient = null;
                }

                if (SelectedPolylineLeaderTransients != null)
                {
                    foreach (Leader selectedPolylineLeaderTransient in SelectedPolylineLeaderTransients)
                    {
                        tm.EraseTransient(selectedPolylineLeaderTransient, intCol);
                        selectedPolylineLeaderTransient.Dispose();
                    }
                    SelectedPolylineLeaderTransients.Clear();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are reported in the status line instead of being thrown, so closing or
                // refreshing the palette never stops on a display error.
                this.StatusMessage = $"Error Clearing Transients: {ex.Message}";
            }
        }

        void System.IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
