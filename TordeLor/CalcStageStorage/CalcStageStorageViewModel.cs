/*
 * Drives a step-by-step palette that builds a stage-storage table for a basin in Civil 3D. The
 * user picks a TIN surface and then a closed polyline. The polyline's elevation becomes the top
 * water level, the surface's lowest point inside it becomes the bottom, and a list of levels is
 * split between them at a chosen interval. Generating creates a water-level TIN from the polyline
 * and a TIN volume surface against the ground, gives the volume surface one elevation-analysis
 * band per pair of levels, and queues a legend-table command. A later step explodes that legend
 * table, reads its text into StorageCalc rows and can place them as an AutoCAD table, while step
 * flags gate each stage on the state the earlier stages left in the fields.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using static TelnoNo.C3Dcalc;
using static TelnoNo.C3Dobjects;
using static TelnoNo.C3Dprompts;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace TordeLor.CalcStageStorage
{
    /// <summary>
    /// Fields hold the whole workflow state between palette clicks, and every public property
    /// raises a change notification on set, so the bound palette follows each step as the methods
    /// below change it.
    /// </summary>
    public class CalcStageStorageViewModel : PaletteViewModel, IDisposable
    {
        private string stageStorageName = "SSname";
        private Polyline basinPolyline = null;
        private double basinElevation = 0;
        private TinSurface basinSurface = null;
        /// <summary>
        /// Ids of the two surfaces made by GenerateStageStorage (this one and the next).
        /// GetElevationTableData erases them through these backing fields when
        /// KeepGeneratedSurfaces is false, so they must still point at the surfaces of the current
        /// run.
        /// </summary>
        private ObjectId basinVolumeSurface = ObjectId.Null;
        private ObjectId basinWaterSurface = ObjectId.Null;
        private double basinMinElevation = 0;
        private double basinMaxElevation = 0;
        /// <summary>
        /// The interval as typed in the palette. Its property setter validates it and, if accepted,
        /// copies it into storageInterval, which is the value CalculateRanges actually steps by.
        /// </summary>
        private decimal storageIntervalDecimal = 0;
        private double storageInterval = 0;
        /// <summary>
        /// Smallest interval accepted by ValidateStorageIntervalText, set by
        /// CalculateRecommendedInterval to one 199th of the surface's height range inside the
        /// polyline.
        /// </summary>
        private double storageIntervalMax = 0;
        private bool useImperial = false;
        /// <summary>
        /// Levels from BasinElevation down to BasinMinElevation, top first. CalculateRanges
        /// rebuilds the list, and CreateVolumeSurface turns each adjacent pair into one analysis
        /// band.
        /// </summary>
        private List<double> storageIntervals;
        /// <summary>
        /// Rows read back from the legend table and sorted by top depth. PlaceResultsAsTable writes
        /// one table row per entry.
        /// </summary>
        private ObservableCollection<StorageCalc> storageCalcs;
        private List<SurfaceStatic> tinSurfaces;
        private Point3d storageTableInsertionPoint = Point3d.Origin;
        private string statusMessage;

        /// <summary>
        /// Step flags and texts bound to the palette. Each stage enables the next stage and
        /// switches later ones off whenever an earlier input changes or fails.
        /// </summary>
        private bool step1enabled = true;
        private string step1text = "Select Basin Surface";
        private bool step2enabled = false;
        private string step2text = "Select Basin Polyline";
        private bool step3enabled = false;
        private string step3text = "Type Storage Intervals";
        private bool step4enabled = false;
        private bool step5enabled = false;
        /// <summary>
        /// These two flags are set opposite to each other: GetElevationTableData flips them after a
        /// successful read, and GenerateStageStorage and RefreshPalette set them back.
        /// </summary>
        private bool step5tableDataNeeded = true;
        private bool step5tableDataAquired = false;

        private bool keepGeneratedSurfaces = false;

        public CalcStageStorageViewModel()
        {
        }

        public Polyline BasinPolyline { get => basinPolyline; set { basinPolyline = value; OnPropertyChanged(); } }
        public double BasinElevation { get => basinElevation; set { basinElevation = value; OnPropertyChanged(); } }
        public TinSurface BasinSurface { get => basinSurface; set { basinSurface = value; OnPropertyChanged(); } }
        public ObjectId BasinVolumeSurface { get => basinVolumeSurface; set { basinVolumeSurface = value; OnPropertyChanged(); } }
        public ObjectId BasinWaterSurface { get => basinWaterSurface; set { basinWaterSurface = value; OnPropertyChanged(); } }
        public double BasinMinElevation { get => basinMinElevation; set { basinMinElevation = value; OnPropertyChanged(); } }
        public double BasinMaxElevation { get => basinMaxElevation; set { basinMaxElevation = value; OnPropertyChanged(); } }
        /// <summary>
        /// Setting this runs ValidateStorageIntervalText, which may update StorageInterval,
        /// StorageIntervals and the step flags. Any code that assigns it therefore also
        /// recalculates the ranges.
        /// </summary>
        public decimal StorageIntervalDecimal { get => storageIntervalDecimal; set { storageIntervalDecimal = value; OnPropertyChanged(); ValidateStorageIntervalText(); } }
        public double StorageInterval { get => storageInterval; set { storageInterval = value; OnPropertyChanged(); } }
        public double StorageIntervalMax { get => storageIntervalMax; set { storageIntervalMax = value; OnPropertyChanged(); } }
        public string StageStorageName { get => stageStorageName; set { stageStorageName = value; OnPropertyChanged(); } }
        public bool UseImperial { get => useImperial; set { useImperial = value; OnPropertyChanged(); } }
        public List<double> StorageIntervals { get => storageIntervals; set { storageIntervals = value; OnPropertyChanged(); } }
        public ObservableCollection<StorageCalc> StorageCalcs { get => storageCalcs; set { storageCalcs = value; OnPropertyChanged(); } }
        public List<SurfaceStatic> TinSurfaces { get => tinSurfaces; set { tinSurfaces = value; OnPropertyChanged(); } }
        public Point3d StorageTableInsertionPoint { get => storageTableInsertionPoint; set { storageTableInsertionPoint = value; OnPropertyChanged(); } }
        public string StatusMessage { get => statusMessage; set { statusMessage = value; OnPropertyChanged(); } }
        public bool Step1Enabled { get => step1enabled; set { step1enabled = value; OnPropertyChanged(); } }
        public string Step1Text { get => step1text; set { step1text = value; OnPropertyChanged(); } }
        public bool Step2Enabled { get => step2enabled; set { step2enabled = value; OnPropertyChanged(); } }
        public string Step2Text { get => step2text; set { step2text = value; OnPropertyChanged(); } }
        public bool Step3Enabled { get => step3enabled; set { step3enabled = value; OnPropertyChanged(); } }
        public string Step3Text { get => step3text; set { step3text = value; OnPropertyChanged(); } }
        public bool Step4Enabled { get => step4enabled; set { step4enabled = value; OnPropertyChanged(); } }
        public bool Step5Enabled { get => step5enabled; set { step5enabled = value; OnPropertyChanged(); } }
        public bool Step5TableDataNeeded { get => step5tableDataNeeded; set { step5tableDataNeeded = value; OnPropertyChanged(); } }
        public bool Step5TableDataAquired { get => step5tableDataAquired; set { step5tableDataAquired = value; OnPropertyChanged(); } }
        public bool KeepGeneratedSurfaces { get => keepGeneratedSurfaces; set { keepGeneratedSurfaces = value; OnPropertyChanged(); } }

        # region Methods

        /// <summary>
        /// Resets every input, result and step to the starting state and reloads the drawing's
        /// surfaces. PickBasinSurfaceFromModel also calls it before storing a newly picked surface.
        /// </summary>
        public override void RefreshPalette()
        {
            // reset variables
            this.BasinPolyline = null;
            this.BasinElevation = 0;
            this.BasinSurface = null;
            this.BasinVolumeSurface = ObjectId.Null;
            this.BasinWaterSurface = ObjectId.Null;
            this.BasinMinElevation = 0;
            this.BasinMaxElevation = 0;
            // This assignment triggers validation. A value of 0 fails that validation and disables
            // step 4, and the Step3Text written by the validation is overwritten by the step texts
            // set below.
            this.StorageIntervalDecimal = 0;
            this.StorageInterval = 0;
            this.StorageIntervalMax = 0;
            this.StageStorageName = "SSname";

            // steps instructions, disabling as needed
            this.Step1Enabled = true;
            this.Step1Text = "Select Basin Surface";
            this.Step2Enabled = false;
            this.Step2Text = "Select Basin Polyline";
            this.Step3Enabled = false;
            this.Step3Text = "Type Storage Interval";
            this.Step4Enabled = false;
            this.Step5Enabled = false;

            this.Step5TableDataAquired = false;
            this.Step5TableDataNeeded = true;


            // message for user on what to do
            this.StatusMessage = "Select a valid Civil 3D Surface to start";

            // get all tin surfaces in dwg
            this.TinSurfaces = GetSurfaces();

            // setting up lists and observable collection for later
            // if there are no surfaces, send message and gray out Step1, else Step1 will be returned to enabled via event handler on picking a surface
            if (TinSurfaces.Count < 1)
            {
                // With no surfaces in the drawing, step 1 is disabled because there is nothing to
                // pick.
                StatusMessage = "No Valid Surfaces found in this drawing";
                this.Step1Enabled = false;
            }

            // Fresh empty lists on each refresh drop the levels and results of any earlier run
            // from the palette.
            this.StorageIntervals = new List<double>();
            this.StorageCalcs = new ObservableCollection<StorageCalc>();

            return;
        }

        /// <summary>
        /// Each read of a command property wraps its method in a new RelayCommand instance.
        /// </summary>
        public RelayCommand PickBasinSurfaceCommand => new(PickBasinSurfaceFromModel);
        /// <summary>
        /// Picks a surface in the model. Anything that is not a TIN surface becomes null through
        /// the cast and goes to the "no surface" branch.
        /// </summary>
        internal void PickBasinSurfaceFromModel()
        {
            try
            {
                TinSurface basinSurface = PickSurface() as TinSurface;
                if (basinSurface is not null)
                {
                    //If different surface selected, clear out old polyline selection and start over
                    if (BasinSurface is not null && BasinSurface.ObjectId != basinSurface.ObjectId)
                    {
                        // This comparison has to happen before RefreshPalette runs, because
                        // RefreshPalette sets BasinSurface back to null.
                        this.BasinPolyline = null;
                    }

                    // RefreshPalette clears every field, including the surface and the polyline.
                    // The new surface is therefore stored only after the refresh, since the
                    // reverse order would wipe the pick.
                    this.RefreshPalette();
                    //Set the basin surface variables
                    this.BasinSurface = basinSurface;
                    this.StatusMessage = "Basin surface Valid: " + basinSurface.Name;
                    this.Step1Text = "Selected Surface = " + basinSurface.Name;
                    this.Step2Enabled = true;
                    this.Step2Text = "Select Basin Polyline";
                    this.Step3Enabled = false;
                    this.Step3Text = "Type Storage Interval";
                    this.Step4Enabled = false;
                    this.Step5Enabled = false;
                }
                else
                {
                    // A failed pick leaves BasinSurface and Step2Enabled as they were and switches
                    // off only steps 3 to 5.
                    this.StatusMessage = "No Basin Surface Selected";
                    this.Step1Text = "No Surface Selected... Try again";

                    this.Step2Text = "Select Basin Polyline";
                    this.Step3Enabled = false;
                    this.Step3Text = "Type Storage Interval";
                    this.Step4Enabled = false;
                    this.Step5Enabled = false;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught here; other exception types leave
                // this method.
                StatusMessage = "Error: " + ex.Message;
                this.Step1Text = "Error: " + ex.Message;

                this.Step2Text = "Select Basin Polyline";
                this.Step3Enabled = false;
                this.Step3Text = "Type Storage Interval";
                this.Step4Enabled = false;
                this.Step5Enabled = false;
            }
        }

        public RelayCommand GetBasinPolylineCommand => new(GetBasinPolyline);
        /// <summary>
        /// Prompts for the basin outline, takes its elevation as the water level, then checks the
        /// surface inside it and builds the level list. BasinElevation is set before
        /// GetBasinMinMaxElevations because that call, through the interval setter, can already run
        /// CalculateRanges, which reads BasinElevation.
        /// </summary>
        internal void GetBasinPolyline()
        {
            try
            {
                //Ask user to select polyline
                this.BasinPolyline = PromptPolyline("Select a closed polyline that surrounds the basin");

                if (this.BasinPolyline is null)
                {
                    this.StatusMessage = "No Valid Polyline Selected";
                    this.Step2Text = "No Valid Polyline Selected";
                    this.Step3Enabled = false;
                    this.Step4Enabled = false;
                    this.Step5Enabled = false;
                }
                else    //polyline is valid
                {
                    //set elevation
                    this.BasinElevation = Math.Round(BasinPolyline.Elevation, 3);
                    //Are there valid elevation points trapped in it?
                    if (GetBasinMinMaxElevations())
                    {
                        //yes... finish up enabling next process
                        this.StatusMessage = "Basin Polyline Valid. Elevation = " + Math.Round(this.BasinPolyline.Elevation, 3);
                        // The status line shows the elevation rounded to three places, while this
                        // text shows the raw polyline value.
                        this.Step2Text = "Polyline is Valid EL = " + BasinPolyline.Elevation + " Min Basin EL = " + BasinMinElevation;
                        this.Step3Enabled = true;

                        // Runs the range split again with the current StorageInterval. It may
                        // already have run once through the setter chain when the recommended
                        // interval was accepted.
                        CalculateRanges();
                    }
                    else
                    {
                        this.Step2Text = "Basin Polyline elevation is invalid, please modify it and select it again";
                        this.Step3Enabled = false;
                        this.Step4Enabled = false;
                        this.Step5Enabled = false;
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                this.StatusMessage = "Error: " + ex.Message;
                this.Step2Text = "Error: " + ex.Message;
                this.Step3Enabled = false;
                this.Step4Enabled = false;
                this.Step5Enabled = false;
            }
        }

        /// <summary>
        /// Stores the surface's lowest and highest points inside the polyline and proposes an
        /// interval, returning true, when both inputs exist and the two points differ by at least
        /// 0.01. Any false return leaves the previous min and max in place and sets a status
        /// message only in the first three cases.
        /// </summary>
        internal bool GetBasinMinMaxElevations()
        {
            if (this.BasinPolyline is null)
            {
                this.StatusMessage = "No Basin Polyline Selected";
                return false;
            }
            if (this.BasinSurface is null)
            {
                this.StatusMessage = "No Basin Surface Selected";
                return false;
            }
            // Item1 is used as the minimum and Item2 as the maximum. For example, 97.3 and 101.2
            // give a spread of 3.9, which passes the 0.01 test below.
            var minMaxElevations = GetSurfaceMinMaxElevationsInPolyline(this.BasinSurface, this.BasinPolyline);
            //check to make sure there is at least 0.01 of elevation difference inside the polyline
            if (minMaxElevations.Item2 - minMaxElevations.Item1 < 0.01)
            {
                StatusMessage = "Pick a different polyline that is completely on the surface, it can not hang off or be on the edge of the surface";
                return false;
            }
            if (minMaxElevations != null)
            {
                // Both values are rounded to three decimals, the same precision as BasinElevation.
                this.BasinMinElevation = Math.Round(minMaxElevations.Item1, 3);
                this.BasinMaxElevation = Math.Round(minMaxElevations.Item2, 3);

                // This call must follow the two assignments above, because the recommended
                // interval is derived from their difference.
                CalculateRecommendedInterval();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts the typed interval only when it is positive and at least StorageIntervalMax; an
        /// accepted value becomes StorageInterval and the level list is rebuilt. Any rejection
        /// disables steps 4 and 5 without changing StorageInterval.
        /// </summary>
        internal void ValidateStorageIntervalText()
        {
            try
            {
                // The decimal becomes a double by a round trip through its string form, parsed
                // with the current culture.
                bool result = double.TryParse(this.StorageIntervalDecimal.ToString(), out double val);
                if (result)
                {
                    // Example: with StorageIntervalMax at 0.05, a typed 0.1 is accepted, while
                    // 0.04 or 0 is rejected.
                    if (val >= this.StorageIntervalMax && val > 0)
                    {
                        this.Step4Enabled = true;
                        this.Step5Enabled = false;
                        this.Step3Text = "Storage Interval Valid";

                        // CalculateRanges may raise StorageInterval further when the split would
                        // exceed 199 steps. The step actually used can therefore be larger than
                        // the typed decimal, which stays unchanged.
                        this.StorageInterval = val;
                        CalculateRanges();
                    }
                    else
                    {
                        this.Step4Enabled = false;
                        this.Step5Enabled = false;
                        this.Step3Text = "Storage Interval out of range";
                    }
                }
                else
                {
                    this.Step4Enabled = false;
                    this.Step5Enabled = false;
                    this.Step3Text = "Invalid Storage Interval";
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                this.Step4Enabled = false;
                this.Step5Enabled = false;
                this.Step3Text = "Error: " + ex.Message;
            }

        }


        public RelayCommand GenerateStageStorageCommand => new(GenerateStageStorage);
        /// <summary>
        /// Builds the surfaces for the current level list and queues the legend-table command. The
        /// water surface must exist before the volume surface that compares against it, and the
        /// style must be in the drawing before the volume surface uses it.
        /// </summary>
        internal void GenerateStageStorage()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            try
            {
                // An empty level list stops here, before any surface is created.
                if (this.StorageIntervals.Count < 1)
                {
                    StatusMessage = "Not enough Storage Intervals to Calculate Stage Storage";
                    return;
                }

                // CheckSurfaceName adds a numeric suffix when the name is taken. For example,
                // "SSname_waterlevel" becomes "SSname_waterlevel_1".
                string waterlevelsurfacename = CheckSurfaceName(this.StageStorageName + "_waterlevel");

                this.BasinWaterSurface = CreateWaterSurfaceTin(waterlevelsurfacename, this.BasinPolyline.ObjectId);

                // A null id here means TinSurface.Create itself failed; errors after creation
                // still return the new surface's id.
                if (this.BasinWaterSurface == ObjectId.Null)
                {
                    return;
                }

                // Imports the styles from the bundled drawing when the wanted style is not yet in
                // this drawing.
                ObjectId surfaceEltableStyleId = GetSurfaceElevationTableStyle(this.UseImperial);

                string basinvolsurfacename = CheckSurfaceName(this.StageStorageName);

                // The picked basin surface is the base and the water surface is the comparison;
                // StorageIntervals and BasinElevation define the analysis bands.
                this.BasinVolumeSurface = CreateVolumeSurface(basinvolsurfacename, this.BasinSurface.ObjectId, this.BasinWaterSurface, surfaceEltableStyleId, this.storageIntervals, this.BasinElevation);
                if (this.BasinVolumeSurface.IsNull)
                {
                    this.StatusMessage = "Failed to create volume surface";
                    return;
                }

                // SendStringToExecute queues the command to run after this handler returns, so the
                // legend table does not exist yet when this method ends. Reading it is therefore a
                // separate step behind the Get Table Data button. The option letters and the
                // coordinate pair are sent as typed input, and the trailing space ends that input.
                doc.SendStringToExecute("_AECCADDSURFACELEGENDTABLE" + " " + "l" + " " + "e" + " " + "d" + " " + "-100000,-100000" + " ", true, false, false);

                this.StatusMessage = "Stage Storage Generated. Press horrible 'Get Table Data' button to get results";

                // Step 5 is enabled with data still needed; GetElevationTableData flips the two
                // flags once it has read the table.
                this.Step5Enabled = true;
                this.Step5TableDataNeeded = true;
                this.Step5TableDataAquired = false;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                StatusMessage = "Error Generating Stage Storage: " + ex.Message;
            }
        }

        public RelayCommand PlaceResultsAsTableCommand => new(PlaceResultsAsTable);
        /// <summary>
        /// Asks for an insertion point and writes StorageCalcs into a new AutoCAD table in the
        /// current space, using the drawing's current table style. It uses whatever
        /// GetElevationTableData last stored; with an empty collection only the header and title
        /// rows are made.
        /// </summary>
        public void PlaceResultsAsTable()
        {
            // The document stays locked for the whole method, including the point prompt. Both
            // return paths after the prompt dispose the lock themselves.
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            int rowheight = 3;
            int columnWidth = 15;
            double columntext = 1.4;
            if (doc is null)
            {
                return;
            }

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // provide insertion point
            PromptPointResult pr = ed.GetPoint("\nEnter table insertion point");
            // A cancelled or failed point pick releases the lock and places nothing.
            if (pr.Status != PromptStatus.OK)
            {
                docLock.Dispose();
                return;
            }

            // Creation, cell filling and appending all happen in one transaction. The table joins
            // the drawing only through the AppendEntity and AddNewlyCreatedDBObject pair at the
            // end.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                // Create the table
                Autodesk.AutoCAD.DatabaseServices.Table tb = new Table();
                // The sizes are fixed values in drawing units (row height 3, column width 15, text
                // height 1.4) and do not change with UseImperial.
                tb.TableStyle = db.Tablestyle;
                tb.SetRowHeight(rowheight);
                tb.SetColumnWidth(columnWidth);
                tb.Position = pr.Value;

                // add rows/columns BEFORE accessing cells
                tb.InsertRows(1, rowheight, 1); // header + top row
                // Cells in rows 0 and 1 and columns 0 to 4 are addressed next, so these two insert
                // calls must come before any cell access.
                tb.InsertColumns(0, columnWidth, 4);

                // header
                Cell headerCell = tb.Cells[0, 0];
                // The title reads the field directly, so it shows the name the user typed rather
                // than any suffixed surface name chosen by CheckSurfaceName.
                headerCell.Value = "STAGE STORAGE - " + stageStorageName;
                headerCell.Alignment = CellAlignment.MiddleCenter;
                headerCell.TextHeight = columntext;

                // set cell values, top row fields
                string areaunittext;
                string volumeunittext;
                // Only the unit labels change with UseImperial; the numbers are written as they
                // were read from the legend table.
                if (this.useImperial)
                {
                    areaunittext = "ft²";
                    volumeunittext = "ft³";
                }
                else
                {
                    areaunittext = "m²";
                    volumeunittext = "m³";
                }

                Cell elevationTitleCell = tb.Cells[1, 0];
                elevationTitleCell.Value = "ELEVATION";
                elevationTitleCell.Alignment = CellAlignment.MiddleCenter;
                elevationTitleCell.TextHeight = columntext;

                Cell depthRangeTitleCell = tb.Cells[1, 1];
                depthRangeTitleCell.Value = "DEPTH RANGE";
                depthRangeTitleCell.Alignment = CellAlignment.MiddleCenter;
                depthRangeTitleCell.TextHeight = columntext;

                Cell areaTitleCell = tb.Cells[1, 2];
                areaTitleCell.Value = "AREA " + areaunittext;
                areaTitleCell.Alignment = CellAlignment.MiddleCenter;
                areaTitleCell.TextHeight = columntext;

                Cell volumeTitleCell = tb.Cells[1, 3];
                volumeTitleCell.Value = "INC. VOL " + volumeunittext;
                volumeTitleCell.Alignment = CellAlignment.MiddleCenter;
                volumeTitleCell.TextHeight = columntext;

                Cell cumulVolumeTitleCell = tb.Cells[1, 4];
                cumulVolumeTitleCell.Value = "CUM. VOL " + volumeunittext;
                cumulVolumeTitleCell.Alignment = CellAlignment.MiddleCenter;
                cumulVolumeTitleCell.TextHeight = columntext;

                // Each result gets one row appended at the bottom, so the rows follow the
                // StorageCalcs order, which is ascending top depth.
                foreach (StorageCalc calc in storageCalcs)
                {
                    // add new row
                    tb.InsertRows(tb.Rows.Count, rowheight, 1);

                    // index of newly added last row
                    int rowIndex = tb.Rows.Count - 1;

                    // fill cells with text values
                    Cell elevationRange = tb.Cells[rowIndex, 0];
                    elevationRange.Value = calc.ElevationRangeTop.ToString();
                    elevationRange.Alignment = CellAlignment.MiddleCenter;
                    elevationRange.TextHeight = columntext;

                    Cell depthRange = tb.Cells[rowIndex, 1];
                    // The depth column joins the top and bottom depth; for example, 1 and 2 give
                    // "1 - 2".
                    depthRange.Value = calc.DepthRangeTop + " - " + calc.DepthRangeBottom;
                    depthRange.Alignment = CellAlignment.MiddleCenter;
                    depthRange.TextHeight = columntext;

                    Cell areaRange = tb.Cells[rowIndex, 2];
                    areaRange.Value = calc.CalcAreaCumulative.ToString();
                    areaRange.Alignment = CellAlignment.MiddleCenter;
                    areaRange.TextHeight = columntext;

                    Cell volumeRange = tb.Cells[rowIndex, 3];
                    volumeRange.Value = calc.CalcVolume.ToString();
                    volumeRange.Alignment = CellAlignment.MiddleCenter;
                    volumeRange.TextHeight = columntext;

                    Cell cumulVolumeRange = tb.Cells[rowIndex, 4];
                    cumulVolumeRange.Value = calc.CalcVolumeCumulative.ToString();
                    cumulVolumeRange.Alignment = CellAlignment.MiddleCenter;
                    cumulVolumeRange.TextHeight = columntext;
                }

                // append
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // The table is added to whichever space is current, model space or a layout.
                btr.AppendEntity(tb);
                tr.AddNewlyCreatedDBObject(tb, true);

                // The commit is reached only when every step inside succeeded; an exception leaves
                // the transaction to be disposed without saving.
                tr.Commit();
            }
            docLock.Dispose();

            ed.WriteMessage("\nStage Storage Table Placed. Select another polyline to generate another stage storage.\n");
            return;
        }


        public RelayCommand GetTableDataCommand => new(GetElevationTableData);
        /// <summary>
        /// Reads the stage-storage numbers from the legend table queued by GenerateStageStorage and
        /// stores them in StorageCalcs. It then erases the legend table and, unless told to keep
        /// them, the two generated surfaces.
        /// </summary>
        public void GetElevationTableData()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            Database db = doc.Database;

            // Lists every legend table in the Civil document; only the last id is used below.
            ObjectIdCollection objIds = CivilApplication.ActiveDocument.GetLegendTableIds();

            // Get the SurfaceAnalysisTable Id from the list of legend table ids
            int listCount = objIds.Count - 1;
            // listCount is the last index, so a value of −1 means there are no legend tables. The
            // lock is released before this early return.
            if (listCount < 0)
            {
                StatusMessage = "No legend table found. Generate Stage Storage again.";
                docLock.Dispose();
                return;
            }
            // The last legend table in the document is taken to be the one just made by the
            // command sent from GenerateStageStorage. Any legend table added after that one would
            // be read here instead. An empty collection stops the method above.
            ObjectId legendId = (ObjectId)objIds[listCount];

            // Rows are first collected in a plain list so they can be sorted before the observable
            // collection is built from them.
            List<StorageCalc> calcs = new List<StorageCalc>();
            // This flag is set only at the end of the try block, so the status text and the step
            // flags change only when the whole read, and any erasing, has completed.
            bool readSucceeded = false;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    //to pull the table infomration, explode it one level, then explode it again to get at only the table text
                    DBObjectCollection entitycollection = new DBObjectCollection();
                    // Explode fills the collection without removing the legend table, which is
                    // erased explicitly further down.
                    LegendTable legendTable = tr.GetObject(legendId, OpenMode.ForWrite) as LegendTable;
                    legendTable.Explode(entitycollection);

                    // Only the first entity from the first explode is exploded again, and only its
                    // MText pieces are kept. Their order is the layout the index arithmetic below
                    // depends on.
                    DBObjectCollection exploded = new DBObjectCollection();
                    ((Entity)entitycollection[0]).Explode(exploded);

                    // With nC contours, the code reads the first elevation text at index 2,
                    // accumulated area at nC+2, incremental volume at 3nC+4 and accumulated volume
                    // at 4nC+5. For example, 26 texts give nC = (26 − 6) / 5 = 4, so those indices
                    // are 2, 6, 16 and 21.
                    List<MText> texts = exploded.OfType<Entity>()
                        .Where(t => t is MText)
                        .Select(t => t as MText)
                        .ToList();

                    //set cumulative variables
                    double cumulativeArea = 0;
                    // Each precision is the count of characters after the first "." in a sample
                    // text. For example, "12.345" has length 6 with "." at index 2, so 6 − 2 − 1 =
                    // 3 places; a text with no "." yields its full length.
                    double cumulativeVolume = 0;

                    //divide the number of items in the collection by 5 (# of columns in table) minus 2 rows (header row and row after last) to get number of items to look for
                    int numberContours = (texts.Count - (1 + 5)) / 5;
                    //find precision by counting digits after last period. 1st 2+nC are contour elevations
                    var elevdecimal = texts[2].Text.Length - texts[2].Text.IndexOf('.') - 1;
                    //2nd 2+nC are accumulated flow area
                    var areaAccumdecimal = texts[numberContours + 2].Text.Length - texts[numberContours + 2].Text.IndexOf('.') - 1;
                    //3rd 4+nC are incremental flow areas (don't need, can be calculated)
                    //4rd 2 + 4nC are incremental volume
                    var volIncdecimal = texts[numberContours * 3 + 4].Text.Length - texts[numberContours * 3 + 4].Text.IndexOf('.') - 1;
                    //5rd 5+ 4nC are accumulated volumes
                    var volAccumdecimal = texts[numberContours * 4 + 5].Text.Length - texts[numberContours * 4 + 5].Text.IndexOf('.') - 1;

                    //need to start at the end and count up
                    for (int i = 0; i < numberContours; i++)
                    {
                        //ranges
                        double elevationTop = Math.Round(BasinElevation - Convert.ToDouble(texts[numberContours + 2 + numberContours - i].Text), elevdecimal);
                        // The loop walks each block from its far end back: for step i, the top
                        // value is read at index 2nC+2−i and the bottom value at 3nC+3−i. With nC
                        // = 4, i = 0 reads texts 10 and 15, and i = 3 reads texts 7 and 12.
                        // Elevations are BasinElevation minus those values; for example, 100 − 2.5
                        // gives 97.5.
                        double elevationBottom = Math.Round(BasinElevation - Convert.ToDouble(texts[numberContours * 2 + 3 + numberContours - i].Text), elevdecimal);

                        //results
                        double depthTop = Math.Round(Convert.ToDouble(texts[numberContours + 2 + numberContours - i].Text), areaAccumdecimal);
                        // The depths use the same two texts as the elevations, without subtracting
                        // them from BasinElevation, and are rounded to the accumulated-area
                        // precision.
                        double depthBottom = Math.Round(Convert.ToDouble(texts[numberContours * 2 + 3 + numberContours - i].Text), areaAccumdecimal);
                        // The area is read at index 4nC+4−i and rounded to the incremental-volume
                        // precision; for example, nC = 4 and i = 0 read text 20.
                        double area = Math.Round(Convert.ToDouble(texts[numberContours * 3 + 4 + numberContours - i].Text), volIncdecimal);
                        // This adds the band's area to a running total rounded to the same
                        // precision, so each row's sum matches the rounding shown for the bands.
                        cumulativeArea = Math.Round(cumulativeArea + area, volIncdecimal); //recalulating because precsion of volume may differ from precision of vol accum
                        // The volume is read at index 5nC+5−i; for example, nC = 4 and i = 0 read
                        // text 25, the last of 26 texts.
                        double volume = Math.Round(Convert.ToDouble(texts[numberContours * 4 + 5 + numberContours - i].Text), volAccumdecimal);
                        // This adds the band's volume to a running total, rounded to the
                        // cumulative column's precision.
                        cumulativeVolume = Math.Round(cumulativeVolume + volume, volAccumdecimal); //recalulating because precsion of volume may differ from precision of vol accum

                        StorageCalc calc = new StorageCalc(elevationTop, elevationBottom, depthTop, depthBottom, area, cumulativeArea, volume, cumulativeVolume);
                        calcs.Add(calc);
                    }

                    //can't insert list directly to observablecollection, so use temp list first
                    calcs.Sort((StorageCalc x, StorageCalc y) => x.DepthRangeTop.CompareTo(y.DepthRangeTop));
                    // Ascending top depth puts the shallowest band first, whatever order the loop
                    // read the rows in. Assigning a new collection raises one property-change
                    // notification.
                    this.StorageCalcs = new ObservableCollection<StorageCalc>(calcs);

                    //erase legend to keep things tidy
                    legendTable.Erase();

                    // Both ids come from the last GenerateStageStorage run, and the surfaces are
                    // erased in this same transaction.
                    if (!KeepGeneratedSurfaces)
                    {
                        // erase generated surface
                        Entity toDelete1 = tr.GetObject(this.basinWaterSurface, OpenMode.ForWrite) as Entity;
                        toDelete1.Erase();
                        Entity toDelete2 = tr.GetObject(this.basinVolumeSurface, OpenMode.ForWrite) as Entity;
                        toDelete2.Erase();
                    }
                    readSucceeded = true;
                }
                catch (System.Exception ex)
                {
                    // The transaction is still committed after a failure, so any erase done before
                    // the exception is kept.
                    StatusMessage = "Error Getting Elevation Data: " + ex.Message;
                }
                tr.Commit();
            }
            docLock.Dispose();
            // On failure, the message from the catch block stays and the step 5 flags are left
            // unchanged.
            if (!readSucceeded) return;
            StatusMessage = "Place table or copy results to clipboard for excel. Select another polyline to generate another stage storage.";
            this.Step5TableDataNeeded = false;
            this.Step5TableDataAquired = true;
            return;
        }

        /// <summary>
        /// Proposes an interval of one hundredth of the surface height inside the polyline, rounded
        /// to one decimal and at least 0.1, and sets StorageIntervalMax to one 199th of that
        /// height. For example, a height of 10 gives a minimum of about 0.050 and an interval of
        /// 0.1, about 100 levels. A height of 4 gives 0.04, which is below 0.1, so 0.1 is used for
        /// about 40 levels.
        /// </summary>
        internal void CalculateRecommendedInterval()
        {
            double totalheight = this.BasinMaxElevation - this.BasinMinElevation;
            // This must be set before StorageIntervalDecimal below, because that setter validates
            // against it.
            this.StorageIntervalMax = totalheight / 199; //limit max division to 200 to keep below 200 item limit of elevation tabl
            const double minint = 0.1; //minimum interval to use... change this if 0.01 is needed for small results
            if ((totalheight / 100) < minint)
            {
                this.StorageIntervalDecimal = 0.1m;
                this.StatusMessage = "Stage Storage will contain ~ " + Math.Round(totalheight / (double)(this.StorageIntervalDecimal)).ToString() + ". Press Generate Stage Storage to Calculate";
            }
            else
            {
                // The decimal setter validates this value straight away and, when the value is
                // accepted, rebuilds the level list from it.
                this.StorageIntervalDecimal = (decimal)Math.Round((totalheight / 100), 1);
                this.StatusMessage = "Stage Storage will contain ~ " + Math.Round(totalheight / (double)(this.StorageIntervalDecimal)).ToString() + ". Press Generate Stage Storage to Calculate";
            }
        }

        /// <summary>
        /// Fills StorageIntervals from BasinElevation down to BasinMinElevation in StorageInterval
        /// steps, ending exactly on the minimum, and enables step 4 when at least one step fits.
        /// </summary>
        internal void CalculateRanges()
        {
            this.Step4Enabled = false;
            this.StorageIntervals = new List<double>();

            //split between min and max with the determined StorageInterval
            double totalheight = this.BasinElevation - this.BasinMinElevation;

            //up the increment if generating too many levels
            if (Math.Ceiling(totalheight / this.StorageInterval) > 199)
            {
                // Raises the step so the split needs at most 199 steps. A StorageInterval of 0
                // divides to infinity and also lands here, which gives one 199th of the height.
                this.StorageInterval = (totalheight / 199);
            }

            //quick check to make sure there is enough height to create ranges                        
            if (totalheight < this.StorageInterval)
            {
                // Leaves StorageIntervals empty and step 4 disabled.
                this.StatusMessage = @"Not Enough Elevation Difference to Generate Ranges";
                this.Step3Text = "Not Enough Elevation Difference to Generate Ranges";
                return;
            }

            //go down count from max to min, adding elevation levels to global scope list of storageintervals
            double current = BasinElevation;
            // The top level is the polyline elevation, while the bottom level is the surface
            // minimum.
            this.StorageIntervals.Add(current);
            // Trace: with BasinElevation 100, minimum 97.3 and step 1, the loop adds 99 and 98,
            // then 97 falls below 97.3. It adds 97.3 instead and drops current to 96.3, which ends
            // the loop and gives the list 100, 99, 98, 97.3. If current lands exactly on the
            // minimum, it is added in the else branch and the loop ends.
            while (current > this.BasinMinElevation)
            {
                current -= this.StorageInterval;
                if (current < this.BasinMinElevation)
                {
                    //When adding the last one, make the last one the exact lowest point, as to not have small fraction volumes at the end
                    current = this.BasinMinElevation;
                    this.StorageIntervals.Add(current);
                    //And in a funky roundabout way decrease current by one more interval, going below basinMinElevation...
                    //this is a counter so that the while check BasinMin at the begining of the loop works but doesnt add the basinmin level AGAIN
                    current -= this.StorageInterval;
                }
                else
                {
                    this.StorageIntervals.Add(current);
                }
            }

            this.Step3Text = this.StorageIntervals.Count + " Total ranges will be calculated";
            this.Step4Enabled = true;
        }


        /// <summary>
        /// Creates a TIN surface from the polyline alone, using it as both a breakline and the
        /// outer boundary, with the drawing's first surface style. It returns the new id, or a null
        /// id when TinSurface.Create itself fails; errors after creation are only written to the
        /// command line.
        /// </summary>
        public ObjectId CreateWaterSurfaceTin(string surfacename, ObjectId basinpoly)
        {
            ObjectId surfaceId = new ObjectId();
            ObjectId[] polyIdAr = { basinpoly };

            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();

            using (Transaction tr = AcadApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                CivilDocument civDoc = CivilApplication.ActiveDocument;

                try
                {
                    ObjectId defaultStyleId = civDoc.Styles.SurfaceStyles[0];
                    // Create surface
                    surfaceId = TinSurface.Create(surfacename, defaultStyleId);
                    TinSurface tinSurface = tr.GetObject(surfaceId, OpenMode.ForWrite) as TinSurface;
                    // Add breaklines
                    tinSurface.BreaklinesDefinition.AddStandardBreaklines(new ObjectIdCollection(polyIdAr), 10, 5, 5, 0);
                    // Add boundaries
                    tinSurface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(polyIdAr), 10, SurfaceBoundaryType.Outer, true);

                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("Import failed: {0}", ex.Message);
                }
                // The commit runs even after an exception, so a surface created before the failure
                // stays in the drawing. The lock is released before returning.
                tr.Commit();
                docLock.Dispose();
                return surfaceId;
            }
        }

        /// <summary>
        /// Returns the given name, or the name with a numeric suffix when a surface already uses
        /// it.
        /// </summary>
        private string CheckSurfaceName(string surfaceNameToCheck)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            Database db = doc.Database;

            string customSurfaceNameInt = surfaceNameToCheck;

            int iterator = 1;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    foreach (ObjectId id in civDoc.GetSurfaceIds())
                    {
                        using (Surface surface = tr.GetObject(id, OpenMode.ForRead) as Surface)
                        {
                            if (surface.Name == customSurfaceNameInt)
                            {
                                // For each surface whose name equals the current candidate, the
                                // candidate becomes the base name plus "_" and the counter, and
                                // the counter advances. The while loop compares against that same
                                // surface, so it runs once per match. For example, surfaces named
                                // "SSname" and then "SSname_1", enumerated in that order, give
                                // "SSname_2".
                                while (surface.Name == customSurfaceNameInt)
                                {
                                    customSurfaceNameInt = surfaceNameToCheck + "_" + iterator;
                                    iterator++;
                                }
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    // If reading a surface fails, the base name with "_1" is returned without any
                    // further check.
                    customSurfaceNameInt = surfaceNameToCheck + "_1";
                }
                return customSurfaceNameInt;
            }
        }

        /// <summary>
        /// Creates a TIN volume surface that compares the two surfaces with the given style, then
        /// sets its elevation analysis to one band per pair of adjacent levels, measured as depths
        /// below basinLevel. It returns a null id on any exception.
        /// </summary>
        public ObjectId CreateVolumeSurface(string surfacename, ObjectId basesurfaceID, ObjectId compsurfaceID, ObjectId surfaceStyleId, List<double> rangeLevels, double basinLevel)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            ObjectId volSurfId = new ObjectId();
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    //define the TinVolumeSurface object in Civil3D
                    volSurfId = TinVolumeSurface.Create(surfacename, basesurfaceID, compsurfaceID, surfaceStyleId);
                    TinVolumeSurface volSurf = tr.GetObject(volSurfId, OpenMode.ForWrite) as TinVolumeSurface;

                    // Create Analysis data for the volumesurface
                    SurfaceAnalysisElevationData[] elevs = new SurfaceAnalysisElevationData[rangeLevels.Count - 1];
                    // Each band covers one adjacent pair of levels, so n levels give n − 1 bands
                    // and a single level gives an empty array.
                    Color color;
                    double absMinDepth;
                    double absMaxDepth;

                    for (int i = 0; i < rangeLevels.Count - 1; i++)
                    {
                        // Depths are measured down from basinLevel; for example, levels 100 and 99
                        // with a basinLevel of 100 give the band 0 to 1.
                        absMinDepth = basinLevel - rangeLevels[i];
                        absMaxDepth = basinLevel - rangeLevels[i + 1];
                        // Colour indices start at 10 and go up by one per band.
                        color = Color.FromColorIndex(ColorMethod.ByLayer, (short)(10 + i));
                        elevs[i] = new SurfaceAnalysisElevationData(absMinDepth, absMaxDepth, color);
                    }

                    volSurf.Analysis.SetElevationData(elevs);
                }
                catch (System.Exception ex)
                {
                    // Any exception reports a null id, which GenerateStageStorage treats as
                    // failure. The commit below still runs.
                    volSurfId = ObjectId.Null;
                    ed.WriteMessage("Import failed: {0}", ex.Message);
                }
                tr.Commit();
                docLock.Dispose();
                return volSurfId;
            }
        }

        /// <summary>
        /// Searches the drawing's surface styles for one of two fixed names, chosen by the unit
        /// flag, and returns its id. It returns a null id when none matches or an AutoCAD exception
        /// occurs, and with duplicate names the last one enumerated wins.
        /// </summary>
        public ObjectId CheckSurfaceStyleExists(bool useImperial = false)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId stylefound = ObjectId.Null;

            var docstyles = CivilApplication.ActiveDocument.Styles;
            var surfEletableIdsInDocument = docstyles.SurfaceStyles.ToList();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    foreach (var tableStyle in surfEletableIdsInDocument)
                    {
                        var surfstyle = tr.GetObject(tableStyle, OpenMode.ForRead) as SurfaceStyle;
                        if (useImperial)
                        {
                            if (surfstyle.Name == "CeeThreeDeeElevationImperial")
                            {
                                stylefound = surfstyle.ObjectId;
                            }
                        }
                        else
                        {
                            if (surfstyle.Name == "CeeThreeDeeElevationMetric")
                            {
                                stylefound = surfstyle.ObjectId;
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    stylefound = ObjectId.Null;
                }
                tr.Commit();
            }
            return stylefound;
        }

        /// <summary>
        /// Returns the id of the wanted surface style and imports the surface styles and surface
        /// elevation table styles from a bundled drawing when that style is missing. After the
        /// import it searches again.
        /// </summary>
        public ObjectId GetSurfaceElevationTableStyle(bool useImperial = false)
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var directory = Path.GetDirectoryName(assemblyLocation);
            // The style drawing is expected in a Resources folder beside the loaded assembly.
            var SSTableStylesdwg = Path.Combine(directory, "Resources", "StageStorageTableStyles.dwg");

            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            var sourceDatabase = HostApplicationServices.WorkingDatabase;

            var elemstyleID = ObjectId.Null;

            elemstyleID = CheckSurfaceStyleExists(useImperial);
            if (elemstyleID == ObjectId.Null)
            {
                using (Transaction trx = sourceDatabase.TransactionManager.StartTransaction())
                {
                    // The file is read into an empty side database with no document, which is
                    // disposed when this block ends.
                    using (Database acadDBSource = new Database(false, true))
                    {
                        acadDBSource.ReadDwgFile(SSTableStylesdwg, FileOpenMode.OpenForReadAndAllShare, false, null);

                        var sourceCivilDoc = CivilDocument.GetCivilDocument(acadDBSource);

                        ObjectIdCollection sourceIds = new ObjectIdCollection();

                        try
                        {
                            foreach (var item in sourceCivilDoc.Styles.SurfaceStyles.ToList())
                            {
                                sourceIds.Add(item);
                            }

                            foreach (var item in sourceCivilDoc.Styles.TableStyles.SurfaceElevationTableStyles.ToList())
                            {
                                sourceIds.Add(item);
                            }
                            // Ignore conflict resolution leaves styles that already exist in the
                            // drawing as they are.
                            StyleBase.ExportTo(sourceIds, sourceDatabase, StyleConflictResolverType.Ignore);

                            // The commit is skipped on an AutoCAD exception, so the transaction is
                            // disposed without saving.
                            trx.Commit();
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            ed.WriteMessage(System.Environment.NewLine + "ERROR reading styles" + ex);
                        }
                    }
                }
                // The search can still return a null id if the file did not contain the wanted
                // style.
                elemstyleID = CheckSurfaceStyleExists(useImperial);
                return elemstyleID;
            }
            else
            {
                return elemstyleID;
            }
        }

        /// <summary>
        /// Reachable only through an IDisposable reference; it defers entirely to the
        /// PaletteViewModel base.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
