/*
 * Guides a user through building a basin's stage–storage table from Civil 3D surfaces, one enabled
 * step at a time. A picked TIN surface and a closed polyline give the top elevation and the lowest
 * surface point inside the polyline, and from these an interval and a descending list of levels
 * are derived. Generating creates a TIN from the polyline and a TIN volume surface between it and
 * the basin surface, with one elevation band per pair of levels, then queues a command that adds a
 * legend table. Reading the data turns the newest legend table into StorageCalc rows and erases
 * the temporary objects. The rows can then be placed as an AutoCAD table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanleLin;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Table = Autodesk.AutoCAD.DatabaseServices.Table;

namespace DaldaVel.CalcStageStorage
{
    /// <summary>
    /// Holds the palette state as change-notifying properties. The StepN flags and texts show which
    /// step may run next, and each step method switches the later flags off when it fails, so later
    /// buttons stay off until that step succeeds.
    /// </summary>
    public class CalcStageStorageViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Does nothing itself: field initializers give the starting step flags, and RefreshPalette
        /// sets the full reset state.
        /// </summary>
        public CalcStageStorageViewModel()
        {

        }

        #region Properties

        /// <summary>
        /// Base name for the generated surfaces and the table title. GenerateStageStorage passes
        /// this name, and this name plus "_waterlevel", through CheckSurfaceName, so a name already
        /// in use gets a numeric suffix.
        /// </summary>
        private string stageStorageName = "SSname";

        /// <summary>
        /// Closed polyline around the basin. Its Elevation, rounded into BasinElevation, is the
        /// water level that depths are measured from.
        /// </summary>
        private Polyline basinPolyline;
        public Polyline BasinPolyline
        {
            get => basinPolyline;
            set
            {
                basinPolyline = value;
                OnPropertyChanged(nameof(BasinPolyline));
            }
        }

        /// <summary>
        /// Polyline elevation rounded to three decimals. It is the first entry of StorageIntervals
        /// and the value that legend depths are subtracted from to give elevations.
        /// </summary>
        private double basinElevation;
        public double BasinElevation
        {
            get => basinElevation;
            set
            {
                basinElevation = value;
                OnPropertyChanged(nameof(BasinElevation));
            }
        }

        private TinSurface basinSurface;
        public TinSurface BasinSurface
        {
            get => basinSurface;
            set
            {
                basinSurface = value;
                OnPropertyChanged(nameof(BasinSurface));
            }
        }

        /// <summary>
        /// Id of the generated volume surface, kept so GetElevationTableData can erase it after
        /// reading.
        /// </summary>
        private ObjectId basinVolumeSurface;
        public ObjectId BasinVolumeSurface
        {
            get => basinVolumeSurface;
            set
            {
                basinVolumeSurface = value;
                OnPropertyChanged(nameof(BasinVolumeSurface));
            }
        }

        /// <summary>
        /// Id of the TIN built from the polyline, used as the comparison surface of the volume
        /// surface and erased with it after reading.
        /// </summary>
        private ObjectId basinWaterSurface;
        public ObjectId BasinWaterSurface
        {
            get => basinWaterSurface;
            set
            {
                basinWaterSurface = value;
                OnPropertyChanged(nameof(BasinWaterSurface));
            }
        }

        /// <summary>
        /// Lowest surface elevation found inside the polyline, rounded to three decimals;
        /// CalculateRanges uses it as the bottom level.
        /// </summary>
        private double basinMinElevation;
        public double BasinMinElevation
        {
            get => basinMinElevation;
            set
            {
                basinMinElevation = value;
                OnPropertyChanged(nameof(BasinMinElevation));
            }
        }

        private double basinMaxElevation;
        public double BasinMaxElevation
        {
            get => basinMaxElevation;
            set
            {
                basinMaxElevation = value;
                OnPropertyChanged(nameof(BasinMaxElevation));
            }
        }

        /// <summary>
        /// Bound entry for the interval. Every assignment, including those from RefreshPalette and
        /// CalculateRecommendedInterval, reruns ValidateStorageIntervalText, which may recompute
        /// the ranges.
        /// </summary>
        private decimal storageIntervalDecimal;
        public decimal StorageIntervalDecimal
        {
            get => storageIntervalDecimal;
            set
            {
                storageIntervalDecimal = value;
                OnPropertyChanged(nameof(StorageIntervalDecimal));
                ValidateStorageIntervalText();
            }
        }

        /// <summary>
        /// Interval that CalculateRanges actually uses. It is copied from StorageIntervalDecimal
        /// after validation and enlarged there when it would give more than 199 divisions.
        /// </summary>
        private double storageInterval; 
        public double StorageInterval//the rough storage interval that user picks
        { 
            get => storageInterval;
            set
            {
                storageInterval = value;
                OnPropertyChanged(nameof(StorageInterval));
            }
        }

        /// <summary>
        /// Smallest interval the validator accepts: the min-to-max surface spread divided by 199.
        /// </summary>
        private double storageIntervalMax;
        public double StorageIntervalMax
        {
            get => storageIntervalMax;
            set
            {
                storageIntervalMax = value;
                OnPropertyChanged(nameof(StorageIntervalMax));
            }
        }

        public string StageStorageName
        {
            get => stageStorageName;
            set
            {
                stageStorageName = value;
                OnPropertyChanged(nameof(StageStorageName));
            }
        }

        private bool useImperial = false;
        public bool UseImperial
        {
            get => useImperial;
            set
            {
                useImperial = value;
                OnPropertyChanged(nameof(UseImperial));
            }
        }

        /// <summary>
        /// Elevations from BasinElevation down to BasinMinElevation, highest first. N entries
        /// define N-1 storage bands.
        /// </summary>
        private List<double> storageIntervals;
        public List<double> StorageIntervals//the list of even elevation ranges based off StorageInterval
        {
            get => storageIntervals;
            set
            {
                storageIntervals = value;
                OnPropertyChanged(nameof(StorageIntervals));
            }
        }

        /// <summary>
        /// Rows parsed from the legend table and sorted by depth. PlaceResultsAsTable writes one
        /// table row per item.
        /// </summary>
        private ObservableCollection<StorageCalc> storageCalcs;
        public ObservableCollection<StorageCalc> StorageCalcs
        {
            get => storageCalcs;
            set
            {
                storageCalcs = value;
                OnPropertyChanged(nameof(StorageCalcs));
            }
        }

        /// <summary>
        /// Surfaces found by RefreshPalette; an empty list switches step 1 off.
        /// </summary>
        private List<SurfaceStatic> tinSurfaces;
        public List<SurfaceStatic> TinSurfaces
        {
            get => tinSurfaces;
            set
            {
                tinSurfaces = value;
                OnPropertyChanged(nameof(TinSurfaces));
            }
        }

        private Point3d storageTableInsertionPoint;
        public Point3d StorageTableInsertionPoint
        {
            get => storageTableInsertionPoint;
            set
            {
                storageTableInsertionPoint = value;
                OnPropertyChanged(nameof(StorageTableInsertionPoint));
            }
        }

        private string statusMessage;
        public string StatusMessage
        {
            get => statusMessage;
            set
            {
                statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        private bool step1enabled = true;
        public bool Step1Enabled
        {
            get => step1enabled;
            set
            {
                step1enabled = value;
                OnPropertyChanged(nameof(Step1Enabled));
            }
        }

        private string step1text = "Select Basin Surface";
        public string Step1Text
        {
            get => step1text;
            set
            {
                step1text = value;
                OnPropertyChanged(nameof(Step1Text));
            }
        }

        private bool step2enabled = false;
        public bool Step2Enabled
        {
            get => step2enabled;
            set
            {
                step2enabled = value;
                OnPropertyChanged(nameof(Step2Enabled));
            }
        }

        private string step2text = "Select Basin Polyline";
        public string Step2Text
        {
            get => step2text;
            set
            {
                step2text = value;
                OnPropertyChanged(nameof(Step2Text));
            }
        }

        private bool step3enabled = false;
        public bool Step3Enabled
        {
            get => step3enabled;
            set
            {
                step3enabled = value;
                OnPropertyChanged(nameof(Step3Enabled));
            }
        }

        private string step3text = "Type Storage Intervals";
        public string Step3Text
        {
            get => step3text;
            set
            {
                step3text = value;
                OnPropertyChanged(nameof(Step3Text));
            }
        }

        private bool step4enabled = false;
        public bool Step4Enabled
        {
            get => step4enabled;
            set
            {
                step4enabled = value;
                OnPropertyChanged(nameof(Step4Enabled));
            }
        }

        private bool step5enabled = false;
        public bool Step5Enabled
        {
            get => step5enabled;
            set
            {
                step5enabled = value;
                OnPropertyChanged(nameof(Step5Enabled));
            }
        }

        /// <summary>
        /// Set opposite to Step5TableDataAquired: generating sets this flag, and a successful read
        /// clears it and sets the other.
        /// </summary>
        private bool step5tableDataNeeded = true;
        public bool Step5TableDataNeeded
        {
            get => step5tableDataNeeded;
            set
            {
                step5tableDataNeeded = value;
                OnPropertyChanged(nameof(Step5TableDataNeeded));
            }
        }
        private bool step5tableDataAquired = false;
        public bool Step5TableDataAquired
        {
            get => step5tableDataAquired;
            set
            {
                step5tableDataAquired = value;
                OnPropertyChanged(nameof(Step5TableDataAquired));
            }
        }

        /// <summary>
        /// When false, GetElevationTableData erases both generated surfaces once the legend has
        /// been parsed.
        /// </summary>
        private bool keepGeneratedSurfaces = false;
        public bool KeepGeneratedSurfaces
        {
            get => keepGeneratedSurfaces;
            set
            {
                keepGeneratedSurfaces = value;
                OnPropertyChanged(nameof(KeepGeneratedSurfaces));
            }
        }

        #endregion

        /// <summary>
        /// Resets every input, result and step flag. Setting StorageIntervalDecimal to 0 runs
        /// validation, which fails because the interval must be positive and writes an out-of-range
        /// Step3Text. The step texts are assigned afterwards, so the reset texts replace that
        /// message.
        /// </summary>
        public override void RefreshPalette()
        {
            //set initial button states
            BasinPolyline = null;
            BasinElevation = 0;
            BasinSurface = null;
            BasinVolumeSurface = ObjectId.Null;
            BasinWaterSurface = ObjectId.Null;
            BasinMinElevation = 0;
            BasinMaxElevation = 0;
            StorageIntervalDecimal = 0;
            StorageInterval = 0;
            StorageIntervalMax = 0;
            StageStorageName = "SSname";

            Step1Enabled = true;
            Step1Text = "Select Basin Surface";
            Step2Enabled = false;
            Step2Text = "Select Basin Polyline";
            Step3Enabled = false;
            Step3Text = "Type Storage Interval";
            Step4Enabled = false;
            Step5Enabled = false;
            Step5TableDataAquired = false;
            Step5TableDataNeeded = true;

            StatusMessage = "Select a valid Civil 3D Surface to start";
            // With no surfaces, step 1 is switched off and the status says why; the later steps
            // are already off from the lines above.
            TinSurfaces = C3Dobjects.GetSurfaces(false);
            if (TinSurfaces.Count < 1)
            {
                StatusMessage = "No Valid Surfaces found in this drawing";
                Step1Enabled = false;
            }
            // New empty collections, so levels and results from an earlier run cannot reach the
            // next one. PlaceResultsAsTable on this state writes only the title and header rows.
            StorageIntervals = new List<double>();
            StorageCalcs = new ObservableCollection<StorageCalc>();
        }

        #region Step1: Pick Basin Surface

        /// <summary>
        /// C3D Commands, prompts user to pick a surface from the drawing and returns its object ID
        /// </summary>
        public RelayCommand PickBasinSurfaceCommand => new RelayCommand(PickBasinSurfaceFromModel);

        /// <summary>
        /// Only a TinSurface result continues; any other result, including none, goes to the else
        /// branch. Only AutoCAD runtime exceptions are caught, and they are shown in both the
        /// status and the step 1 text.
        /// </summary>
        internal void PickBasinSurfaceFromModel()
        {
            try
            {
                var selObjId = C3Dprompts.PickSurface("PICKDEFAULT", false);
                if (selObjId is TinSurface pickedSurface)
                {
                    //clear the polyline if a different surface was picked
                    if (BasinSurface != null)
                    {
                        if (BasinSurface.ObjectId != pickedSurface.ObjectId)
                        {
                            BasinPolyline = null;
                        }
                    }

                    // RefreshPalette sets BasinSurface and BasinPolyline to null, so the picked
                    // surface is assigned after it. In the reverse order the pick would be lost.
                    RefreshPalette(); //refresh palette fresh for new interactions
                    BasinSurface = pickedSurface;
                    StatusMessage = "Basin surface Valid: " + pickedSurface.Name;
                    Step1Text = "Selected Surface = " + pickedSurface.Name;
                    Step2Enabled = true;
                    Step2Text = "Select Basin Polyline";
                    Step3Enabled = false;
                    Step3Text = "Type Storage Interval";
                    Step4Enabled = false;
                    Step5Enabled = false;
                }
                else
                {
                    // Step2Enabled is not changed here, so a surface chosen on an earlier pick
                    // keeps step 2 available while steps 3 to 5 are switched off.
                    StatusMessage = "No Basin Surface Selected";
                    Step1Text = "No Surface Selected... Try again";
                    Step2Text = "Select Basin Polyline";
                    Step3Enabled = false;
                    Step3Text = "Type Storage Interval";
                    Step4Enabled = false;
                    Step5Enabled = false;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                StatusMessage = "Error: " + e.Message;
                Step1Text = "Error: " + e.Message;
                Step2Text = "Select Basin Polyline";
                Step3Enabled = false;
                Step3Text = "Type Storage Interval";
                Step4Enabled = false;
                Step5Enabled = false;
            }
        }
        #endregion

        #region Step2: Get Basin Polyline

        /// <summary>
        /// Prompts user to select basin polyline in model
        /// </summary>
        public RelayCommand GetBasinPolylineCommand => new RelayCommand(GetBasinPolyline);

        /// <summary>
        /// BasinElevation is set before GetBasinMinMaxElevations runs, because that call sets the
        /// recommended interval, whose validation calls CalculateRanges, and CalculateRanges reads
        /// BasinElevation. Example: a polyline at 100.0004 gives BasinElevation 100.0.
        /// </summary>
        internal void GetBasinPolyline()
        {
            try
            {
                BasinPolyline = C3Dprompts.PromptPolyline("Select a closed polyline that surrounds the basin");
                // No polyline was returned, so steps 3 to 5 are switched off. The status and step
                // 2 text report this.
                if (BasinPolyline == null)
                {
                    StatusMessage = "No Valid Polyline Selected";
                    Step2Text = "No Valid Polyline Selected";
                    Step3Enabled = false;
                    Step4Enabled = false;
                    Step5Enabled = false;
                }
                else
                {
                    BasinElevation = Math.Round(BasinPolyline.Elevation,3);
                    //get the min and max elevations from the surface
                    if (GetBasinMinMaxElevations())
                    {
                        StatusMessage = "Basin Polyline Valid. Elevation = " + Math.Round(BasinPolyline.Elevation, 3).ToString();
                        Step2Text = "Polyline is Valid EL = " + BasinPolyline.Elevation.ToString() + " Min Basin EL = " + BasinMinElevation.ToString();
                        Step3Enabled = true;

                        // Recomputes the levels with the interval just set through validation.
                        // CalculateRanges enables step 4 only when the depth below the polyline
                        // allows at least one interval.
                        CalculateRanges();
                    }
                    else
                    {
                        // StatusMessage keeps the specific reason written by
                        // GetBasinMinMaxElevations; only the step text and flags change here.
                        Step2Text = "Basin Polyline elevation is invalid, please modify it and select it again";
                        Step3Enabled = false;
                        Step4Enabled = false;
                        Step5Enabled = false;
                    }
                    
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                StatusMessage = "Error: " + e.Message;
                Step2Text = "Error: " + e.Message;
                Step3Enabled = false;
                Step4Enabled = false;
                Step5Enabled = false;
            }
        }

        /// <summary>
        /// Get min and max elevations from selected basin surface and polyline
        /// </summary>
        internal bool GetBasinMinMaxElevations()
        {
            // Both a polyline and a surface are required. Each missing one returns false with its
            // own status message.
            if(BasinPolyline == null)
            {
                StatusMessage = "No Basin Polyline Selected";
                return false;
            }

            if(BasinSurface == null)
            {
                StatusMessage = "No Basin Surface Selected";
                return false;
            }

            // Item1 is used as the minimum and Item2 as the maximum surface elevation inside the
            // polyline.
            var minmaxelev = C3Dcalc.GetSurfaceMinMaxElevationsInPolyline(BasinSurface, BasinPolyline);
            // A spread under 0.01 is rejected. For example, a minimum of 98.700 and a maximum of
            // 98.705 differ by 0.005, and the user is asked for a polyline lying fully on the
            // surface.
            if(minmaxelev.Item2 - minmaxelev.Item1 < 0.01)
            {
                StatusMessage = "Pick a different polyline that is completely on the surface, it can not hang off or be on the edge of the surface";
                return false;
            }
            else if (minmaxelev != null)
            {
                // Values are rounded to three decimals before CalculateRecommendedInterval uses
                // them. That call sets the suggested interval and, through validation, the levels.
                BasinMinElevation = Math.Round(minmaxelev.Item1, 3);
                BasinMaxElevation = Math.Round(minmaxelev.Item2, 3);

                CalculateRecommendedInterval();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the decimal entry to double through its string form and accepts it only if it
        /// is positive and at least StorageIntervalMax. Example: a spread of 10 gives
        /// StorageIntervalMax ≈ 0.0503, so 0.05 is rejected and 0.1 is accepted, copied into
        /// StorageInterval and expanded into levels. Any rejection switches steps 4 and 5 off.
        /// </summary>
        internal void ValidateStorageIntervalText()
        {
            try
            {
                if(double.TryParse(StorageIntervalDecimal.ToString(), out double result))
                {
                    if(result >= StorageIntervalMax && result > 0)
                    {
                        Step4Enabled = true;
                        Step5Enabled = false;
                        Step3Text = "Storage Interval Valid";
                        StorageInterval = result;
                        CalculateRanges();
                    }
                    else
                    {
                        Step4Enabled = false;
                        Step5Enabled = false;
                        Step3Text = "Storage Interval out of range";
                    }
                }
                else
                {
                    Step4Enabled = false;
                    Step5Enabled = false;
                    Step3Text = "Invalid Storage Interval";
                }
            }
            catch(Autodesk.AutoCAD.Runtime.Exception e)
            {
                Step4Enabled = false;
                Step5Enabled = false;
                Step3Text = "Error: " + e.Message;
            }
        }

        #endregion

        #region Step4: Generate Stage Storage
        /// <summary>
        /// Generate three Civil surfaces to calculate Stage Storage Volumes
        /// </summary>
        public RelayCommand GenerateStageStorageCommand => new RelayCommand(GenerateStageStorage);

        //we need to create a Tin Surface from the Basin Polyline that is the water level
        //we need to create a volume surface using the Surface Style with Analysis style that has ranges already saved called "CeeThreeDeeElevationMetric" and "CeeThreeDeeElevationImperial"
        internal void GenerateStageStorage()
        {
            // Get the current document and database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The water surface must exist before the volume surface, which compares the basin
            // surface against it. Each failure returns early with a status message before the step
            // 5 flags are touched.
            try
            {
                // The list is empty when CalculateRanges found too little depth below the
                // polyline, or when no levels have been built yet.
                if (StorageIntervals.Count < 1)
                {
                    StatusMessage = "Not enough Storage Intervals to Calculate Stage Storage";
                    return;
                }

                // For example, "SSname_waterlevel" becomes "SSname_waterlevel_1" when a surface of
                // that name is found.
                string nametocheck = CheckSurfaceName(StageStorageName + "_waterlevel");



                BasinWaterSurface = CreateWaterSurfaceTin(nametocheck, BasinPolyline.ObjectId);
                if (BasinWaterSurface.IsNull)
                {
                    StatusMessage = "Failed to create water level surface";
                    return;
                }


                // The unit choice decides which of two named styles is looked up. The id found is
                // used as the volume surface's style.
                ObjectId surfaceStyleId = GetSurfaceElevationTableStyle(UseImperial);

                string volumenametocheck = CheckSurfaceName(StageStorageName);
                // The style id can be ObjectId.Null if the style drawing could not be imported;
                // creation is still tried with it, and a failure stops this step.
                BasinVolumeSurface = CreateVolumeSurface(volumenametocheck, BasinSurface.ObjectId, BasinWaterSurface, surfaceStyleId, StorageIntervals, BasinElevation);
                // A Null id means CreateVolumeSurface caught an exception; its message has already
                // gone to the command line.
                if (BasinVolumeSurface.IsNull)
                {
                    StatusMessage = "Failed to create volume surface";
                    return;
                }
                
                
                //add the surface elevation legend table far away from the drawing
                doc.SendStringToExecute("_AECCADDSURFACELEGENDTABLE l e d -100000,-100000 ", true, false, false);


                // SendStringToExecute only queues the command, which runs after this method
                // returns. For that reason the legend table is read in a separate step rather than
                // here.
                StatusMessage = "Stage Storage Generated. Press horrible 'Get Table Data' button to get results";

                // Step 5 becomes available, and the flag pair is set back to "data needed" so
                // results from a previous run are marked as stale.
                Step5Enabled = true;
                Step5TableDataNeeded = true;
                Step5TableDataAquired = false;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // Only AutoCAD runtime exceptions are reported here; other exception types are not
                // caught by this method.
                StatusMessage = "Error Generating Stage Storage: " + e.Message;
            }
        }
        #endregion

        #region Step5: Place Results As Table

        /// <summary>
        /// Places the generated stage storage results in a neat Autocad table
        /// </summary>
        public RelayCommand PlaceResultsAsTableCommand => new RelayCommand(PlaceResultsAsTable);

        /// <summary>
        /// Asks for an insertion point, then builds a table in the current space from StorageCalcs.
        /// Row 0 holds the title, row 1 the headers, and one row per result follows. Declining the
        /// point prompt releases the lock and adds nothing.
        /// </summary>
        public void PlaceResultsAsTable()
        {
            // Lock the document to prevent data modifications
            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            Document doc = Application.DocumentManager.MdiActiveDocument;

            //initialize parameters for drawing table
            double rowHeight = 3;
            double columnWidth = 15;
            double fontSize = 1.4;

            // Check if the document is valid
            if (doc == null) return;

            // Get the current database
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Prompt the user to pick a point for the table
            PromptPointResult res = ed.GetPoint("\nEnter table insertion point");
            if (res.Status != PromptStatus.OK)
            {
                docLock.Dispose();
                return;
            }

            // Start a transaction to add the table
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                Table table = new Table();
                table.TableStyle = db.Tablestyle;
                table.SetRowHeight(rowHeight);
                table.SetColumnWidth(columnWidth);
                table.Position = res.Value;
                // Inserting one row at index 1 gives the title row and a header row. Data rows are
                // then appended by inserting at Rows.Count.
                table.InsertRows(1, rowHeight, 1);
                table.InsertColumns(0, columnWidth, 4);//make 4 columns

                Cell cell = table.Cells[0, 0];
                cell.Value = "STAGE STORAGE - " + StageStorageName;
                cell.Alignment = CellAlignment.MiddleCenter;
                cell.TextHeight = fontSize;

                // Only the unit labels switch with useImperial; the values are written as read
                // from the legend, without conversion.
                string areastring;
                string volumestring;
                if (useImperial)
                {
                    areastring = "ft\u00B2";
                    volumestring = "ft\u00B3";
                }
                else
                {
                    areastring = "m\u00B2";
                    volumestring = "m\u00B3";
                }

                // Header cells fill columns 0 through 4, in the same order as the data cells
                // written in the loop below.
                Cell cell1 = table.Cells[1, 0];
                cell1.Value = "ELEVATION";
                cell1.Alignment = CellAlignment.MiddleCenter;
                cell1.TextHeight = fontSize;

                Cell cell2 = table.Cells[1, 1];
                cell2.Value = "DEPTH RANGE";
                cell2.Alignment = CellAlignment.MiddleCenter;
                cell2.TextHeight = fontSize;

                Cell cell3 = table.Cells[1, 2];
                cell3.Value = "AREA " + areastring;
                cell3.Alignment = CellAlignment.MiddleCenter;
                cell3.TextHeight = fontSize;

                Cell cell4 = table.Cells[1, 3];
                cell4.Value = "INC. VOL " + volumestring;
                cell4.Alignment = CellAlignment.MiddleCenter;
                cell4.TextHeight = fontSize;

                Cell cell5 = table.Cells[1, 4];
                cell5.Value = "CUM. VOL " + volumestring;
                cell5.Alignment = CellAlignment.MiddleCenter;
                cell5.TextHeight = fontSize;

                foreach (StorageCalc calc in storageCalcs)
                {
                    // Each result appends a row at the end, and rownumber points at that new last
                    // row.
                    table.InsertRows(table.Rows.Count, rowHeight, 1);

                    //write the elevation
                    int rownumber = table.Rows.Count - 1;
                    Cell c1 = table.Cells[rownumber, 0];
                    // ToString writes the full double value with no rounding applied.
                    c1.Value = calc.ElevationRangeTop.ToString();
                    c1.Alignment = CellAlignment.MiddleCenter;
                    c1.TextHeight = fontSize;
                    //write the depth range
                    Cell c2 = table.Cells[rownumber, 1];
                    c2.Value = calc.DepthRangeTop.ToString() + " - " + calc.DepthRangeBottom.ToString();
                    c2.Alignment = CellAlignment.MiddleCenter;
                    c2.TextHeight = fontSize;
                    //write the Area
                    Cell c3 = table.Cells[rownumber, 2];
                    // The AREA column shows CalcAreaCumulative, the running sum of legend areas
                    // built in reading order before the rows were sorted.
                    c3.Value = calc.CalcAreaCumulative.ToString();
                    c3.Alignment = CellAlignment.MiddleCenter;
                    c3.TextHeight = fontSize;
                    //write the Incremental Volume
                    Cell c4 = table.Cells[rownumber, 3];
                    c4.Value = calc.CalcVolume.ToString();
                    c4.Alignment = CellAlignment.MiddleCenter;
                    c4.TextHeight = fontSize;
                    //write the Cumulative Volume
                    Cell c5 = table.Cells[rownumber, 4];
                    c5.Value = calc.CalcVolumeCumulative.ToString();
                    c5.Alignment = CellAlignment.MiddleCenter;
                    c5.TextHeight = fontSize;
                }

                // The table goes into whichever space is current, opened for write.
                // AddNewlyCreatedDBObject registers it with the transaction so the commit keeps
                // it.
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(table);
                trans.AddNewlyCreatedDBObject(table, true);
                trans.Commit();
            }

            // Dispose of the document lock
            docLock.Dispose();
        }

        #endregion

        #region Step5: Get Table Data

        /// <summary>
        /// Gets the results from the Surface Elevation Table Explode and displays it 
        /// </summary>
        public RelayCommand GetTableDataCommand => new RelayCommand(GetElevationTableData);

        /// <summary>
        /// Reads the legend table queued by step 4, turns its text into StorageCalc rows and
        /// removes the temporary objects. Status and flags move to the success state only after the
        /// transaction ends with readSucceeded set.
        /// </summary>
        public void GetElevationTableData()
        {
            // Get the current document and database
            Document doc = Application.DocumentManager.MdiActiveDocument;

            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument(); 

            Database db = doc.Database;
            var ids = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.GetLegendTableIds();
            int count = ids.Count - 1;
            // The last id in the legend table list is taken to be the one added by the legend
            // command in step 4. If the drawing has no legend tables, count is -1 and the method
            // stops before indexing.
            if (count < 0)
            {
                StatusMessage = "No Elevation Legend Table found. Generate Stage Storage first";
                docLock.Dispose();
                return;
            }
            ObjectId eltableId = (ObjectId)ids[count];
            List<StorageCalc> results = new List<StorageCalc>();
            bool readSucceeded = false;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTableRecord btr1 = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    DBObjectCollection exploded1 = new DBObjectCollection();
                    LegendTable lt = trans.GetObject(eltableId, OpenMode.ForWrite) as LegendTable;
                    // Exploding the legend gives a block reference in memory, and exploding that
                    // gives its text entities. Neither set is added to the database; the legend
                    // itself is erased further down.
                    lt.Explode(exploded1);


                    DBObjectCollection exploded2 = new DBObjectCollection();
                    BlockReference br = (BlockReference)exploded1[0];
                    br.Explode(exploded2);
                    // The order of mTexts follows the explode order, and the fixed indices below
                    // depend on that order.
                    List<MText> mTexts = exploded2.OfType<Entity>().Where(t => t is MText).Select(t => t as MText).ToList();
                    double cumulativeVol = 0;
                    double cumulativeArea = 0;

                    // Takes five columns of results plus one title and five header texts. Example:
                    // 36 MText items give (36 - 1 - 5) / 5 = 6 result rows. Integer division drops
                    // any leftover items, so a legend laid out differently gives wrong indices or
                    // an out-of-range exception, which is reported as an error.
                    int cntr = (mTexts.Count - 1 -5) / 5;//number of result rows in the legend


                    // Each row reads four texts at fixed offsets, moving from the last row back
                    // toward the first as i rises. With cntr 6 and i 0 the indices are 14 (depth
                    // top), 21 (depth bottom), 28 (area) and 35 (volume); with i 5 they are 9, 16,
                    // 23 and 30.
                    for(int i = 0; i < cntr;i++)
                    {
                        double elevationTop = BasinElevation - Convert.ToDouble(mTexts[cntr + 2 + (cntr - i)].Text);//swithc the elevation and depth ranges
                        double elevationBot = BasinElevation - Convert.ToDouble(mTexts[(cntr * 2) + 3 + (cntr - i)].Text);
                        double depthTop = Convert.ToDouble(mTexts[cntr + 2 + (cntr - i)].Text);
                        double depthBot = Convert.ToDouble(mTexts[(cntr * 2) + 3 + (cntr - i)].Text);
                        double area = Convert.ToDouble(mTexts[(cntr * 3) + 4 + (cntr - i)].Text);//this is actually area anyway
                        // Running totals follow reading order, from the highest index down, and
                        // are fixed before the sort.
                        cumulativeArea += area;
                        double volume = Convert.ToDouble(mTexts[(cntr * 4) + 5 + (cntr - i)].Text);
                        cumulativeVol += volume;
                        StorageCalc restemp = new StorageCalc(elevationTop, elevationBot, depthTop, depthBot, area, cumulativeArea, volume, cumulativeVol);
                        results.Add(restemp);
                    }

                    //sort results from lowest to highest depth
                    results.Sort((x, y) => x.DepthRangeTop.CompareTo(y.DepthRangeTop));
                    // The ascending sort by DepthRangeTop puts the shallowest band first.
                    // Replacing the whole collection raises a single change notice for the new
                    // list.
                    StorageCalcs = new ObservableCollection<StorageCalc>(results);

                    #region clean up generated surfaces

                    // The legend table is erased whether or not the surfaces are kept.
                    lt.Erase(); //delete the elevation range table


                    if (!KeepGeneratedSurfaces)
                    {
                        // Uses the ids saved in step 4, and both generated surfaces are erased
                        // together.
                        Entity waterSurface = (Entity)trans.GetObject(basinWaterSurface, OpenMode.ForWrite);
                        waterSurface.Erase();

                        Entity volumeSurface = (Entity)trans.GetObject(basinVolumeSurface, OpenMode.ForWrite);
                        volumeSurface.Erase();
                    }
                    #endregion
                    readSucceeded = true;
                }
                catch (System.Exception e)
                {
                    StatusMessage = "Error Getting Elevation Data: " + e.Message;
                }
                // Commit also runs after an error. The erases come after the parse, so a parse
                // failure leaves the legend and both surfaces in the drawing.
                trans.Commit();
            }

            // Dispose of the document lock
            docLock.Dispose();
            // These lines run only when the read succeeded, so an error message is kept.
            if (!readSucceeded) return;
            StatusMessage = "Place table or copy results to clipboard for excel. Select another polyline to generate another stage storage.";
            Step5TableDataNeeded = false;
            Step5TableDataAquired = true;
        }
        #endregion
        #region Helper methods

        /// <summary>
        /// Suggests about 100 intervals over the surface spread, never less than 0.1.
        /// StorageIntervalMax is set first so that the validation triggered by
        /// StorageIntervalDecimal compares against the new minimum. Example: a spread of 42 gives
        /// 0.42, rounded to 0.4, with StorageIntervalMax 42/199 ≈ 0.211 and a message of about 105.
        /// A spread of 3 gives 0.03, so 0.1 is used and the message says about 30.
        /// </summary>
        internal void CalculateRecommendedInterval()
        {
            // The spread here runs from surface minimum to surface maximum, not from the minimum
            // up to BasinElevation as in CalculateRanges. The count in the message can therefore
            // differ from the final number of levels.
            double spread = BasinMaxElevation - BasinMinElevation;
            StorageIntervalMax = spread/199;//200 is max amount of ranges, must allow for roundoff error
            double acceptableValue = 0.1; //10-cm
            if (spread / 100 < acceptableValue)
            {
                StorageIntervalDecimal = (decimal)0.1; //0.1 meters or whatever
                StatusMessage = "Stage Storage will contain ~ " + Math.Round(spread / (double)StorageIntervalDecimal).ToString() + ". Press Generate Stage Storage to Calculate";
            }
            else
            {
                //round to one decimal place
                StorageIntervalDecimal = (decimal)Math.Round(spread / 100,1);
                StatusMessage = "Stage Storage will contain ~ " + Math.Round(spread / (double)StorageIntervalDecimal).ToString() + ". Press Generate Stage Storage to Calculate";
            }
        }

        /// <summary>
        /// Runs when a valid storage interval is chosen to find all ranges for the storage
        /// </summary>
        internal void CalculateRanges()
        {
            //reset the generate button
            Step4Enabled = false;

            // The list is replaced so no stale levels remain. Step 4 was switched off just above
            // and is switched back on only when levels are built.
            StorageIntervals = new List<double>();

            //find the total amount of elevation differences
            double spread = BasinElevation - BasinMinElevation;

            // Number of intervals needed to cover the depth below the polyline, rounded up.
            double divisions = Math.Ceiling(spread / StorageInterval);

            //limit divisions to 200 for safety
            if(divisions > 199)
            {
                // Example: a spread of 30 with an interval of 0.1 gives 300 divisions, so the
                // interval becomes 30/199 ≈ 0.1508. Only StorageInterval changes;
                // StorageIntervalDecimal keeps the typed value.
                StorageInterval = spread / 199;
            }

            // A polyline less than one interval above the surface minimum, or below it, yields no
            // levels and leaves step 4 off.
            if (spread < StorageInterval)
            {
                StatusMessage = "Not Enough Elevation Difference to Generate Ranges";
                Step3Text = "Not Enough Elevation Difference to Generate Ranges";
            }
            else
            {
                // Example: BasinElevation 100, minimum 98.7 and interval 0.5 give 100, 99.5 and
                // 99.0. The next step, 98.5, is clamped to 98.7 and added, and the extra
                // subtraction ends the loop. That makes four levels and three bands.
                double previous = BasinElevation;

                StorageIntervals.Add(previous);

                // A step that lands exactly on the minimum is added once, and the loop then stops
                // because previous is no longer above the minimum.
                while (previous > BasinMinElevation)
                {
                    previous -= StorageInterval;
                    if (previous < BasinMinElevation)
                    {
                        previous = BasinMinElevation;
                        StorageIntervals.Add(previous);
                        previous -= StorageInterval;
                        continue;
                    }
                    else
                    {
                        StorageIntervals.Add(previous);
                    }
                }
                // The count shown is the number of levels, which is one more than the number of
                // bands.
                Step3Text = StorageIntervals.Count.ToString() + " Total ranges will be calculated";
                Step4Enabled = true;
            }
        }
        /// <summary>
        /// Create Surface For the Basin Water Level from the Basin Polyline
        /// </summary>
        /// <param name="surfacename"></param>
        /// <param name="basinpoly"></param>
        public ObjectId CreateWaterSurfaceTin(string surfacename, ObjectId basinpoly)
        {
            // Creates a TIN named surfacename and gives it the polyline as both a standard
            // breakline and an outer boundary, so its data and extent come only from that
            // polyline. Errors go to the command line, and the transaction is committed either
            // way. The id stays Null if TinSurface.Create itself did not return.
            ObjectId newsurfaceId = new ObjectId();

            ObjectId[] ids = new ObjectId[] { basinpoly };

            // Get the current document and editor
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // The palette runs outside a command, so the document is locked before the database is
            // modified.
            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();

            using (var tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                CivilDocument civilDoc = CivilApplication.ActiveDocument;
                try
                {
                    // Get the current database
                    Database database = Application.DocumentManager.MdiActiveDocument.Database;
                    // Uses the first surface style in the drawing; no particular style is looked
                    // for by name.
                    ObjectId styleId = civilDoc.Styles.SurfaceStyles[0];
                    newsurfaceId = TinSurface.Create(surfacename, styleId);
                    var surface = tr.GetObject(newsurfaceId, OpenMode.ForWrite) as TinSurface;
                    surface.BreaklinesDefinition.AddStandardBreaklines(new ObjectIdCollection(ids), 10, 5, 5, 0.0);
                    surface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(ids), (double)10, SurfaceBoundaryType.Outer, true);
                }
                catch (System.Exception error)
                {
                    ed.WriteMessage("Import failed: {0}", error.Message);
                }
                tr.Commit();
                docLock.Dispose();
                return newsurfaceId;
            }
        }

        /// <summary>
        /// Checks if the surface name exists in the drawing and creates a new name that does not exist
        /// </summary>
        /// <param name="surfaceNameToCheck"></param>
        /// <returns></returns>
        private string CheckSurfaceName(string surfaceNameToCheck)
        {
            // Get the current document and editor
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Compares each existing surface's name once, in enumeration order, with the current
            // candidate, and switches to base_1, base_2 and so on after each match. Example:
            // surfaces "SSname" and then "SSname_1" give "SSname_1" and then "SSname_2". On an
            // AutoCAD exception the result is base_1.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            // Get the current database
            Database database = doc.Database;
            string newsurfacename = surfaceNameToCheck;
            int incremental_int = 1;
            Transaction trs = database.TransactionManager.StartTransaction();
            using (trs)
            {
                //check if a duplicate name exists, if so it will make a new name
                try
                {
                    foreach (ObjectId id in civilDoc.GetSurfaceIds())
                    {
                        using (var surface = trs.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface)
                        {
                            if (surface.Name == newsurfacename)
                            {
                                // This loop ends after one pass, because the new candidate never
                                // equals the name of the surface it was compared with.
                                while (surface.Name == newsurfacename)
                                {
                                    //if it already exists, then it will append an _1 to it an recheck it exists
                                    newsurfacename = surfaceNameToCheck + "_" + incremental_int.ToString();
                                    incremental_int++;
                                }
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    //means that there are no objects, create one
                    newsurfacename = surfaceNameToCheck + "_1";//get the first one
                }
            }
            return newsurfacename;
        }

        /// <summary>
        /// Create the tin volume surface needed to calculate the cut fill reports
        /// </summary>
        /// <param name="surfacename"></param>
        /// <param name="basesurfaceID"></param>
        /// <param name="compsurfaceID"></param>
        /// <param name="surfaceStyleId"></param>
        /// <param name="rangeLevels"></param>
        /// <param name="basinLevel"></param>
        public ObjectId CreateVolumeSurface(string surfacename, ObjectId basesurfaceID, ObjectId compsurfaceID, ObjectId surfaceStyleId, List<double> rangeLevels, double basinLevel)
        {
            // Creates a TIN volume surface from the base and comparison surfaces, then replaces
            // its elevation analysis with one band per adjacent pair of levels, written as depths
            // below basinLevel. Example: basinLevel 100 and levels 100, 99.5, 99.0, 98.7 give
            // bands 0–0.5, 0.5–1.0 and 1.0–1.3 with colour indexes 10, 11 and 12. Any exception
            // sets the returned id to Null, and the transaction is still committed.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            Database database = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId volumeId = new ObjectId();
            // Lock the document to prevent data modifications
            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();

            using (var tr = database.TransactionManager.StartTransaction())
            {
                try
                {
                    volumeId = TinVolumeSurface.Create(surfacename, basesurfaceID, compsurfaceID, surfaceStyleId);
                    var volumesurface = tr.GetObject(volumeId, OpenMode.ForWrite) as TinVolumeSurface;
                    //create a bunch of elevation ranges according to stage storage
                    SurfaceAnalysisElevationData[] elevationMap = new SurfaceAnalysisElevationData[(rangeLevels.Count)-1];

                    //each level count is equal to reaches. so [reach1] [reach2] [reach3] [reach4] [reach5]
                    //          |           |           |           |           |
                    //       level0      level1      level2      level3      level4          level5
                    for(int i = 0; i < rangeLevels.Count-1;i++)
                    {

                        double elevTop = basinLevel - rangeLevels[i];
                        double elevBot = basinLevel - rangeLevels[i + 1];
                        Color elevColor = Color.FromColorIndex(ColorMethod.ByLayer, (short)(i + 10));
                        elevationMap[i] = new SurfaceAnalysisElevationData(elevTop, elevBot, elevColor);
                    }
                    volumesurface.Analysis.SetElevationData(elevationMap);
                }
                catch (System.Exception error)
                {
                    volumeId = ObjectId.Null;
                    editor.WriteMessage("Import failed: {0}", error.Message);
                }
                tr.Commit();
                docLock.Dispose();
                return volumeId;
            }
        }
        /// <summary>
        /// Check if the elevation surface style already exists
        /// </summary>
        /// <returns></returns>
        public ObjectId CheckSurfaceStyleExists(bool useImperial = false)
        {
            // Get the current document and database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Scans every surface style and returns the id whose name matches the unit choice; if
            // several match, the last one scanned wins. Returns ObjectId.Null when none match or
            // an AutoCAD exception occurs.
            Database database = doc.Database;
            ObjectId surfaceStyleId = ObjectId.Null;
            List<ObjectId> surfaceStyles = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.SurfaceStyles.ToList();
            // Running a transaction to read objects
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                try
                {
                    foreach (ObjectId styleid in surfaceStyles)
                    {
                        SurfaceStyle surfaceStyle = transaction.GetObject(styleid, OpenMode.ForRead) as SurfaceStyle;
                        if (useImperial)
                        {
                            if (surfaceStyle.Name == "CeeThreeDeeElevationImperial")
                            {
                                surfaceStyleId = surfaceStyle.ObjectId;
                            }
                        }
                        else
                        {

                            if (surfaceStyle.Name == "CeeThreeDeeElevationMetric")
                            {
                                surfaceStyleId = surfaceStyle.ObjectId;
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    surfaceStyleId = ObjectId.Null;
                }
                transaction.Commit();
            }
            return surfaceStyleId;
        }

        /// <summary>
        /// Returns the surface style found by CheckSurfaceStyleExists, importing styles first when
        /// it is missing. The styles drawing is read from a Resources folder beside the executing
        /// assembly. All its surface styles and surface elevation table styles are exported into
        /// the working database, and UseDestinationStyle keeps any style of the same name already
        /// there. The check is then repeated, so a failed import returns ObjectId.Null.
        /// </summary>
        public ObjectId GetSurfaceElevationTableStyle(bool useImperial = false)
        {
            string filepath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources", "StageStorageTableStyles.dwg");
            //Access the document
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database active = doc.Database;
            Editor ed = doc.Editor;
            Database dbWst = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            ObjectId eltableStyle = ObjectId.Null;
            IList names = new ArrayList();
            List<ObjectId> eltableStyles = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList();

            eltableStyle = CheckSurfaceStyleExists(useImperial);
            if (eltableStyle == ObjectId.Null)
            {
                // Import the styles using a transaction
                using (Transaction trans = dbWst.TransactionManager.StartTransaction())
                {
                    // read in the styles drawing
                    Database destDb = new Database(false, true);
                    // The database was created empty with no document attached. This using
                    // disposes it after the export.
                    using (destDb)
                    {
                        // Reading the file is outside the inner try, so a failure here passes up
                        // to the caller.
                        destDb.ReadDwgFile(filepath, FileOpenMode.OpenForReadAndAllShare, false, null);
                        CivilDocument civildoc = CivilDocument.GetCivilDocument(destDb);
                        ObjectIdCollection ids = new ObjectIdCollection();
                        try
                        {
                            List<ObjectId> styleids = civildoc.Styles.SurfaceStyles.ToList();
                            foreach (ObjectId id in styleids)
                            {
                                ids.Add(id);
                            }
                            List<ObjectId> tableSurfaceStyleIds = civildoc.Styles.TableStyles.SurfaceElevationTableStyles.ToList();
                            foreach (ObjectId id in tableSurfaceStyleIds)
                            {
                                ids.Add(id);
                            }
                            StyleBase.ExportTo(ids, dbWst, StyleConflictResolverType.UseDestinationStyle);
                            // Commit runs only when the export succeeds; otherwise the transaction
                            // is disposed without being committed.
                            trans.Commit();
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception e)
                        {
                            ed.WriteMessage(System.Environment.NewLine + "ERROR reading styles" + e);
                        }
                    }
                }
                eltableStyle = CheckSurfaceStyleExists(useImperial);
                return eltableStyle;
            }
            else
            {
                return eltableStyle;
            }
        }

        /// <summary>
        /// The explicit interface implementation forwards to the base class Dispose.
        /// </summary>
        void IDisposable.Dispose() => base.Dispose();

        #endregion
    }

    /// <summary>
    /// One stage–storage band as read from the legend. GetElevationTableData fills all eight values
    /// by position through the constructor, whose parameters default to zero.
    /// </summary>
    public class StorageCalc
    {
        public StorageCalc(double elevtop = 0, double elevbot = 0, double depthtop = 0, double depthbot = 0, double calcarea = 0, double calcareacumulative = 0, double calcvolume = 0, double calcvolumecumulative = 0)
        {
            ElevationRangeTop = elevtop;
            ElevationRangeBottom = elevbot;
            DepthRangeTop = depthtop;
            DepthRangeBottom = depthbot;
            CalcArea = calcarea;
            CalcAreaCumulative = calcareacumulative;
            CalcVolume = calcvolume;
            CalcVolumeCumulative = calcvolumecumulative;
        }



        /// <summary>
        /// The top elevation range for the storage area
        /// </summary>
        public double ElevationRangeTop { get; set; } = 0;
        /// <summary>
        /// The bottom elevation range for the storage area
        /// </summary>
        public double ElevationRangeBottom { get; set; } = 0;
        /// <summary>
        /// The top distance from the basin level
        /// </summary>
        public double DepthRangeTop { get; set; } = 0;
        /// <summary>
        /// The Bottom distance from the basin level
        /// </summary>
        public double DepthRangeBottom { get; set; } = 0;
        /// <summary>
        /// The surface area of the bottom of the elevation range
        /// </summary>
        public double CalcArea { get; set; } = 0;
        /// <summary>
        /// The cumulative surface area for this section
        /// </summary>
        public double CalcAreaCumulative { get; set; } = 0;
        /// <summary>
        /// The Incremental Storage Volume for this section
        /// </summary>
        public double CalcVolume { get; set; } = 0;
        /// <summary>
        /// The Cumulative Storage Volume for this section
        /// </summary>
        public double CalcVolumeCumulative { get; set; } = 0;

    }
}
