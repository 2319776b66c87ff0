/*
 * Runs a step-by-step palette that renames Civil 3D objects using suggestions from Gemini. It
 * loads the drawing's surfaces, its alignments with their profiles, and its corridors into flat
 * selectable lists plus a category tree. It sends the checked ones to GeminiNamingService, shows
 * the returned NamingSuggestion items for review, then writes the accepted names in a single
 * database transaction. The Show* flags act as a wizard (selection, AI processing, review,
 * applying, complete): each command hides the step it leaves and shows the next. Tree nodes and
 * flat items are both RenamerTreeNode (C3DObjectItem is an alias), and handlers wired during
 * loading push tree-node selection into the matching flat item, which refreshes counts and the
 * generate command's enabled state. Alignments also holds profiles and corridors, so these are
 * counted, toggled and sent along with alignments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using TelnoNo;
using TelnoNo.Settings;
using TordeLor.AIRenamer.Models;
using TordeLor.AIRenamer.Services;
using TordeLor.AIRenamer.Views;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using C3DObjectItem = TordeLor.AIRenamer.Models.RenamerTreeNode;

namespace TordeLor.AIRenamer
{
    /// <summary>
    /// ViewModel for the AI Renamer palette
    /// </summary>
    public class AIRenamerViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Shown in the palette's status line and overwritten by most commands and by every object
        /// load, so the last writer wins.
        /// </summary>
        private string statusMessage = string.Empty;
        /// <summary>
        /// True while suggestions are being generated or renames applied.
        /// CanExecuteGenerateSuggestions returns false while it is set, and both async commands
        /// clear it in a finally block.
        /// </summary>
        private bool isProcessing;
        /// <summary>
        /// Dispatcher of the thread that constructed the view model, captured once in the
        /// constructor.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher uiDispatcher;

        // Step visibility
        private bool showSelectionStep = true;
        /// <summary>
        /// Only the selection step starts visible, since its field is initialised true. The
        /// commands below flip these flags in pairs so that one step is shown at a time.
        /// </summary>
        private bool showAIProcessing;
        private bool showReviewStep;
        private bool showApplyingChanges;
        private bool showCompleteStep;

        // Progress tracking
        private int applyProgress;
        /// <summary>
        /// Progress counters for the apply step: TotalObjectsToRename is the number of checked
        /// suggestions, and ObjectsRenamed rises as each one is processed.
        /// </summary>
        private int objectsRenamed;
        private int totalObjectsToRename;

        // Debug console
        private bool showDebugConsole;

        // Commands
        private RelayCommand? refreshPaletteCommand;
        /// <summary>
        /// Backing fields for the lazily created commands below; each stays null until its property
        /// is first read.
        /// </summary>
        private RelayCommand? toggleAllSurfacesCommand;
        private RelayCommand? toggleAllAlignmentsCommand;
        /// <summary>
        /// Read with ?. by the selection handlers, because there is no command to notify until the
        /// view has read GenerateSuggestionsCommand.
        /// </summary>
        private RelayCommand? generateSuggestionsCommand;
        private RelayCommand? backToSelectionCommand;
        private RelayCommand? applyRenamingCommand;
        private RelayCommand? startNewSessionCommand;
        private RelayCommand? openSettingsCommand;
        private RelayCommand? toggleDebugCommand;
        private RelayCommand? clearDebugCommand;
        private RelayCommand? copyDebugCommand;

        /// <summary>
        /// Set once by Dispose(bool), so repeated Dispose calls do nothing further.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Captures the current dispatcher, picks a status message depending on whether a Gemini
        /// key is stored, then loads objects from the active drawing.
        /// </summary>
        public AIRenamerViewModel()
        {
            // Capture UI thread dispatcher
            uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Initialize based on API key configuration
            if (SettingsManager.HasGeminiApiKey())
            {
                StatusMessage = "AI Renamer Ready - Select objects to begin";
            }
            else
            {
                StatusMessage = "⚠️ Please configure your Gemini API key in settings";
            }

            // LoadCivil3DObjects sets StatusMessage on each of its paths (object counts, no active
            // document, or the load error), so the key-based message set above is always replaced.
            LoadCivil3DObjects();
        }

        #region Properties

        /// <summary>
        /// Current status message
        /// </summary>
        public string StatusMessage
        {
            get => this.statusMessage;
            set => SetProperty(ref this.statusMessage, value);
        }

        /// <summary>
        /// Whether an operation is currently processing
        /// </summary>
        public bool IsProcessing
        {
            get => this.isProcessing;
            set => SetProperty(ref this.isProcessing, value);
        }

        /// <summary>
        /// Help text for naming convention - adapts to whether a file was uploaded
        /// </summary>
        public string NamingConventionHelpText
        {
            // Computed on each read from the naming convention file check, so the screen only
            // updates when PropertyChanged is raised for it, as ExecuteOpenSettings does after a
            // save.
            get
            {
                if (SettingsManager.HasValidNamingConventionFile())
                {
                    return "These instructions will be added to your default naming conventions (configured in Settings).";
                }
                else
                {
                    return "The AI will use this guidance along with object properties to generate appropriate names.";
                }
            }
        }

        /// <summary>
        /// Show selection step
        /// </summary>
        public bool ShowSelectionStep
        {
            get => this.showSelectionStep;
            set => SetProperty(ref this.showSelectionStep, value);
        }

        /// <summary>
        /// Show AI processing step
        /// </summary>
        public bool ShowAIProcessing
        {
            get => this.showAIProcessing;
            set => SetProperty(ref this.showAIProcessing, value);
        }

        /// <summary>
        /// Show review step
        /// </summary>
        public bool ShowReviewStep
        {
            get => this.showReviewStep;
            set => SetProperty(ref this.showReviewStep, value);
        }

        /// <summary>
        /// Show applying changes step
        /// </summary>
        public bool ShowApplyingChanges
        {
            get => this.showApplyingChanges;
            set => SetProperty(ref this.showApplyingChanges, value);
        }

        /// <summary>
        /// Show complete step
        /// </summary>
        public bool ShowCompleteStep
        {
            get => this.showCompleteStep;
            set => SetProperty(ref this.showCompleteStep, value);
        }

        /// <summary>
        /// Collection of surfaces in the drawing
        /// </summary>
        public ObservableCollection<C3DObjectItem> Surfaces
        {
            // Flat list of surface items; selection counts and the suggestion request read
            // IsSelected from here, not from the tree.
            get => this.surfaces;
            set => SetProperty(ref this.surfaces, value);
        }
        private ObservableCollection<C3DObjectItem> surfaces = new ObservableCollection<C3DObjectItem>();

        /// <summary>
        /// Collection of alignments in the drawing
        /// </summary>
        public ObservableCollection<C3DObjectItem> Alignments
        {
            // Holds alignments, their profiles and corridors together, so SelectedAlignmentsCount
            // and the toggle-all command cover all three kinds. Example: two alignments with three
            // profiles between them and one corridor give six items here.
            get => this.alignments;
            set => SetProperty(ref this.alignments, value);
        }
        private ObservableCollection<C3DObjectItem> alignments = new ObservableCollection<C3DObjectItem>();

        /// <summary>
        /// Collection of tree nodes for hierarchical display
        /// </summary>
        public ObservableCollection<RenamerTreeNode> ObjectTree
        {
            // Category nodes for the tree view; a category is only added when it has at least one
            // child.
            get => this.objectTree;
            set => SetProperty(ref this.objectTree, value);
        }
        private ObservableCollection<RenamerTreeNode> objectTree = new ObservableCollection<RenamerTreeNode>();

        /// <summary>
        /// Additional instructions for AI naming convention
        /// </summary>
        public string AdditionalInstructions
        {
            // Free text passed to GenerateSuggestionsAsync together with the selection; emptied by
            // ExecuteStartNewSession.
            get => this.additionalInstructions;
            set => SetProperty(ref this.additionalInstructions, value);
        }
        private string additionalInstructions = string.Empty;

        /// <summary>
        /// Count of selected surfaces
        /// </summary>
        public int SelectedSurfacesCount => Surfaces.Count(s => s.IsSelected);

        /// <summary>
        /// Count of selected alignments
        /// </summary>
        public int SelectedAlignmentsCount => Alignments.Count(a => a.IsSelected);

        /// <summary>
        /// Total count of selected objects
        /// </summary>
        public int TotalSelectedCount => SelectedSurfacesCount + SelectedAlignmentsCount;

        /// <summary>
        /// AI processing status message
        /// </summary>
        public string AIProcessingStatus
        {
            get => this.aiProcessingStatus;
            set => SetProperty(ref this.aiProcessingStatus, value);
        }
        private string aiProcessingStatus = string.Empty;

        /// <summary>
        /// Apply progress percentage (for progress bar)
        /// </summary>
        public int ApplyProgress
        {
            get => this.applyProgress;
            set => SetProperty(ref this.applyProgress, value);
        }

        /// <summary>
        /// Apply progress maximum value
        /// </summary>
        public int ApplyProgressMax
        {
            // Defaults to 100 and is set to the number of checked suggestions when applying, so
            // ApplyProgress counts items rather than percent. Example: 4 checked suggestions give
            // a maximum of 4, and the bar is half full after two are processed.
            get => this.applyProgressMax;
            set => SetProperty(ref this.applyProgressMax, value);
        }
        private int applyProgressMax = 100;

        /// <summary>
        /// Number of objects renamed so far
        /// </summary>
        public int ObjectsRenamed
        {
            get => this.objectsRenamed;
            set => SetProperty(ref this.objectsRenamed, value);
        }

        /// <summary>
        /// Total number of objects to rename
        /// </summary>
        public int TotalObjectsToRename
        {
            get => this.totalObjectsToRename;
            set => SetProperty(ref this.totalObjectsToRename, value);
        }

        /// <summary>
        /// Currently renaming object name
        /// </summary>
        public string CurrentObjectBeingRenamed
        {
            // Set for each suggestion during apply to a line naming its type, current name and
            // proposed name.
            get => this.currentObjectBeingRenamed;
            set => SetProperty(ref this.currentObjectBeingRenamed, value);
        }
        private string currentObjectBeingRenamed = string.Empty;

        /// <summary>
        /// Collection of naming suggestions from AI
        /// </summary>
        private List<NamingSuggestion> namingSuggestions = new List<NamingSuggestion>();

        /// <summary>
        /// Observable collection of suggestions for review
        /// </summary>
        public ObservableCollection<NamingSuggestion> SuggestionsForReview
        {
            // Refilled from namingSuggestions after each non-empty AI response;
            // ExecuteApplyRenaming renames only the entries whose IsSelected is set.
            get => this.suggestionsForReview;
            set => SetProperty(ref this.suggestionsForReview, value);
        }
        private ObservableCollection<NamingSuggestion> suggestionsForReview = new ObservableCollection<NamingSuggestion>();

        /// <summary>
        /// Count of selected suggestions
        /// </summary>
        public int SelectedSuggestionsCount => SuggestionsForReview.Count(s => s.IsSelected);

        /// <summary>
        /// Show debug console
        /// </summary>
        public bool ShowDebugConsole
        {
            // Flipped by ToggleDebugCommand; the log keeps growing whether or not the console is
            // shown.
            get => this.showDebugConsole;
            set => SetProperty(ref this.showDebugConsole, value);
        }

        /// <summary>
        /// Is debug console expanded
        /// </summary>
        public bool IsDebugExpanded
        {
            get => this.isDebugExpanded;
            set => SetProperty(ref this.isDebugExpanded, value);
        }
        private bool isDebugExpanded = true;

        /// <summary>
        /// Debug output text
        /// </summary>
        public string DebugOutput
        {
            // Grows by one line per LogDebug call and is only shortened by ExecuteClearDebug,
            // which replaces it with a single line.
            get => this.debugOutput;
            set => SetProperty(ref this.debugOutput, value);
        }
        private string debugOutput = "Debug console ready...\n";

        #endregion

        #region Commands

        /// <summary>
        /// Each command property builds its RelayCommand on first read and returns that same
        /// instance afterwards.
        /// </summary>
        public RelayCommand RefreshPaletteCommand =>
            this.refreshPaletteCommand ?? (this.refreshPaletteCommand = new RelayCommand(ExecuteRefreshPalette));

        public RelayCommand ToggleAllSurfacesCommand =>
            this.toggleAllSurfacesCommand ?? (this.toggleAllSurfacesCommand = new RelayCommand(ExecuteToggleAllSurfaces));

        public RelayCommand ToggleAllAlignmentsCommand =>
            this.toggleAllAlignmentsCommand ?? (this.toggleAllAlignmentsCommand = new RelayCommand(ExecuteToggleAllAlignments));

        /// <summary>
        /// The only command with a can-execute check; it is re-evaluated when the selection
        /// handlers and toggle commands call NotifyCanExecuteChanged.
        /// </summary>
        public RelayCommand GenerateSuggestionsCommand =>
            this.generateSuggestionsCommand ?? (this.generateSuggestionsCommand = new RelayCommand(ExecuteGenerateSuggestions, CanExecuteGenerateSuggestions));

        public RelayCommand BackToSelectionCommand =>
            this.backToSelectionCommand ?? (this.backToSelectionCommand = new RelayCommand(ExecuteBackToSelection));

        public RelayCommand ApplyRenamingCommand =>
            this.applyRenamingCommand ?? (this.applyRenamingCommand = new RelayCommand(ExecuteApplyRenaming));

        public RelayCommand StartNewSessionCommand =>
            this.startNewSessionCommand ?? (this.startNewSessionCommand = new RelayCommand(ExecuteStartNewSession));

        public RelayCommand OpenSettingsCommand =>
            this.openSettingsCommand ?? (this.openSettingsCommand = new RelayCommand(ExecuteOpenSettings));

        public RelayCommand ToggleDebugCommand =>
            this.toggleDebugCommand ?? (this.toggleDebugCommand = new RelayCommand(ExecuteToggleDebug));

        public RelayCommand ClearDebugCommand =>
            this.clearDebugCommand ?? (this.clearDebugCommand = new RelayCommand(ExecuteClearDebug));

        public RelayCommand CopyDebugCommand =>
            this.copyDebugCommand ?? (this.copyDebugCommand = new RelayCommand(ExecuteCopyDebug));

        #endregion

        #region Command Execution Methods

        /// <summary>
        /// Reloads the lists from the active drawing; the status set afterwards replaces the count
        /// message the load writes.
        /// </summary>
        private void ExecuteRefreshPalette()
        {
            LoadCivil3DObjects();
            StatusMessage = "Objects refreshed";
        }

        private void ExecuteToggleAllSurfaces()
        {
            // All returns true for an empty list as well as a fully checked one, so the toggle
            // clears everything only when every surface is checked and otherwise checks them all.
            // Example: three surfaces with one checked become three checked, and pressing again
            // clears all three.
            var allSelected = Surfaces.All(s => s.IsSelected);
            foreach (var surface in Surfaces)
            {
                // Each assignment also raises the item's own PropertyChanged, whose handler from
                // LoadCivil3DObjects refreshes the same counts.
                surface.IsSelected = !allSelected;
            }
            OnPropertyChanged(nameof(SelectedSurfacesCount));
            OnPropertyChanged(nameof(TotalSelectedCount));
            generateSuggestionsCommand?.NotifyCanExecuteChanged();
        }

        private void ExecuteToggleAllAlignments()
        {
            // Covers every item in Alignments, so profiles and corridors are checked or cleared
            // together with alignments.
            var allSelected = Alignments.All(a => a.IsSelected);
            foreach (var alignment in Alignments)
            {
                alignment.IsSelected = !allSelected;
            }
            OnPropertyChanged(nameof(SelectedAlignmentsCount));
            OnPropertyChanged(nameof(TotalSelectedCount));
            generateSuggestionsCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Enabled only when at least one item is checked across Surfaces and Alignments and no run
        /// is in progress.
        /// </summary>
        private bool CanExecuteGenerateSuggestions()
        {
            return TotalSelectedCount > 0 && !IsProcessing;
        }

        /// <summary>
        /// An async void handler bound to a RelayCommand, so every failure after the key check is
        /// handled by the catch below rather than returned to the caller.
        /// </summary>
        private async void ExecuteGenerateSuggestions()
        {
            // The run starts with a marker line in the debug log, matched at the end by a
            // completion marker or an error block.
            LogDebug("=== Generate Suggestions Started ===");

            // Check if API key is configured
            if (!SettingsManager.HasGeminiApiKey())
            {
                LogDebug("ERROR: No API key configured");
                var result = MessageBox.Show(
                    "Gemini API key is not configured. Would you like to configure it now?",
                    "API Key Required",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    ExecuteOpenSettings();
                }
                return;
            }

            // Enters the AI processing step. The finally block clears IsProcessing on every path
            // after this point, while the step flags are restored by the success or catch branch.
            IsProcessing = true;
            ShowSelectionStep = false;
            ShowAIProcessing = true;
            StatusMessage = "Generating AI suggestions...";
            AIProcessingStatus = "Preparing request...";

            try
            {
                // Collect selected objects
                var selectedObjects = new List<C3DObjectItem>();
                // Alignments also contains profiles and corridors, so any checked ones are sent to
                // the service alongside surfaces and alignments.
                selectedObjects.AddRange(Surfaces.Where(s => s.IsSelected));
                selectedObjects.AddRange(Alignments.Where(a => a.IsSelected));

                LogDebug($"Selected {selectedObjects.Count} objects:");
                foreach (var obj in selectedObjects)
                {
                    LogDebug($"  - {obj.ObjectType}: {obj.Name} (ID: {obj.ObjectId})");
                }

                AIProcessingStatus = "Connecting to Gemini AI...";
                LogDebug("Creating Gemini service...");

                // Get API key from settings
                var apiKey = SettingsManager.LoadGeminiApiKey();
                // Only the key length is logged, never the key text.
                LogDebug($"API key loaded (length: {apiKey.Length})");

                // Create Gemini service
                var geminiService = new GeminiNamingService(apiKey);

                // AIProcessingStatus is the text of the processing step, separate from
                // StatusMessage, and it moves through three stages before the await.
                AIProcessingStatus = "Analyzing objects and generating suggestions...";
                LogDebug("Sending request to Gemini API...");
                LogDebug("Additional instructions: " + (string.IsNullOrEmpty(AdditionalInstructions) ? "(none)" : AdditionalInstructions));

                // Generate suggestions using AI
                namingSuggestions = await geminiService.GenerateSuggestionsAsync(selectedObjects, AdditionalInstructions);

                LogDebug($"Received response from API");
                
                // Log raw response if available
                if (!string.IsNullOrEmpty(geminiService.LastRawResponse))
                {
                    LogDebug($"=== RAW API RESPONSE ===");
                    LogDebug(geminiService.LastRawResponse);
                    LogDebug($"=== END RAW RESPONSE ===");
                }

                // Log parsed response if available
                if (!string.IsNullOrEmpty(geminiService.LastParsedResponse))
                {
                    LogDebug($"=== EXTRACTED AI TEXT ===");
                    LogDebug(geminiService.LastParsedResponse);
                    LogDebug($"=== END EXTRACTED TEXT ===");
                }

                // The null-conditional keeps this log line from throwing when the service returns
                // null.
                LogDebug($"Suggestions count: {namingSuggestions?.Count ?? 0}");

                if (namingSuggestions != null && namingSuggestions.Count > 0)
                {
                    LogDebug($"Suggestions received successfully:");
                    foreach (var s in namingSuggestions)
                    {
                        LogDebug($"  - {s.CurrentName} -> {s.ProposedName}");
                        LogDebug($"    Reason: {s.Reasoning}");
                    }

                    // Populate the observable collection for the review step
                    SuggestionsForReview.Clear();
                    foreach (var suggestion in namingSuggestions)
                    {
                        SuggestionsForReview.Add(suggestion);
                    }
                    // SelectedSuggestionsCount is computed, so it has to be announced after the
                    // collection changes.
                    OnPropertyChanged(nameof(SelectedSuggestionsCount));
                }

                // A null or empty result is turned into an exception so it takes the same catch
                // path as service failures, sending the user back to selection with an error box.
                if (namingSuggestions == null || namingSuggestions.Count == 0)
                {
                    LogDebug("ERROR: No suggestions returned from AI service");
                    throw new Exception("No suggestions returned from AI service");
                }

                ShowAIProcessing = false;
                ShowReviewStep = true;
                // The count in the message comes from the service's list, not from
                // SelectedSuggestionsCount.
                StatusMessage = $"AI generated {namingSuggestions.Count} naming suggestions - Review and confirm";
                LogDebug("=== Generate Suggestions Completed Successfully ===");
            }
            catch (Exception ex)
            {
                LogDebug($"=== ERROR IN GENERATE SUGGESTIONS ===");
                LogDebug($"Exception Type: {ex.GetType().Name}");
                LogDebug($"Exception Message: {ex.Message}");
                if (ex.InnerException != null)
                {
                    LogDebug($"Inner Exception: {ex.InnerException.Message}");
                }
                LogDebug($"Stack Trace:\n{ex.StackTrace}");
                LogDebug($"=== END ERROR ===");

                // Returns to selection so the user can change the selection or instructions and
                // retry; earlier review items are left in SuggestionsForReview.
                ShowAIProcessing = false;
                ShowSelectionStep = true;
                StatusMessage = "Failed to generate suggestions";

                MessageBox.Show(
                    $"Failed to generate naming suggestions:\n\n{ex.Message}\n\nPlease check:\n" +
                    $"• Your API key is correct (Settings)\n" +
                    $"• You have internet connection\n" +
                    $"• You haven't exceeded API rate limits\n\n" +
                    $"Check the Debug Console (? button) for detailed error information.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Only switches steps; the suggestions stay until the next successful generation replaces
        /// them.
        /// </summary>
        private void ExecuteBackToSelection()
        {
            ShowReviewStep = false;
            ShowSelectionStep = true;
            StatusMessage = "Modify selection or instructions";
        }

        /// <summary>
        /// Renames every checked suggestion inside one document lock and one transaction. Each
        /// suggestion has its own try/catch, so an unparsable ID or a failed rename is logged and
        /// skipped while the rest continue. Only failures outside the loop, such as a missing
        /// active document, abort the transaction and send the user back to review.
        /// </summary>
        private async void ExecuteApplyRenaming()
        {
            LogDebug("=== Apply Renaming Started ===");
            
            ShowReviewStep = false;
            ShowApplyingChanges = true;
            IsProcessing = true;

            // Filter only selected suggestions from the review collection
            var selectedSuggestions = SuggestionsForReview.Where(s => s.IsSelected).ToList();

            // selectedSuggestions was taken with ToList before any await, which fixes which
            // suggestions this run processes.
            TotalObjectsToRename = selectedSuggestions.Count;
            ObjectsRenamed = 0;
            ApplyProgressMax = TotalObjectsToRename;
            StatusMessage = "Applying renaming changes...";

            LogDebug($"Renaming {TotalObjectsToRename} objects...");

            try
            {
                // Renames are written to whichever drawing is active when the command runs.
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    throw new Exception("No active document");
                }

                var db = doc.Database;
                var civilDoc = CivilDocument.GetCivilDocument(db);

                // Writing to the database from palette code outside a command needs the document
                // lock, which stays held across the awaits in the loop until the using block ends.
                using (doc.LockDocument())
                {
                    LogDebug("Document locked successfully");

                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            foreach (var suggestion in selectedSuggestions)
                            {
                                try
                                {
                                    // Shown in the applying step and logged, so the console
                                    // records which object each later error belongs to.
                                    CurrentObjectBeingRenamed = $"Renaming {suggestion.ObjectType}: {suggestion.CurrentName} -> {suggestion.ProposedName}";
                                    LogDebug($"Processing: {CurrentObjectBeingRenamed}");

                                    // Parse ObjectId to avoid format exceptions
                                    var objectIdString = suggestion.ObjectId.Trim('(', ')');
                                    var objId = new ObjectId(new IntPtr(long.Parse(objectIdString)));

                                    // If the ID does not open for write, the exception goes to the
                                    // per-suggestion catch and the loop moves on.
                                    var dbObj = tr.GetObject(objId, OpenMode.ForWrite);

                                    // ObjectType selects the expected class. A suggestion whose
                                    // type is none of these four strings, or whose object fails
                                    // the cast, leaves the drawing unchanged.
                                    if (suggestion.ObjectType == "Surface")
                                    {
                                        var surface = dbObj as Surface;
                                        if (surface != null)
                                        {
                                            var oldName = surface.Name;
                                            surface.Name = suggestion.ProposedName;
                                            LogDebug($"? Renamed surface: {oldName} -> {surface.Name}");
                                        }
                                    }
                                    else if (suggestion.ObjectType == "Alignment")
                                    {
                                        var alignment = dbObj as Alignment;
                                        if (alignment != null)
                                        {
                                            var oldName = alignment.Name;
                                            alignment.Name = suggestion.ProposedName;
                                            LogDebug($"? Renamed alignment: {oldName} -> {alignment.Name}");
                                        }
                                    }
                                    else if (suggestion.ObjectType == "Corridor")
                                    {
                                        var corridor = dbObj as Corridor;
                                        if (corridor != null)
                                        {
                                            var oldName = corridor.Name;
                                            corridor.Name = suggestion.ProposedName;
                                            LogDebug($"? Renamed corridor: {oldName} -> {corridor.Name}");
                                        }
                                    }
                                    else if (suggestion.ObjectType == "Profile")
                                    {
                                        var profile = dbObj as Profile;
                                        if (profile != null)
                                        {
                                            var oldName = profile.Name;
                                            profile.Name = suggestion.ProposedName;
                                            LogDebug($"? Renamed profile: {oldName} -> {profile.Name}");
                                        }
                                    }

                                    // ObjectsRenamed advances for each suggestion that reaches
                                    // here without an exception, whichever branch ran, and the bar
                                    // follows it. The 50 ms await after it yields to the UI while
                                    // the lock and transaction stay open.
                                    ObjectsRenamed++;
                                    ApplyProgress = ObjectsRenamed;

                                    // Small delay to make progress visible
                                    await System.Threading.Tasks.Task.Delay(50);
                                }
                                catch (Exception ex)
                                {
                                    // Per-item failures are logged only and do not stop the loop
                                    // or the commit.
                                    LogDebug($"? Failed to rename {suggestion.CurrentName}: {ex.Message}");
                                }
                            }

                            // Commits every rename made in the loop; suggestions that failed on
                            // their own never changed their objects.
                            tr.Commit();
                            LogDebug("Transaction committed successfully");
                        }
                        catch (Exception ex)
                        {
                            // Reached only by exceptions outside the per-suggestion catch.
                            // Aborting discards every rename from this run, then the rethrow sends
                            // control to the outer handler.
                            tr.Abort();
                            LogDebug($"Transaction aborted: {ex.Message}");
                            throw;
                        }
                    }

                    LogDebug("Document unlocked");
                }

                // Success path: the complete step reports ObjectsRenamed.
                ShowApplyingChanges = false;
                ShowCompleteStep = true;
                StatusMessage = $"Successfully renamed {ObjectsRenamed} objects";
                LogDebug($"=== Apply Renaming Completed: {ObjectsRenamed}/{TotalObjectsToRename} ===");
            }
            catch (Exception ex)
            {
                LogDebug($"=== ERROR IN APPLY RENAMING ===");
                LogDebug($"Exception: {ex.Message}");
                LogDebug($"Stack Trace: {ex.StackTrace}");
                // Failure returns to the review step with the same suggestions, so applying can be
                // tried again.
                ShowApplyingChanges = false;
                ShowReviewStep = true;
                StatusMessage = "Failed to apply renaming";

                MessageBox.Show(
                    $"Failed to rename objects:\n\n{ex.Message}\n\n" +
                    $"Renamed {ObjectsRenamed} of {TotalObjectsToRename} objects before error.\n" +
                    $"Check the Debug Console for details.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Resets to the selection step: selections, instructions and progress are cleared, then
        /// objects are reloaded so the current names are listed. SuggestionsForReview keeps its
        /// items until the next successful generation clears it.
        /// </summary>
        private void ExecuteStartNewSession()
        {
            ShowCompleteStep = false;
            ShowSelectionStep = true;

            // Clear selections
            foreach (var surface in Surfaces) surface.IsSelected = false;
            foreach (var alignment in Alignments) alignment.IsSelected = false;

            AdditionalInstructions = string.Empty;
            ObjectsRenamed = 0;
            ApplyProgress = 0;
            namingSuggestions.Clear();

            LoadCivil3DObjects();

            // Set after the reload so it replaces the load's count message.
            StatusMessage = "Ready for new session";
        }

        /// <summary>
        /// Opens the settings dialog modally. Only a true result updates the status and the help
        /// text, which depends on whether a naming convention file is now present.
        /// </summary>
        private void ExecuteOpenSettings()
        {
            var settingsView = new AISettingsDialog();
            bool? result = settingsView.ShowDialog();

            if (result == true)
            {
                // Settings were saved
                StatusMessage = "Settings saved - Ready to generate suggestions";
                OnPropertyChanged(nameof(NamingConventionHelpText));
            }
        }

        private void ExecuteToggleDebug()
        {
            // The message is logged after the flip, so it records the new state.
            ShowDebugConsole = !ShowDebugConsole;
            LogDebug($"Debug console {(ShowDebugConsole ? "opened" : "closed")}");
        }

        private void ExecuteClearDebug()
        {
            // Replaces the whole log with a single line instead of appending.
            DebugOutput = "Debug console cleared.\n";
        }

        private void ExecuteCopyDebug()
        {
            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard; the failure is logged instead of escaping the command.
                System.Windows.Clipboard.SetText(DebugOutput);
                LogDebug("Debug output copied to clipboard");
            }
            catch (Exception ex)
            {
                LogDebug($"Failed to copy to clipboard: {ex.Message}");
            }
        }

        /// <summary>
        /// Log message to debug console
        /// </summary>
        private void LogDebug(string message)
        {
            // Prefixes each line with a 24-hour time including milliseconds, as in "[14:05:09.042]
            // Document locked successfully". Reassigning DebugOutput raises PropertyChanged, so
            // the console updates on each call.
            var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            DebugOutput += $"[{timestamp}] {message}\n";
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Rebuilds both flat lists and the tree from the active drawing. With no active document
        /// it returns before clearing anything, so the previous lists stay on screen.
        /// </summary>
        private void LoadCivil3DObjects()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                StatusMessage = "No active document";
                return;
            }

            try
            {
                // Every item added below is created fresh and unselected, so any earlier selection
                // is lost on reload.
                Surfaces.Clear();
                Alignments.Clear();
                ObjectTree.Clear();

                // Create parent nodes
                var surfacesNode = new RenamerTreeNode { Name = "Surfaces", ObjectType = "Category", IsExpanded = true };
                var alignmentsNode = new RenamerTreeNode { Name = "Alignments", ObjectType = "Category", IsExpanded = true };

                // Load surfaces
                var surfaces = C3Dobjects.GetSurfaces(includeVolumeSurface: false);
                
                // Each surface gets two objects with the same name and ID text: a flat item in
                // Surfaces and a tree node under the Surfaces category.
                foreach (var surface in surfaces)
                {
                    var item = new C3DObjectItem
                    {
                        Name = surface.Name,
                        ObjectId = surface.ObjectId.ToString(),
                        ObjectType = "Surface",
                        IsSelected = false
                    };
                    // Keeps the surface count, the total and the generate command in step with
                    // this item's checkbox.
                    item.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(C3DObjectItem.IsSelected))
                        {
                            OnPropertyChanged(nameof(SelectedSurfacesCount));
                            OnPropertyChanged(nameof(TotalSelectedCount));
                            generateSuggestionsCommand?.NotifyCanExecuteChanged();
                        }
                    };
                    Surfaces.Add(item);

                    // Add to tree
                    var treeNode = new RenamerTreeNode
                    {
                        Name = surface.Name,
                        ObjectId = surface.ObjectId.ToString(),
                        ObjectType = "Surface",
                        IsSelected = false
                    };
                    // Tree checkbox changes are copied one way into the flat item, whose own
                    // handler then updates the counts; changing the flat item does not update the
                    // tree node.
                    treeNode.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(RenamerTreeNode.IsSelected))
                        {
                            item.IsSelected = treeNode.IsSelected;

                            // Notify display text changed for counts
                            surfacesNode.NotifyDisplayTextChanged();
                        }
                    };
                    surfacesNode.Children.Add(treeNode);
                }

                // Load alignments
                var alignments = C3Dobjects.GetAlignments(hasProfiles: false);
                
                // Each alignment gets a flat item and a tree node like a surface, plus child nodes
                // for its profiles.
                foreach (var alignment in alignments)
                {
                    var item = new C3DObjectItem
                    {
                        Name = alignment.Name,
                        ObjectId = alignment.ObjectId.ToString(),
                        ObjectType = "Alignment",
                        IsSelected = false
                    };
                    item.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(C3DObjectItem.IsSelected))
                        {
                            OnPropertyChanged(nameof(SelectedAlignmentsCount));
                            OnPropertyChanged(nameof(TotalSelectedCount));
                            generateSuggestionsCommand?.NotifyCanExecuteChanged();
                        }
                    };
                    Alignments.Add(item);

                    // Add to tree
                    var alignmentTreeNode = new RenamerTreeNode
                    {
                        Name = alignment.Name,
                        ObjectId = alignment.ObjectId.ToString(),
                        ObjectType = "Alignment",
                        IsSelected = false
                    };
                    alignmentTreeNode.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(RenamerTreeNode.IsSelected))
                        {
                            item.IsSelected = alignmentTreeNode.IsSelected;

                            // Notify display text changed for counts
                            alignmentsNode.NotifyDisplayTextChanged();
                        }
                    };

                    // Load profiles for this alignment
                    try
                    {
                        // A short read-only transaction per alignment lists its profiles. A
                        // failure is logged, only that alignment's profiles are missing, and the
                        // alignment node is still added to the tree below.
                        using (var tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            var alignmentObj = tr.GetObject(alignment.ObjectId, OpenMode.ForRead) as Alignment;
                            if (alignmentObj != null)
                            {
                                var profileIds = alignmentObj.GetProfileIds();
                                foreach (ObjectId profileId in profileIds)
                                {
                                    var profile = tr.GetObject(profileId, OpenMode.ForRead) as Profile;
                                    if (profile != null)
                                    {
                                        // Add profile to Alignments collection
                                        var profileItem = new C3DObjectItem
                                        {
                                            Name = profile.Name,
                                            ObjectId = profile.ObjectId.ToString(),
                                            ObjectType = "Profile",
                                            IsSelected = false
                                        };
                                        // Profile items only refresh TotalSelectedCount and the
                                        // command, but SelectedAlignmentsCount still includes them
                                        // on its next read because they are stored in Alignments.
                                        profileItem.PropertyChanged += (s, e) =>
                                        {
                                            if (e.PropertyName == nameof(C3DObjectItem.IsSelected))
                                            {
                                                OnPropertyChanged(nameof(TotalSelectedCount));
                                                generateSuggestionsCommand?.NotifyCanExecuteChanged();
                                            }
                                        };
                                        // The profile's tree node below gets an indented name
                                        // prefix and sits under its alignment's node rather than
                                        // directly under the category.
                                        Alignments.Add(profileItem);

                                        // Add to tree as child of alignment
                                        var profileTreeNode = new RenamerTreeNode
                                        {
                                            Name = $"  └ {profile.Name}",
                                            ObjectId = ((DBObject)profile).ObjectId.ToString(),
                                            ObjectType = "Profile",
                                            IsSelected = false
                                        };
                                        // A profile checkbox refreshes the parent alignment node's
                                        // display text, not the category's.
                                        profileTreeNode.PropertyChanged += (s, e) =>
                                        {
                                            if (e.PropertyName == nameof(RenamerTreeNode.IsSelected))
                                            {
                                                profileItem.IsSelected = profileTreeNode.IsSelected;

                                                // Notify display text changed for counts
                                                alignmentTreeNode.NotifyDisplayTextChanged();
                                            }
                                        };
                                        alignmentTreeNode.Children.Add(profileTreeNode);
                                    }
                                }
                            }
                            // Commits a transaction that only read objects, ending it before the
                            // next alignment opens its own.
                            tr.Commit();
                        }
                    }
                    catch (Exception profileEx)
                    {
                        LogDebug($"Error loading profiles for alignment {alignment.Name}: {profileEx.Message}");
                    }

                    // Added after its profiles, so the alignment node enters the tree with its
                    // children already attached.
                    alignmentsNode.Children.Add(alignmentTreeNode);
                }

                // Load corridors
                var corridorsNode = new RenamerTreeNode { Name = "Corridors", ObjectType = "Category", IsExpanded = true };
                // Corridors go into Alignments rather than a list of their own, and their items
                // only update TotalSelectedCount and the command.
                var corridors = C3Dobjects.GetCorridors();
                
                foreach (var corridor in corridors)
                {
                    var corridorItem = new C3DObjectItem
                    {
                        Name = corridor.Name,
                        ObjectId = corridor.ObjectId.ToString(),
                        ObjectType = "Corridor",
                        IsSelected = false
                    };
                    corridorItem.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(C3DObjectItem.IsSelected))
                        {
                            OnPropertyChanged(nameof(TotalSelectedCount));
                            generateSuggestionsCommand?.NotifyCanExecuteChanged();
                        }
                    };
                    Alignments.Add(corridorItem);

                    // Add to tree
                    var treeNode = new RenamerTreeNode
                    {
                        Name = corridor.Name,
                        ObjectId = corridor.ObjectId.ToString(),
                        ObjectType = "Corridor",
                        IsSelected = false
                    };
                    treeNode.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(RenamerTreeNode.IsSelected))
                        {
                            corridorItem.IsSelected = treeNode.IsSelected;

                            // Notify display text changed for counts
                            corridorsNode.NotifyDisplayTextChanged();
                        }
                    };
                    corridorsNode.Children.Add(treeNode);
                }

                // Add parent nodes to tree only if they have children
                if (surfacesNode.Children.Count > 0)
                {
                    // Empty categories are left out of the tree, so a drawing with no corridors
                    // shows only two categories.
                    ObjectTree.Add(surfacesNode);
                }
                if (alignmentsNode.Children.Count > 0)
                {
                    ObjectTree.Add(alignmentsNode);
                }
                if (corridorsNode.Children.Count > 0)
                {
                    ObjectTree.Add(corridorsNode);
                }

                // The counts are computed properties, so they are announced explicitly after the
                // lists are rebuilt.
                OnPropertyChanged(nameof(SelectedSurfacesCount));
                OnPropertyChanged(nameof(SelectedAlignmentsCount));
                OnPropertyChanged(nameof(TotalSelectedCount));

                // The alignment count comes from the list GetAlignments returned, and profiles are
                // counted by filtering Alignments. Example: 2 alignments, 3 profiles and 1
                // corridor give 2, 3 and 1 in the message while Alignments holds 6 items.
                var profileCount = Alignments.Count(item => item.ObjectType == "Profile");
                var corridorCount = corridors.Count;
                StatusMessage = $"Loaded {Surfaces.Count} surfaces, {alignments.Count} alignments, {profileCount} profiles, and {corridorCount} corridors";
            }
            catch (Exception ex)
            {
                // A failure while reading surfaces, alignments or corridors ends the load here.
                // Items added before the exception stay in the flat lists, and ObjectTree stays
                // empty because the categories are only added at the end.
                StatusMessage = "Error loading objects: " + ex.Message;
            }
        }

        #endregion

        /// <summary>
        /// Refresh palette data when document changes
        /// </summary>
        public override void RefreshPalette()
        {
            // Reloads from whichever drawing is now active, then replaces the load's count
            // message.
            LoadCivil3DObjects();
            StatusMessage = "Palette refreshed - Document changed";
        }

        /// <summary>
        /// Disposes the view model and releases resources
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed because all cleanup runs on this explicit path.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the view model and releases resources
        /// </summary>
        /// <param name="disposing">Whether to dispose managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing, and the base class's OnBeforeDispose runs
            // only when disposing is true.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Notify base class
                    this.OnBeforeDispose();
                }

                this.disposed = true;
            }
        }
    }
}
