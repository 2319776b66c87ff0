/*
 * Drives a palette that batch-processes a user-chosen list of DWG files and writes cleaned copies
 * to an export folder. Drawings are picked through a file dialog into an observable list. The
 * process command then walks the checked ones in order, opening each as a side database. For each
 * one it runs an audit, optional XREF binding with post-bind repairs, optional image copying, a
 * multi-pass purge, optional field-to-text conversion, a pre-save reset of current styles and a
 * final audit, then hands the database to a DrawingExporter. Processing runs synchronously inside
 * the command, and LogDebug pumps the message queue so progress stays visible. A per-run
 * XRefProcessingState and ImageFileCopier are shared by every drawing of that run for the closing
 * summaries, and each drawing's outcome is chosen by scanning the log lines it produced for
 * warning text.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using DrawingColor = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Bitmap = System.Drawing.Bitmap;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// View model behind the palette; besides the observable properties it owns the processing
    /// options, the debug log and the state that lives for one processing run.
    /// </summary>
    public class FinalExporterViewModel : PaletteViewModel, IDisposable
    {
        private ObservableCollection<DrawingFile> drawings = new();
        private DrawingFile selectedDrawing;
        private string statusMessage;
        private int totalDrawingsCount;
        private string exportFolderPath;
        private bool enablePurge;
        private bool enableAudit;
        private bool isProcessing;
        private int progressValue;
        private int progressMaximum;
        private string progressText;
        /// <summary>
        /// Captured once in the constructor and used by LogDebug to add log entries on the thread
        /// that owns DebugMessages, whatever thread the message comes from.
        /// </summary>
        private readonly Dispatcher uiDispatcher;

        // Debug console properties
        private ObservableCollection<string> debugMessages = new();
        private bool isDebugConsoleExpanded = true;
        /// <summary>
        /// Index into DebugMessages where the current drawing's log lines begin; ProcessDrawings
        /// sets it before each drawing, and CheckForWarningsInRecentLogs scans from here to the
        /// end.
        /// </summary>
        private int drawingLogStartIndex;

        // XREF processing state and options
        private XRefProcessingState xrefState;
        private bool convertToSingleLayout;
        private bool convertFieldsToText;
        private bool bindXRefs;
        private bool enableNuclearMode; // Nuclear mode toggle
        private bool stopProcessingOnError; // Stop on error toggle
        private bool copyImageFiles; // Copy image files toggle
        private ImageFileCopier imageFileCopier; // Image copier instance

        // Purge targets
        private bool purgeBlocks = true;
        private bool purgeLayers = true;
        private bool purgeLinetypes = true;
        private bool purgeTextStyles = true;
        private bool purgeDimStyles = true;
        private bool purgeMaterials = true;
        private bool purgeMLeaderStyles = true;
        private bool purgeTableStyles = true;
        private bool purgePlotStyles = true;
        /// <summary>
        /// Upper bound on purge passes per drawing; PerformPurge usually stops earlier once a pass
        /// finds or erases nothing, and a value of 0 or less skips the pass loop entirely.
        /// </summary>
        private int purgePassCount = 5;

        // XREF cleanup options
        private bool cleanupXRefsBeforeBinding = true;
        /// <summary>
        /// Passed through to XRefBinder as its own pass count; it is separate from PurgePassCount,
        /// which governs only the main purge.
        /// </summary>
        private int xrefCleanupPurgePassCount = 5;
        private string xrefCivil3DUnitOverride = "KeepExisting"; // "KeepExisting", "ForceMetric", "ForceImperial"

        /// <summary>
        /// Must be constructed on the UI thread, because the dispatcher captured here is the one
        /// LogDebug later marshals to. The export folder defaults to the user temp path so that
        /// ProcessDrawings has an existing directory to validate.
        /// </summary>
        public FinalExporterViewModel()
        {
            uiDispatcher = Dispatcher.CurrentDispatcher;
            StatusMessage = "Ready - No drawings loaded";
            ExportFolderPath = Path.GetTempPath();
            EnablePurge = true;
            EnableAudit = true;
            ProgressText = string.Empty;

            LogDebug("FinalExporter initialized");
        }

        #region Properties

        public ObservableCollection<DrawingFile> Drawings
        {
            get => drawings;
            set
            {
                // SetProperty returns true only when the reference really changed. Replacing the
                // collection re-evaluates every command, because the remove, clear and process
                // commands all test the list.
                if (SetProperty(ref drawings, value))
                {
                    NotifyCommandsCanExecuteChanged();
                }
            }
        }

        public DrawingFile SelectedDrawing
        {
            get => selectedDrawing;
            set
            {
                // Only the remove command depends on the selection, so only that one is told to
                // re-query CanExecute.
                if (SetProperty(ref selectedDrawing, value))
                {
                    removeSelectedDrawingCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        public string StatusMessage
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        public int TotalDrawingsCount
        {
            get => totalDrawingsCount;
            set => SetProperty(ref totalDrawingsCount, value);
        }

        public string ExportFolderPath
        {
            get => exportFolderPath;
            set => SetProperty(ref exportFolderPath, value);
        }

        public bool EnablePurge
        {
            get => enablePurge;
            set => SetProperty(ref enablePurge, value);
        }

        public bool EnableAudit
        {
            get => enableAudit;
            set => SetProperty(ref enableAudit, value);
        }

        public bool IsProcessing
        {
            get => isProcessing;
            set
            {
                // Re-querying the process command here is what greys out the button for the
                // duration of a run and enables it again when the finally block in ProcessDrawings
                // clears the flag.
                if (SetProperty(ref isProcessing, value))
                {
                    processDrawingsCommand?.NotifyCanExecuteChanged();
                }
            }
        }

        public int ProgressValue
        {
            get => progressValue;
            set => SetProperty(ref progressValue, value);
        }

        public int ProgressMaximum
        {
            get => progressMaximum;
            set => SetProperty(ref progressMaximum, value);
        }

        public string ProgressText
        {
            get => progressText;
            set => SetProperty(ref progressText, value);
        }

        // Debug console properties
        public ObservableCollection<string> DebugMessages
        {
            get => debugMessages;
            set => SetProperty(ref debugMessages, value);
        }

        public bool IsDebugConsoleExpanded
        {
            get => isDebugConsoleExpanded;
            set => SetProperty(ref isDebugConsoleExpanded, value);
        }

        // Purge properties
        public bool PurgeBlocks
        {
            get => purgeBlocks;
            set => SetProperty(ref purgeBlocks, value);
        }

        public bool PurgeLayers
        {
            get => purgeLayers;
            set => SetProperty(ref purgeLayers, value);
        }

        public bool PurgeLinetypes
        {
            get => purgeLinetypes;
            set => SetProperty(ref purgeLinetypes, value);
        }

        public bool PurgeTextStyles
        {
            get => purgeTextStyles;
            set => SetProperty(ref purgeTextStyles, value);
        }

        public bool PurgeDimStyles
        {
            get => purgeDimStyles;
            set => SetProperty(ref purgeDimStyles, value);
        }

        public bool PurgeMaterials
        {
            get => purgeMaterials;
            set => SetProperty(ref purgeMaterials, value);
        }

        public bool PurgeMLeaderStyles
        {
            get => purgeMLeaderStyles;
            set => SetProperty(ref purgeMLeaderStyles, value);
        }

        public bool PurgeTableStyles
        {
            get => purgeTableStyles;
            set => SetProperty(ref purgeTableStyles, value);
        }

        public bool PurgePlotStyles
        {
            get => purgePlotStyles;
            set => SetProperty(ref purgePlotStyles, value);
        }

        public bool ConvertToSingleLayout
        {
            get => convertToSingleLayout;
            set => SetProperty(ref convertToSingleLayout, value);
        }

        public bool ConvertFieldsToText
        {
            get => convertFieldsToText;
            set => SetProperty(ref convertFieldsToText, value);
        }

        public bool BindXRefs
        {
            get => bindXRefs;
            set => SetProperty(ref bindXRefs, value);
        }

        public bool CleanupXRefsBeforeBinding
        {
            get => cleanupXRefsBeforeBinding;
            set => SetProperty(ref cleanupXRefsBeforeBinding, value);
        }

        public bool EnableNuclearMode
        {
            get => enableNuclearMode;
            set => SetProperty(ref enableNuclearMode, value);
        }

        public bool StopProcessingOnError
        {
            get => stopProcessingOnError;
            set => SetProperty(ref stopProcessingOnError, value);
        }

        public bool CopyImageFiles
        {
            get => copyImageFiles;
            set => SetProperty(ref copyImageFiles, value);
        }

        public int PurgePassCount
        {
            get => purgePassCount;
            set => SetProperty(ref purgePassCount, value);
        }

        public int XrefCleanupPurgePassCount
        {
            get => xrefCleanupPurgePassCount;
            set => SetProperty(ref xrefCleanupPurgePassCount, value);
        }

        public string XrefCivil3DUnitOverride
        {
            get => xrefCivil3DUnitOverride;
            set => SetProperty(ref xrefCivil3DUnitOverride, value);
        }

        /// <summary>
        /// Recomputes TotalDrawingsCount and the status line from the current list, so an outside
        /// refresh shows the current selection counts.
        /// </summary>
        public override void RefreshPalette()
        {
            UpdateDrawingCounts();
        }

        #endregion

        #region Commands

        private RelayCommand browseDrawingsCommand;
        /// <summary>
        /// Each command is created lazily on first read. Until a binding reads the property, the
        /// backing field stays null and the null-conditional NotifyCanExecuteChanged calls
        /// elsewhere do nothing.
        /// </summary>
        public RelayCommand BrowseDrawingsCommand =>
            browseDrawingsCommand ??= new RelayCommand(BrowseDrawings);

        private RelayCommand removeSelectedDrawingCommand;
        public RelayCommand RemoveSelectedDrawingCommand =>
            removeSelectedDrawingCommand ??= new RelayCommand(
                RemoveSelectedDrawing,
                CanRemoveDrawing);

        private RelayCommand clearAllDrawingsCommand;
        public RelayCommand ClearAllDrawingsCommand =>
            clearAllDrawingsCommand ??= new RelayCommand(
                ClearAllDrawings,
                CanClearDrawings);

        private RelayCommand processDrawingsCommand;
        public RelayCommand ProcessDrawingsCommand =>
            processDrawingsCommand ??= new RelayCommand(
                ProcessDrawings,
                CanProcessDrawings);

        private RelayCommand browseExportFolderCommand;
        public RelayCommand BrowseExportFolderCommand =>
            browseExportFolderCommand ??= new RelayCommand(BrowseExportFolder);

        // Debug console command
        private RelayCommand clearDebugConsoleCommand;
        public RelayCommand ClearDebugConsoleCommand =>
            clearDebugConsoleCommand ??= new RelayCommand(ClearDebugConsole);

        #endregion

        #region Command Implementation

        private void BrowseDrawings()
        {
            try
            {
                LogDebug("Opening file browser dialog...");

                // Multiselect lets one dialog add several drawings. CheckFileExists makes the
                // dialog itself reject names typed for files that do not exist.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = "Select Drawing Files",
                    Filter = "AutoCAD Drawings (*.dwg)|*.dwg|All Files (*.*)|*.*",
                    Multiselect = true,
                    CheckFileExists = true
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    LogDebug($"User selected {openFileDialog.FileNames.Length} file(s)");

                    foreach (string fileName in openFileDialog.FileNames)
                    {
                        // Duplicates are detected by full path, ignoring case. Re-selecting an
                        // already listed file only logs a skip and adds nothing.
                        if (!IsDrawingAlreadyAdded(fileName))
                        {
                            var drawingFile = new DrawingFile(fileName);
                            Drawings.Add(drawingFile);
                            LogDebug($"Added: {drawingFile.FileName}");
                        }
                        else
                        {
                            LogDebug($"Skipped duplicate: {Path.GetFileName(fileName)}");
                        }
                    }

                    UpdateDrawingCounts();
                    NotifyCommandsCanExecuteChanged();
                    // The count reported is the number of files picked, not the number added.
                    // Picking 3 files of which 1 is already listed adds 2 entries but shows "Added
                    // 3 drawing(s)", and this line also replaces the text UpdateDrawingCounts just
                    // set.
                    StatusMessage = $"Added {openFileDialog.FileNames.Length} drawing(s)";
                }
                else
                {
                    LogDebug("File browser dialog cancelled");
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error browsing files: {ex.Message}";
                LogException(ex, "BrowseDrawings");
            }
        }

        private void BrowseExportFolder()
        {
            // If the stored folder no longer exists, the dialog is seeded with the temp path so it
            // opens on a real directory. That reset sticks even if the user then cancels.
            if (!Directory.Exists(ExportFolderPath))
                ExportFolderPath = Path.GetTempPath();

            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = "Select a folder to export the processed drawings to",
                ShowNewFolderButton = true,
                SelectedPath = ExportFolderPath
            };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                ExportFolderPath = folderBrowserDialog.SelectedPath;
                LogDebug($"Export folder changed to: {ExportFolderPath}");
            }
        }

        private bool IsDrawingAlreadyAdded(string filePath)
        {
            // Case-insensitive ordinal comparison of the stored FilePath against the candidate
            // path; a relative and an absolute form of the same file would not match.
            return Drawings.Any(d =>
                string.Equals(d.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        private void RemoveSelectedDrawing()
        {
            if (SelectedDrawing != null)
            {
                string fileName = SelectedDrawing.FileName;
                // The file name is read before removal because the log and status text still need
                // it once the entry is gone from the list.
                Drawings.Remove(SelectedDrawing);
                UpdateDrawingCounts();
                NotifyCommandsCanExecuteChanged();
                StatusMessage = $"Removed drawing: {fileName}";
                LogDebug($"Removed drawing: {fileName}");
            }
        }

        private bool CanRemoveDrawing()
        {
            return SelectedDrawing != null;
        }

        private void ClearAllDrawings()
        {
            // Clearing does not reset SelectedDrawing here; the status and counts are recomputed
            // from the now empty list.
            Drawings.Clear();
            UpdateDrawingCounts();
            NotifyCommandsCanExecuteChanged();
            StatusMessage = "All drawings cleared";
            LogDebug("All drawings cleared");
        }

        private bool CanClearDrawings()
        {
            return Drawings.Count > 0;
        }

        /// <summary>
        /// Processing needs at least one checked drawing and no run in progress. A run started with
        /// nothing checked would otherwise do nothing but still validate the folder and report
        /// completion.
        /// </summary>
        private bool CanProcessDrawings()
        {
            // Only allow processing if drawings are selected (checked) and not currently processing
            return !IsProcessing && Drawings.Count > 0 && Drawings.Any(d => d.IsSelected);
        }

        private void UpdateDrawingCounts()
        {
            if (Drawings == null) return;

            TotalDrawingsCount = Drawings.Count;

            // With an empty list the status shows the same "Ready" text the constructor sets.
            // Otherwise it reads, for example, "2 of 5 drawing(s) selected" when two of five
            // entries have IsSelected set.
            if (TotalDrawingsCount == 0)
            {
                StatusMessage = "Ready - No drawings loaded";
            }
            else
            {
                int selectedCount = Drawings.Count(d => d.IsSelected);
                StatusMessage = $"{selectedCount} of {TotalDrawingsCount} drawing(s) selected";
            }
        }

        /// <summary>
        /// Called after every change to the list's contents, because ObservableCollection changes
        /// do not by themselves make RelayCommand re-query CanExecute.
        /// </summary>
        private void NotifyCommandsCanExecuteChanged()
        {
            removeSelectedDrawingCommand?.NotifyCanExecuteChanged();
            clearAllDrawingsCommand?.NotifyCanExecuteChanged();
            processDrawingsCommand?.NotifyCanExecuteChanged();
        }

        #endregion

        #region Debug Console Methods

        /// <summary>
        /// Logs a detailed debug message to the UI debug console
        /// </summary>
        private void LogDebug(string message)
        {
            // Each entry is prefixed with a 24-hour time including milliseconds, so steps within
            // one drawing can be told apart.
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            string logEntry = $"[{timestamp}] {message}";

            // On the UI thread the entry is added directly. DoEvents then pumps pending window
            // messages so the console redraws even while a long synchronous run holds the thread.
            if (uiDispatcher.CheckAccess())
            {
                DebugMessages.Add(logEntry);
                // Force UI refresh on every message to see real-time progress
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                // Invoke is synchronous, so a caller on another thread waits until the entry has
                // been added before continuing, and log order is kept.
                uiDispatcher.Invoke(() =>
                {
                    DebugMessages.Add(logEntry);
                    // Force UI refresh on every message to see real-time progress
                    System.Windows.Forms.Application.DoEvents();
                });
            }
        }

        /// <summary>
        /// Logs exception details to debug console
        /// </summary>
        private void LogException(Exception ex, string context = "")
        {
            // The whole report goes in as one multi-line entry, so it takes a single slot in
            // DebugMessages. It starts with "[ERROR]" rather than "Warning:", so it never marks a
            // drawing as having warnings.
            var sb = new StringBuilder();
            sb.AppendLine($"[ERROR] {context}");
            sb.AppendLine($"Exception Type: {ex.GetType().Name}");
            sb.AppendLine($"Message: {ex.Message}");
            if (ex.InnerException != null)
            {
                sb.AppendLine($"Inner Exception: {ex.InnerException.Message}");
            }
            sb.AppendLine($"StackTrace: {ex.StackTrace}");

            LogDebug(sb.ToString());
        }

        #endregion

        #region Debug Console Commands

        private void ClearDebugConsole()
        {
            // After clearing, one new entry is logged at once, so the console is never left empty.
            // If this happens mid-run, the clamp in CheckForWarningsInRecentLogs keeps the stored
            // start index from pointing past the end.
            DebugMessages.Clear();
            LogDebug("Debug console cleared");
        }

        #endregion

        #region Processing Methods

        private void ProcessDrawings()
        {
            // Nothing is started unless the export folder exists: the method returns before
            // IsProcessing is set, so no counters, XREF state or copier are created.
            if (string.IsNullOrWhiteSpace(ExportFolderPath) || !Directory.Exists(ExportFolderPath))
            {
                StatusMessage = "Error: Invalid export folder path";
                LogDebug("ERROR: Invalid export folder path");
                return;
            }

            IsProcessing = true;
            // The checked drawings are copied to a list up front, so list edits made while
            // DoEvents runs do not disturb the loop.
            var selectedDrawings = Drawings.Where(d => d.IsSelected).ToList();
            ProgressMaximum = selectedDrawings.Count;
            // A fresh XRefProcessingState is created just below for each run, so its global stats
            // and per-XREF results add up across all drawings of this run only.
            ProgressValue = 0;

            // Initialize XREF state for this processing session
            xrefState = new XRefProcessingState();

            // Initialize image file copier if enabled
            if (CopyImageFiles)
            {
                // The copier is created only when image copying is on. Later uses also test
                // CopyImageFiles, so an instance left from an earlier run is not used when the
                // option is off.
                imageFileCopier = new ImageFileCopier(ExportFolderPath, LogDebug);
            }

            int successCount = 0;
            int warningCount = 0;
            int errorCount = 0;

            LogDebug($"Starting processing of {selectedDrawings.Count} drawing(s)");
            LogDebug($"Export folder: {ExportFolderPath}");
            LogDebug($"Purge enabled: {EnablePurge} (passes: {PurgePassCount}), Audit enabled: {EnableAudit}");

            if (ConvertToSingleLayout)
                LogDebug("Single layout mode: ENABLED - Each layout will be exported as a separate file");

            if (ConvertFieldsToText)
                LogDebug("Field conversion: ENABLED - Fields will be converted to static text");

            if (BindXRefs)
            {
                LogDebug("XREF binding: ENABLED - XREFs will be bound into the drawing");
                if (CleanupXRefsBeforeBinding)
                {
                    LogDebug($"  XREF cleanup: ENABLED (purge passes: {XrefCleanupPurgePassCount})");
                    if (EnableNuclearMode)
                        LogDebug($"  ⚛️ Nuclear Mode: ENABLED - WBLOCK recovery will be used for problematic XREFs");
                }
            }

            if (CopyImageFiles)
                LogDebug("Image file copying: ENABLED - Image files will be copied to export folder");

            if (StopProcessingOnError)
                LogDebug("Stop on Error: ENABLED - Processing will stop if any error occurs");

            // Pumps messages once after the option lines so they appear before the first drawing
            // starts.
            System.Windows.Forms.Application.DoEvents();

            try
            {
                foreach (var drawing in selectedDrawings)
                {
                    // Checked before each drawing; clearing IsProcessing while messages are pumped
                    // ends the loop at the next drawing boundary.
                    if (!IsProcessing)
                        break;

                    try
                    {
                        drawing.Status = "Processing...";
                        drawing.HasWarnings = false;
                        // Records where this drawing's log lines will start, before the first of
                        // them is written. The warning scan after ProcessSingleDrawing looks only
                        // at lines from here on.
                        drawingLogStartIndex = DebugMessages.Count;
                        ProgressText = $"Processing: {drawing.FileName}";

                        LogDebug($"Processing: {drawing.FileName}");
                        System.Windows.Forms.Application.DoEvents();

                        // Process the drawing
                        ProcessSingleDrawing(drawing);

                        // Check if any warnings were logged during this drawing's processing
                        bool hasWarnings = CheckForWarningsInRecentLogs();

                        // A drawing that finished without throwing counts as a warning if any of
                        // its log lines contain "Warning:", and as a success otherwise. The three
                        // counters therefore always add up to the drawings attempted.
                        if (hasWarnings)
                        {
                            drawing.Status = "Completed (With Warnings)";
                            drawing.HasWarnings = true;
                            warningCount++;
                        }
                        else
                        {
                            drawing.Status = "Completed";
                            successCount++;
                        }

                        ProgressValue++;
                        LogDebug($"Completed: {drawing.FileName}");
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        // The error text goes into the drawing's Status for the list view.
                        // HasWarnings is cleared so a failed drawing is never also flagged as
                        // warned.
                        drawing.Status = $"Error: {ex.Message}";
                        drawing.HasWarnings = false;
                        errorCount++;

                        // Extract component and failed item for better error reporting
                        if (ex is ProcessingException procEx)
                        {
                            LogDebug($"  [{drawing.FileName}] ERROR in {procEx.Component}:");
                            LogDebug($"    Failed Item: {procEx.FailedItem}");
                            if (!string.IsNullOrEmpty(procEx.Context))
                                LogDebug($"    Context: {procEx.Context}");
                            LogDebug($"    Error: {procEx.InnerException?.Message ?? procEx.Message}");
                        }
                        else
                        {
                            LogException(ex, $"Processing drawing: {drawing.FileName}");
                        }

                        System.Windows.Forms.Application.DoEvents();

                        // With stop-on-error on, the first failing drawing ends the loop and the
                        // remaining drawings keep their earlier status. Otherwise the loop moves
                        // on to the next drawing.
                        if (StopProcessingOnError)
                        {
                            LogDebug("");
                            LogDebug($"🛑 PROCESSING HALTED DUE TO ERROR");
                            LogDebug($"Drawing: {drawing.FileName}");

                            if (ex is ProcessingException procEx2)
                            {
                                LogDebug($"Component: {procEx2.Component}");
                                LogDebug($"Failed Item: {procEx2.FailedItem}");
                                LogDebug($"Error: {procEx2.InnerException?.Message ?? procEx2.Message}");
                            }
                            else
                            {
                                LogDebug($"Error: {ex.Message}");
                            }

                            LogDebug("");
                            LogDebug("Please correct the issue and try again.");

                            StatusMessage = $"Processing stopped due to error in: {drawing.FileName}";
                            break; // Exit the foreach loop
                        }
                    }
                }

                // Build final status message with failure details
                var statusParts = new List<string>();
                // The success count is always shown; the warning and failure parts appear only
                // when non-zero. For example, 3 successes, 1 warning and 0 errors give "Processing
                // complete! 3 successful, 1 with warnings".
                statusParts.Add($"{successCount} successful");

                if (warningCount > 0)
                    statusParts.Add($"{warningCount} with warnings");

                if (errorCount > 0)
                    statusParts.Add($"{errorCount} failed");

                string statusMessage = "Processing complete! " + string.Join(", ", statusParts);

                StatusMessage = statusMessage;
                ProgressText = "Complete";

                LogDebug($"Processing complete! {successCount} successful, {warningCount} with warnings, {errorCount} failed");

                // Log XREF summary if applicable
                if (BindXRefs && xrefState != null && xrefState.GlobalStats.TotalXRefsFound > 0)
                {
                    // The XREF summary prints only when binding was on and at least one XREF was
                    // counted in the shared state during this run.
                    LogXRefSummary();
                }

                // Log image copying summary if applicable
                if (CopyImageFiles && imageFileCopier != null)
                {
                    LogImageCopySummary();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Processing error: {ex.Message}";
                LogException(ex, "ProcessDrawings");
            }
            finally
            {
                IsProcessing = false;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void LogXRefSummary()
        {
            // Each total is printed only when non-zero, so a run where every XREF bound directly
            // shows just the found and bound lines.
            var stats = xrefState.GlobalStats;
            
            LogDebug("");
            LogDebug("═════════════════════════════════════════════════════");
            LogDebug("XREF BINDING SUMMARY");
            LogDebug("═════════════════════════════════════════════════════");
            LogDebug($"Total XREFs encountered: {stats.TotalXRefsFound}");
            LogDebug("");
            
            if (stats.SuccessfullyBound > 0)
                LogDebug($"✓ Successfully bound: {stats.SuccessfullyBound}");
            if (stats.CleanedAndBound > 0)
                LogDebug($"✓ Bound after cleanup: {stats.CleanedAndBound}");
            if (stats.NuclearRecoveryAndBound > 0)
                LogDebug($"✓ Bound after WBLOCK recovery: {stats.NuclearRecoveryAndBound}");
            if (stats.Detached > 0)
                LogDebug($"• Detached (unloaded): {stats.Detached}");
            if (stats.NotFound > 0)
                LogDebug($"✗ Detached (not found): {stats.NotFound}");
            if (stats.Deleted > 0)
                LogDebug($"• Deleted (unreferenced): {stats.Deleted}");
            if (stats.Failed > 0)
                LogDebug($"❌ Failed to bind: {stats.Failed}");

            // Show detailed results for each XREF, successful ones first
            if (xrefState.XRefResults.Count > 0)
            {
                LogDebug("");
                LogDebug("Individual XREF Results:");
                LogDebug("═════════════════════════════════════════════════════");
                
                // OrderBy on a bool puts false first, so every success variant comes before the
                // other results, and each group is sorted by name. For example, A failed, B bound
                // and C bound after cleanup are listed as B, C, A.
                foreach (var result in xrefState.XRefResults.Values.OrderBy(r => 
                    r.Status != BindStatus.Success && 
                    r.Status != BindStatus.SuccessAfterCleanup &&
                    r.Status != BindStatus.SuccessAfterNuclearRecovery)
                    .ThenBy(r => r.XRefName))
                {
                    string statusIcon = GetStatusIcon(result.Status);
                    string statusText = GetStatusText(result.Status);
                    
                    LogDebug($"{statusIcon} {result.XRefName}");
                    LogDebug($"    Status: {statusText}");
                    
                    if (!string.IsNullOrEmpty(result.Message))
                        LogDebug($"    {result.Message}");
                    
                    if (result.DrawingsFound.Count > 0)
                        LogDebug($"    Found in: {string.Join(", ", result.DrawingsFound)}");
                }
            }
            
            LogDebug("═════════════════════════════════════════════════════");
        }

        private string GetStatusIcon(BindStatus status)
        {
            // The three success variants share one tick icon, while GetStatusText tells them
            // apart. Any status not listed here shows "?".
            return status switch
            {
                BindStatus.Success => "✓",
                BindStatus.SuccessAfterCleanup => "✓",
                BindStatus.SuccessAfterNuclearRecovery => "✓",
                BindStatus.Failed => "✗",
                BindStatus.NotFound => "⚠️",
                BindStatus.Detached => "•",
                BindStatus.Deleted => "•",
                _ => "?"
            };
        }

        private string GetStatusText(BindStatus status)
        {
            // Gives the readable text for each BindStatus; a value not listed falls back to
            // "Unknown".
            return status switch
            {
                BindStatus.Success => "Successfully bound",
                BindStatus.SuccessAfterCleanup => "Bound after cleanup",
                BindStatus.SuccessAfterNuclearRecovery => "Bound after WBLOCK recovery",
                BindStatus.Failed => "Failed to bind",
                BindStatus.NotFound => "Not found",
                BindStatus.Detached => "Detached",
                BindStatus.Deleted => "Deleted",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Checks recent debug logs for warning indicators
        /// </summary>
        private bool CheckForWarningsInRecentLogs()
        {
            // Look back through the log messages of the current drawing for warning indicators
            int startIndex = Math.Min(drawingLogStartIndex, DebugMessages.Count);

            // The start index is clamped to the current count above, so a console cleared
            // mid-drawing gives an empty scan instead of an out-of-range index.
            for (int i = startIndex; i < DebugMessages.Count; i++)
            {
                // The match is case-sensitive and needs the exact text "Warning:". Lines such as
                // "Post-bind audit warning:" or "Warning during pre-save cleanup:" therefore do
                // not by themselves mark the drawing.
                if (i >= 0 && DebugMessages[i].Contains("Warning:"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Logs summary of images copied during processing
        /// </summary>
        private void LogImageCopySummary()
        {
            // Nothing is logged when no images were copied or no copier exists, so runs without
            // images end without an empty summary block.
            int totalImages = imageFileCopier?.GetTotalImagesCopied() ?? 0;
            
            if (totalImages > 0)
            {
                LogDebug("");
                LogDebug("═══════════════════════════════════════");
                LogDebug("IMAGE FILE COPY SUMMARY");
                LogDebug("═══════════════════════════════════════");
                LogDebug($"Total unique image files copied: {totalImages}");
                LogDebug($"Destination: {ExportFolderPath}");
                LogDebug("═══════════════════════════════════════");
            }
        }

        private void ProcessSingleDrawing(DrawingFile drawing)
        {
            using Database db = new Database(false, true);
            // The side database is created with no default content and no document, and then
            // filled by ReadDwgFile with shared read access, so the source file on disk is never
            // written. Both using declarations dispose at method end in reverse order: the
            // suppressor first, then the database.
            using var dialogSuppressor = new AutoCADDialogSuppressor(db, LogDebug);

            // Read the external drawing file
            db.ReadDwgFile(drawing.FilePath, FileOpenMode.OpenForReadAndAllShare, true, "");

            // The initial audit runs inside its own transaction, which is committed before binding
            // starts so later steps see the repaired database.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Audit
                if (EnableAudit)
                {
                    try
                    {
                        LogDebug($"  [{drawing.FileName}] Starting Audit...");
                        System.Windows.Forms.Application.DoEvents();

                        // Audit with fixErrors true and echo false repairs what it can without
                        // writing to a command line.
                        db.Audit(true, false);

                        LogDebug($"  [{drawing.FileName}] Audit completed successfully");
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"  [{drawing.FileName}] Audit failed: {ex.Message}");
                        // Unlike the later audits, a failure of this first one is rethrown, so the
                        // drawing counts as an error and is not saved.
                        throw;
                    }
                }

                trans.Commit();
            }

            // XREF Binding (with nuclear mode support)
            if (BindXRefs)
            {
                // Binding runs before purge, so symbols brought in by bound XREFs are themselves
                // available for purging later in this method.
                BindAllXRefs(db, drawing);
                System.Windows.Forms.Application.DoEvents();

                // Clean up any partial table entries that may have been created during XREF binding
                // This prevents "#### is not a valid Tablerecord" errors during save
                {
                    // This cleanup transaction is committed on both the success and the exception
                    // path, so whatever steps finished before an exception are kept.
                    LogDebug($"  [{drawing.FileName}] Cleaning up database after XREF binding...");
                    using Transaction cleanupTrans = db.TransactionManager.StartTransaction();
                    try
                    {
                        // 1. Check for orphaned XDATA applications (copied from XREF but definition may be incomplete)
                        try
                        {
                            // Registered applications whose names start with "_APP" and are at
                            // most six characters long are only counted and logged here; nothing
                            // is removed in this step.
                            var regAppTable = (RegAppTable)cleanupTrans.GetObject(db.RegAppTableId, OpenMode.ForRead);
                            var orphanedApps = new List<string>();
                            
                            foreach (ObjectId regAppId in regAppTable)
                            {
                                var regApp = (RegAppTableRecord)cleanupTrans.GetObject(regAppId, OpenMode.ForRead);
                                // XREF-specific apps typically start with _ACAD_ or are _APP* patterns
                                if (regApp.Name.StartsWith("_APP") && regApp.Name.Length <= 6)
                                {
                                    orphanedApps.Add(regApp.Name);
                                }
                            }
                            
                            if (orphanedApps.Count > 0)
                            {
                                // The app names are not changed here; the post-bind audit further
                                // down is what runs over them.
                                LogDebug($"    Found {orphanedApps.Count} orphaned XData application(s), will be handled by audit");
                            }
                        }
                        catch { }

                        // 2. Clean up duplicate layer states that might have been imported
                        try
                        {
                            // Get layer state dictionary
                            var lsDict = db.NamedObjectsDictionaryId;
                            // Layer states live in the "ACAD_LAYERSTATES" entry of the named
                            // objects dictionary, which is opened for write only when that entry
                            // exists.
                            if (!lsDict.IsNull)
                            {
                                var dict = (DBDictionary)cleanupTrans.GetObject(lsDict, OpenMode.ForRead);
                                if (dict.Contains("ACAD_LAYERSTATES"))
                                {
                                    var lstDictId = dict.GetAt("ACAD_LAYERSTATES");
                                    var lstDict = (DBDictionary)cleanupTrans.GetObject(lstDictId, OpenMode.ForWrite);
                                    
                                    var duplicates = new List<string>();
                                    foreach (DBDictionaryEntry entry in lstDict)
                                    {
                                        // Keys are collected first and removed in a second loop,
                                        // because removing entries while enumerating the
                                        // dictionary would change the collection mid-enumeration.
                                        if (entry.Key.Contains("_LAYISO_STATE") || 
                                            entry.Key.Contains("$0$") || 
                                            entry.Key.Contains("XREF$"))
                                        {
                                            duplicates.Add(entry.Key);
                                        }
                                    }
                                    
                                    foreach (var key in duplicates)
                                    {
                                        try
                                        {
                                            // A key that cannot be removed is skipped silently,
                                            // and the other removals go ahead.
                                            lstDict.Remove(key);
                                            LogDebug($"    Removed duplicate layer state: {key}");
                                        }
                                        catch { /* Expected if state is still referenced */ }
                                    }
                                }
                            }
                        }
                        catch { }

                        // 3. Reset current text style if it was imported from an XREF
                        var textStyleTable = (TextStyleTable)cleanupTrans.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                        // If the current text style has a name with the $0$ or $1$ infix or an
                        // XREF$ marker, as produced when binding renames symbols, the current
                        // style is switched to Standard when that exists.
                        if (!db.Textstyle.IsNull)
                        {
                            var textStyleRecord = (TextStyleTableRecord)cleanupTrans.GetObject(db.Textstyle, OpenMode.ForRead);
                            if (textStyleRecord.Name.Contains("$0$") || textStyleRecord.Name.Contains("$1$") || textStyleRecord.Name.Contains("XREF$"))
                            {
                                if (textStyleTable.Has("Standard"))
                                {
                                    db.Textstyle = textStyleTable["Standard"];
                                    LogDebug($"    Reset current text style from '{textStyleRecord.Name}' to 'Standard'");
                                }
                            }
                        }

                        // Check dimstyle
                        if (!db.Dimstyle.IsNull)
                        {
                            // The current dimension style gets the same rename check as the text
                            // style; with no Standard entry it is left unchanged.
                            var dimStyleTable = (DimStyleTable)cleanupTrans.GetObject(db.DimStyleTableId, OpenMode.ForRead);
                            var dimRecord = (DimStyleTableRecord)cleanupTrans.GetObject(db.Dimstyle, OpenMode.ForRead);
                            if (dimRecord.Name.Contains("$0$") || dimRecord.Name.Contains("$1$") || dimRecord.Name.Contains("XREF$"))
                            {
                                if (dimStyleTable.Has("Standard"))
                                {
                                    db.Dimstyle = dimStyleTable["Standard"];
                                    LogDebug($"    Reset current dimension style from '{dimRecord.Name}' to 'Standard'");
                                }
                            }
                        }

                        // Committing here keeps the layer-state removals and style resets before
                        // the audit runs on the database.
                        cleanupTrans.Commit();
                    }
                    catch (Exception ex)
                    {
                        LogDebug($"    Warning during post-bind cleanup: {ex.Message}");
                        // Committing even after an exception keeps the steps that finished. The
                        // log text starts "Warning during", so it does not match the "Warning:"
                        // scan.
                        cleanupTrans.Commit();
                    }
                }

                // NOTE: Do NOT insert layout blocks after XREF binding.
                // Layout blocks are source data and should never be recreated by this tool.
                // If layout data is missing, the issue must be fixed in the source drawing.
                // Inserting layout blocks here would overwrite good data with modified data.

                // Run audit after binding to fix any orphaned layer references that were copied from XREFs
                try
                {
                    LogDebug($"  [{drawing.FileName}] Running audit after XREF binding to fix orphaned data...");
                    // This audit runs only when binding was on; its failure is logged but not
                    // rethrown, so the drawing still goes on to save.
                    db.Audit(true, false);
                    LogDebug($"  [{drawing.FileName}] Post-bind audit completed successfully");
                }
                catch (Exception ex)
                {
                    // The message contains "warning:" in lower case only, which the case-sensitive
                    // scan in CheckForWarningsInRecentLogs does not match.
                    LogDebug($"  [{drawing.FileName}] Post-bind audit warning: {ex.Message}");
                    // Don't throw - audit might report warnings but can still save
                }
            }

            // COPY IMAGES HERE, AFTER XREF BINDING (so it captures all images from bound XREFs)
            if (CopyImageFiles && imageFileCopier != null)
            {
                // The copier receives the drawing's name and source path along with the database;
                // totals across drawings are kept inside the one copier shared by the run.
                imageFileCopier.DiscoverAndCopyImages(db, drawing.FileName, drawing.FilePath);
                System.Windows.Forms.Application.DoEvents();
            }

            // Purge
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                if (EnablePurge)
                {
                    // The purge shares this method's transaction, and every erase it makes becomes
                    // permanent only when the commit below runs. An exception rethrown from
                    // PerformPurge skips that commit and fails the drawing.
                    PerformPurge(db, trans, drawing);
                    System.Windows.Forms.Application.DoEvents();
                }

                trans.Commit();
            }

            // Convert fields to text
            if (ConvertFieldsToText)
            {
                // Field conversion runs after purge, so objects that were purged are not
                // converted. A failure is rethrown and fails the drawing.
                ConvertAllFieldsToText(db, drawing);
                System.Windows.Forms.Application.DoEvents();
            }

            // Final cleanup before save to ensure all references are valid
            using (Transaction cleanupTrans = db.TransactionManager.StartTransaction())
            {
                // Purge and binding can erase the symbol that is current. This pass points the
                // database back at a live default before saving.
                LogDebug($"  [{drawing.FileName}] Performing pre-save cleanup...");

                try
                {
                    // Get all the tables
                    var blockTable = (BlockTable)cleanupTrans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var layerTable = (LayerTable)cleanupTrans.GetObject(db.LayerTableId, OpenMode.ForRead);
                    var textStyleTable = (TextStyleTable)cleanupTrans.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    var linetypeTable = (LinetypeTable)cleanupTrans.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                    var dimStyleTable = (DimStyleTable)cleanupTrans.GetObject(db.DimStyleTableId, OpenMode.ForRead);

                    // Check and reset text style
                    if (!db.Textstyle.IsNull)
                    {
                        var textStyleRec = (TextStyleTableRecord)cleanupTrans.GetObject(db.Textstyle, OpenMode.ForRead);
                        // An erased current text style is replaced by Standard. A live one is left
                        // alone even if it came from an XREF, since that case was handled after
                        // binding.
                        if (textStyleRec.IsErased)
                        {
                            if (textStyleTable.Has("Standard"))
                            {
                                db.Textstyle = textStyleTable["Standard"];
                                LogDebug($"  [{drawing.FileName}] Reset text style to Standard (previous was erased)");
                            }
                        }
                    }
                    else
                    {
                        // A null current text style is also set to Standard when that style
                        // exists.
                        if (textStyleTable.Has("Standard"))
                        {
                            db.Textstyle = textStyleTable["Standard"];
                            LogDebug($"  [{drawing.FileName}] Set text style to Standard (was null)");
                        }
                    }

                    // Check and reset layer
                    if (!db.Clayer.IsNull)
                    {
                        var layerRec = (LayerTableRecord)cleanupTrans.GetObject(db.Clayer, OpenMode.ForRead);
                        // An erased current layer falls back to layer "0". No case for a null
                        // current layer is handled here.
                        if (layerRec.IsErased)
                        {
                            if (layerTable.Has("0"))
                            {
                                db.Clayer = layerTable["0"];
                                LogDebug($"  [{drawing.FileName}] Reset layer to 0 (previous was erased)");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug($"  [{drawing.FileName}] Warning during pre-save cleanup: {ex.Message}");
                }

                // Committed whether or not the try block threw, so any reset done before an
                // exception is kept.
                cleanupTrans.Commit();
            }

            // FINAL CRITICAL STEP: Run a final audit right before save to ensure no orphaned references remain
            try
            {
                LogDebug($"  [{drawing.FileName}] Running final audit before save...");
                // The final audit only logs failures, and its message contains "Warning:", so a
                // drawing whose final audit throws is reported as completed with warnings, not as
                // failed.
                db.Audit(true, false);
            }
            catch (Exception ex)
            {
                LogDebug($"  [{drawing.FileName}] Warning: Final audit reported issues: {ex.Message}");
            }

            // Save the drawing
            SaveDrawing(db, drawing);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Each pass gathers every symbol-table record and every entry of the style, plot-settings
        /// and material dictionaries, then narrows that set twice: first to what AutoCAD reports as
        /// unreferenced, then to what the user's toggles and the protected names allow. Passes
        /// repeat because erasing an object, such as a block, can leave the layers or styles it
        /// used unreferenced for the next pass. For example, with 5 passes allowed, a drawing where
        /// pass 1 erases 4 objects and pass 2 finds none logs one pass line and then stops.
        /// </summary>
        private void PerformPurge(Database db, Transaction trans, DrawingFile drawing)
        {
            try
            {
                LogDebug($"  [{drawing.FileName}] Starting Purge ({PurgePassCount} passes)...");

                int totalPurged = 0;

                // Run multiple purge passes using AutoCAD's Purge method
                for (int pass = 0; pass < PurgePassCount; pass++)
                {
                    // A new collection each pass, because Database.Purge removes from the
                    // collection it is given every id that is still referenced.
                    ObjectIdCollection purgeIds = new ObjectIdCollection();

                    // Collect all symbol table records (extension dictionary entries will be handled by Purge)
                    var blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId btrId in blockTable)
                    {
                        purgeIds.Add(btrId);
                    }

                    var layerTable = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);
                    foreach (ObjectId ltrId in layerTable)
                    {
                        purgeIds.Add(ltrId);
                    }

                    var linetypeTable = (LinetypeTable)trans.GetObject(db.LinetypeTableId, OpenMode.ForRead);
                    foreach (ObjectId lttrId in linetypeTable)
                    {
                        purgeIds.Add(lttrId);
                    }

                    var textStyleTable = (TextStyleTable)trans.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    foreach (ObjectId tstrId in textStyleTable)
                    {
                        purgeIds.Add(tstrId);
                    }

                    var dimStyleTable = (DimStyleTable)trans.GetObject(db.DimStyleTableId, OpenMode.ForRead);
                    foreach (ObjectId dstrId in dimStyleTable)
                    {
                        purgeIds.Add(dstrId);
                    }

                    // Also collect named dictionary objects which may contain unreferenced styles
                    ObjectId mleaderDbId = db.MLeaderStyleDictionaryId;
                    // The multileader, table-style and plot-settings dictionaries are checked for
                    // a null id and skipped when absent; their entries' values are the style
                    // objects themselves.
                    if (!mleaderDbId.IsNull)
                    {
                        var mleaderDict = (DBDictionary)trans.GetObject(mleaderDbId, OpenMode.ForRead);
                        foreach (DBDictionaryEntry entry in mleaderDict)
                        {
                            purgeIds.Add(entry.Value);
                        }
                    }

                    ObjectId tableStyleDbId = db.TableStyleDictionaryId;
                    if (!tableStyleDbId.IsNull)
                    {
                        var tableStyleDict = (DBDictionary)trans.GetObject(tableStyleDbId, OpenMode.ForRead);
                        foreach (DBDictionaryEntry entry in tableStyleDict)
                        {
                            purgeIds.Add(entry.Value);
                        }
                    }

                    ObjectId plotSettingsDbId = db.PlotSettingsDictionaryId;
                    if (!plotSettingsDbId.IsNull)
                    {
                        var plotSettingsDict = (DBDictionary)trans.GetObject(plotSettingsDbId, OpenMode.ForRead);
                        foreach (DBDictionaryEntry entry in plotSettingsDict)
                        {
                            purgeIds.Add(entry.Value);
                        }
                    }

                    // The material dictionary is read without the null check used above for the
                    // other dictionaries.
                    var materialDict = (DBDictionary)trans.GetObject(db.MaterialDictionaryId, OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in materialDict)
                    {
                        purgeIds.Add(entry.Value);
                    }

                    // Drawing history - AutoCAD manages this internally, not purgeable

                    // Find what can be purged
                    db.Purge(purgeIds);

                    // Check if anything is purgeable
                    if (purgeIds.Count == 0)
                        break;

                    // Filter to get actual purgeable objects
                    var (actualPurgeIds, purgeCounts) = FilterPurgeableObjectsWithCounts(purgeIds, trans);
                    // The loop also ends when Purge left candidates but the toggles and
                    // protected-name rules reject all of them.
                    if (actualPurgeIds.Count == 0)
                        break;

                    // Now erase those purgeable objects
                    int purgeThisPass = 0;
                    // Each erase is tried on its own; an object that cannot be opened for write or
                    // erased is skipped and not counted.
                    foreach (ObjectId purgeId in actualPurgeIds)
                    {
                        try
                        {
                            // Opening for write inside the shared transaction means the erase
                            // takes effect only when PerformPurge's caller commits.
                            DBObject obj = trans.GetObject(purgeId, OpenMode.ForWrite);
                            obj.Erase();
                            purgeThisPass++;
                        }
                        catch { /* Expected - some objects may already be erased or protected */ }
                    }

                    // The per-category counts come from the filter, while purgeThisPass counts the
                    // erases that actually succeeded, so the two can differ when some erases fail.
                    totalPurged += purgeThisPass;
                    int passNumber = pass + 1;

                    // Build detailed message
                    var details = new List<string>();
                    if (purgeCounts.ContainsKey("Blocks") && purgeCounts["Blocks"] > 0) details.Add($"{purgeCounts["Blocks"]} blocks");
                    if (purgeCounts.ContainsKey("Layers") && purgeCounts["Layers"] > 0) details.Add($"{purgeCounts["Layers"]} layers");
                    if (purgeCounts.ContainsKey("Linetypes") && purgeCounts["Linetypes"] > 0) details.Add($"{purgeCounts["Linetypes"]} linetypes");
                    if (purgeCounts.ContainsKey("TextStyles") && purgeCounts["TextStyles"] > 0) details.Add($"{purgeCounts["TextStyles"]} text styles");
                    if (purgeCounts.ContainsKey("DimStyles") && purgeCounts["DimStyles"] > 0) details.Add($"{purgeCounts["DimStyles"]} dim styles");
                    if (purgeCounts.ContainsKey("MLeaderStyles") && purgeCounts["MLeaderStyles"] > 0) details.Add($"{purgeCounts["MLeaderStyles"]} mleader styles");
                    if (purgeCounts.ContainsKey("TableStyles") && purgeCounts["TableStyles"] > 0) details.Add($"{purgeCounts["TableStyles"]} table styles");
                    if (purgeCounts.ContainsKey("PlotStyles") && purgeCounts["PlotStyles"] > 0) details.Add($"{purgeCounts["PlotStyles"]} plot styles");
                    if (purgeCounts.ContainsKey("Materials") && purgeCounts["Materials"] > 0) details.Add($"{purgeCounts["Materials"]} materials");

                    // Only categories with a non-zero count are listed, for example " (3 blocks, 2
                    // layers)"; with none the suffix is empty.
                    string detailStr = details.Count > 0 ? " (" + string.Join(", ", details) + ")" : "";
                    LogDebug($"  [{drawing.FileName}] Purge pass {passNumber}: {purgeThisPass} objects removed{detailStr}");

                    // If nothing was erased, stop
                    if (purgeThisPass == 0)
                        break;
                }

                // The total is the sum of successful erases over all passes that ran, and is 0
                // when the first pass found nothing.
                LogDebug($"  [{drawing.FileName}] Purge completed: {totalPurged} total objects removed");
            }
            catch (Exception ex)
            {
                LogDebug($"  [{drawing.FileName}] Purge failed: {ex.Message}");
                throw;
            }
        }

        private void ConvertAllFieldsToText(Database db, DrawingFile drawing)
        {
            try
            {
                // The conversion itself is done by FieldConverter, called with null as its second
                // argument; only its returned count is logged here.
                LogDebug($"  [{drawing.FileName}] Converting fields to static text...");

                // Use the FieldConverter utility class to convert fields
                int convertedCount = FieldConverter.ConvertAllFields(db, null);

                LogDebug($"  [{drawing.FileName}] Fields converted: {convertedCount} field(s) converted to static text");
            }
            catch (Exception ex)
            {
                LogDebug($"  [{drawing.FileName}] Field conversion failed: {ex.Message}");
                throw;
            }
        }

        private void BindAllXRefs(Database db, DrawingFile drawing)
        {
            try
            {
                // First pass: count TOP-LEVEL XREFs only (exclude nested)
                int xrefCount = 0;
                try
                {
                    // Node 0 of the XREF graph is the host drawing itself, so counting starts at
                    // 1. Only nodes that are not nested are counted, for example two direct XREFs,
                    // one of which carries a third nested one, give a count of 2.
                    var xrefGraph = db.GetHostDwgXrefGraph(false);
                    if (xrefGraph != null)
                    {
                        for (int i = 1; i < xrefGraph.NumNodes; i++)
                        {
                            var node = xrefGraph.GetXrefNode(i);
                            if (node != null && !node.IsNested)
                            {
                                xrefCount++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug($"  [{drawing.FileName}] Warning: Failed to enumerate XREFs: {ex.Message}");
                    // If the graph cannot be read, the count becomes 0 and the method returns
                    // without binding; the "Warning:" line logged just above still marks the
                    // drawing as having warnings.
                    xrefCount = 0;
                }

                // Drawings without top-level XREFs skip XRefBinder entirely and leave the shared
                // XREF state untouched.
                if (xrefCount == 0)
                {
                    LogDebug($"  [{drawing.FileName}] No XREFs found to process");
                    return;
                }

                // Process with detailed logging enabled
                // Nuclear mode enables WBLOCK recovery for problematic XREFs
                if (CleanupXRefsBeforeBinding)
                {
                    string nuclearInfo = EnableNuclearMode ? " (with Nuclear Mode enabled)" : "";
                    LogDebug($"  [{drawing.FileName}] Processing {xrefCount} XREF(s) with automatic cleanup enabled{nuclearInfo}...");
                }
                else
                {
                    LogDebug($"  [{drawing.FileName}] Processing {xrefCount} XREF(s)...");
                }

                // Convert UI setting to Civil3DUnitOverride enum
                C3Dfixers.Civil3DUnitOverride civil3dOverride = XrefCivil3DUnitOverride switch
                {
                    "ForceMetric" => C3Dfixers.Civil3DUnitOverride.ForceMetric,
                    "ForceImperial" => C3Dfixers.Civil3DUnitOverride.ForceImperial,
                    _ => C3Dfixers.Civil3DUnitOverride.KeepExisting
                };

                // The string option is first mapped to C3Dfixers.Civil3DUnitOverride, with any
                // value other than the two force choices becoming KeepExisting. The binder then
                // receives every option plus the shared run state, so its results feed the run
                // summary. The stop-on-error flag is passed through as well.
                int resolvedCount = XRefBinder.BindAllXRefs(
                    db,
                    false, // overlayOnly = false (bind BOTH overlay and attachment XREFs)
                    CleanupXRefsBeforeBinding,
                    XrefCleanupPurgePassCount,
                    EnableNuclearMode,
                    xrefState,
                    drawing.FileName,
                    StopProcessingOnError,
                    LogDebug, // Pass the logging callback
                    civil3dOverride); // Pass the Civil3D unit override setting

                // A result below the top-level count is only logged, not treated as an error. The
                // binder's own count may include items the top-level count here left out.
                if (resolvedCount < xrefCount)
                {
                    LogDebug($"  [{drawing.FileName}] XREF processing completed: {resolvedCount}/{xrefCount} XREF(s) bound");
                }
                else
                {
                    LogDebug($"  [{drawing.FileName}] XREF processing completed: All {resolvedCount} XREF(s) bound successfully");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"  [{drawing.FileName}] XREF processing failed: {ex.Message}");
                throw;
            }
        }

        private void SaveDrawing(Database db, DrawingFile drawing)
        {
            // A new exporter is made for each drawing with the current folder, the logging
            // callback and the stop-on-error flag.
            var exporter = new DrawingExporter(ExportFolderPath, LogDebug, StopProcessingOnError);

            // The single-layout option chooses between the exporter's per-layout save and a
            // single-file save of the whole database.
            if (ConvertToSingleLayout)
            {
                exporter.SaveAsMultipleLayoutFiles(db, drawing);
            }
            else
            {
                exporter.SaveAsSingleFile(db, drawing);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Takes the ids Database.Purge left and keeps only those allowed by the purge toggles and
        /// the protected-name rules. It returns them with a count per category, and every category
        /// key starts at 0 so callers can look up any of them.
        /// </summary>
        private (ObjectIdCollection, Dictionary<string, int>) FilterPurgeableObjectsWithCounts(ObjectIdCollection purgeIds, Transaction trans)
        {
            var result = new ObjectIdCollection();
            var purgeCounts = new Dictionary<string, int>
            {
                { "Blocks", 0 },
                { "Layers", 0 },
                { "Linetypes", 0 },
                { "TextStyles", 0 },
                { "DimStyles", 0 },
                { "Materials", 0 },
                { "MLeaderStyles", 0 },
                { "TableStyles", 0 },
                { "PlotStyles", 0 }
            };

            // The database is found from the first id. If that object cannot be opened, db stays
            // null and the current-layer, current-text-style and current-dimstyle checks below are
            // skipped.
            Database db = null;
            if (purgeIds.Count > 0)
            {
                try
                {
                    var firstObj = trans.GetObject(purgeIds[0], OpenMode.ForRead);
                    db = firstObj.Database;
                }
                catch { /* Could not get database from first object */ }
            }

            foreach (ObjectId purgeId in purgeIds)
            {
                try
                {
                    DBObject obj = trans.GetObject(purgeId, OpenMode.ForRead);
                    bool shouldPurge = false;
                    string purgeCategory = null;

                    // Block records are accepted whenever block purging is on; any block that
                    // reaches this method has already passed Database.Purge.
                    if (obj is BlockTableRecord btr)
                    {
                        if (PurgeBlocks)
                        {
                            shouldPurge = true;
                            purgeCategory = "Blocks";
                        }
                    }
                    else if (obj is LayerTableRecord ltr)
                    {
                        // Layer "0" and the current layer are always kept, even when Purge
                        // reported them as unreferenced.
                        if (PurgeLayers && ltr.Name != "0" && (db == null || purgeId != db.Clayer))
                        {
                            shouldPurge = true;
                            purgeCategory = "Layers";
                        }
                    }
                    else if (obj is LinetypeTableRecord linetype)
                    {
                        // The Continuous, ByLayer and ByBlock linetypes are always kept, as they
                        // are compared by exact name here.
                        if (PurgeLinetypes && linetype.Name != "Continuous" && linetype.Name != "ByLayer" && linetype.Name != "ByBlock")
                        {
                            shouldPurge = true;
                            purgeCategory = "Linetypes";
                        }
                    }
                    else if (obj is TextStyleTableRecord textStyle)
                    {
                        // Text and dimension styles named Standard or Annotative, and the current
                        // one, are always kept; the names are compared case-sensitively.
                        if (PurgeTextStyles && textStyle.Name != "Standard" && textStyle.Name != "Annotative" && (db == null || purgeId != db.Textstyle))
                        {
                            shouldPurge = true;
                            purgeCategory = "TextStyles";
                        }
                    }
                    else if (obj is DimStyleTableRecord dimStyle)
                    {
                        if (PurgeDimStyles && dimStyle.Name != "Standard" && dimStyle.Name != "Annotative" && (db == null || purgeId != db.Dimstyle))
                        {
                            shouldPurge = true;
                            purgeCategory = "DimStyles";
                        }
                    }
                    else if (obj is Material)
                    {
                        if (PurgeMaterials)
                        {
                            shouldPurge = true;
                            purgeCategory = "Materials";
                        }
                    }
                    else if (obj is MLeaderStyle)
                    {
                        if (PurgeMLeaderStyles)
                        {
                            shouldPurge = true;
                            purgeCategory = "MLeaderStyles";
                        }
                    }
                    else if (obj is TableStyle)
                    {
                        if (PurgeTableStyles)
                        {
                            shouldPurge = true;
                            purgeCategory = "TableStyles";
                        }
                    }
                    else if (obj is PlotSettings)
                    {
                        if (PurgePlotStyles)
                        {
                            shouldPurge = true;
                            purgeCategory = "PlotStyles";
                        }
                    }

                    // An object is added only when a rule matched. Objects of any other type, or
                    // whose toggle is off, are left out and counted nowhere; objects that cannot
                    // be read are skipped by the catch.
                    if (shouldPurge && purgeCategory != null)
                    {
                        result.Add(purgeId);
                        purgeCounts[purgeCategory]++;
                    }
                }
                catch { /* Skip objects we can't process */ }
            }

            return (result, purgeCounts);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Explicit interface implementation, so Dispose is reached only through an IDisposable
        /// reference; it adds nothing of its own beyond the base call.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Dispose base PaletteViewModel resources (e.g., thumbnail bitmap)
            base.Dispose();
        }

        #endregion
    }
}
