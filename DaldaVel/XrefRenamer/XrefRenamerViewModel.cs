/*
 * Drives a palette that lists drawing files from a folder, reads the external references each one
 * holds, lets the user rewrite reference paths and names with find-and-replace, and writes those
 * edits back into the host drawings. Data moves one way. GetDwgsToEdit fills DwgsToEdit, and
 * GetRefsToEditWorker calls GetXrefs per drawing to append DrawingReference rows to RefsToEdit.
 * FindReplaceReferences then alters only each row's new path and name, and ApplyChangesConfirm
 * opens each affected host in a side database, changes its xref block records and saves it.
 * RefsToEdit is the state these steps share, so references must be loaded before find-and-replace
 * or apply has rows to act on. All work runs synchronously on the calling thread: the progress
 * helpers pump the message loop so bound controls repaint, and the Vis* properties pick which
 * palette panel is shown.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using LanleLin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace DaldaVel.XrefRenamer
{
    /// <summary>
    /// One instance holds the whole session (listed drawings, loaded reference rows and panel
    /// state), and all of it is kept between commands.
    /// </summary>
    public class XrefRenamerViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Drawings to read; GetDwgsToEdit either replaces this list or appends to it.
        /// </summary>
        private ObservableCollection<DrawingFile> dwgsToEdit;
        /// <summary>
        /// Host drawings for nested references, added by GetXrefs when nested references are
        /// requested; its newest entry is taken as the host of following nested rows.
        /// </summary>
        private List<DrawingFile> dwgsToEditXrefs;
        /// <summary>
        /// Reference rows shown for editing: GetXrefs appends to it, FindReplaceReferences edits
        /// it, and ApplyChangesConfirm replaces it with a sorted copy.
        /// </summary>
        private ObservableCollection<DrawingReference> refsToEdit;
        /// <summary>
        /// Assigned from refsToEdit by GetRefsToEditWorker once loading finishes.
        /// </summary>
        private ObservableCollection<DrawingReference> refsToEditOriginal;

        private string folderContainingDwgs;
        private bool searchSubFolders;
        private bool getNestedXrefs;
        /// <summary>
        /// Created anew on each folder pick in GetDwgsToEdit.
        /// </summary>
        private FolderBrowserDialog folderBrowserDialog1;

        private string statusMessage;

        /// <summary>
        /// The load panel (progress bar) and the select panel are shown alternately;
        /// ProgressBarDrawingsStart and ProgressBarDrawingsEnd swap them.
        /// </summary>
        private Visibility visDrawingsLoad = Visibility.Collapsed;
        private Visibility visDrawingsSelect = Visibility.Visible;

        /// <summary>
        /// Three editing panels, one visible at a time: apply-changes mode by default,
        /// find-and-replace mode, or the confirm step.
        /// </summary>
        private Visibility visFindReplaceMode = Visibility.Collapsed;
        private Visibility visApplyChangesMode = Visibility.Visible;
        private Visibility visApplyChangesConfirm = Visibility.Collapsed;

        /// <summary>
        /// Max is set to the item count of each run, so Value counts items rather than percent.
        /// </summary>
        private double progbarDrawingsLoadMin = 0;
        private double progbarDrawingsLoadMax = 100;
        private double progbarDrawingsLoadValue = 0;
        private string progbarMessage = "Loading Drawings";

        /// <summary>
        /// An empty find text makes FindReplaceReferences stop before replacing anything.
        /// </summary>
        private string findreplaceWhat = "";
        private string findreplaceWith = "";
        /// <summary>
        /// Choose whether find-and-replace touches new paths, new names or both; both start
        /// switched on.
        /// </summary>
        private bool findreplacePaths = true;
        private bool findreplaceNames = true;

        /// <summary>
        /// Starting with empty collections lets the count checks in the commands work before any
        /// folder is chosen.
        /// </summary>
        public XrefRenamerViewModel()
        {
            dwgsToEdit = new ObservableCollection<DrawingFile>();
            dwgsToEditXrefs = new List<DrawingFile>();
            refsToEdit = new ObservableCollection<DrawingReference>();
            refsToEditOriginal = new ObservableCollection<DrawingReference>();
            statusMessage = "Select Drawings to Get References From";
        }

        //Public Getters/Setters
        public ObservableCollection<DrawingFile> DwgsToEdit
        {
            get { return dwgsToEdit; }
            // Each setter stores the value and raises a change notification under the property's
            // name so bound controls reread it; the ObservableCollection properties also notify on
            // their own when items are added or removed.
            set { this.dwgsToEdit = value; OnPropertyChanged("DwgsToEdit"); }
        }

        public ObservableCollection<DrawingReference> RefsToEdit
        {
            get { return refsToEdit; }
            set { this.refsToEdit = value; OnPropertyChanged("RefsToEdit"); }
        }

        public ObservableCollection<DrawingReference> RefsToEditOriginal
        {
            get { return refsToEditOriginal; }
            set { this.refsToEditOriginal = value; OnPropertyChanged("RefsToEditOriginal"); }
        }

        /// <summary>
        /// Its setter notifies, but adding to the List itself raises no event, unlike the
        /// ObservableCollection properties.
        /// </summary>
        public List<DrawingFile> DwgsToEditXrefs
        {
            get { return dwgsToEditXrefs; }
            set { this.dwgsToEditXrefs = value; OnPropertyChanged("DwgsToEditXrefs"); }
        }

        public string FolderContainingDwgs
        {
            get { return folderContainingDwgs; }
            set { this.folderContainingDwgs = value; OnPropertyChanged("FolderContainingDwgs"); }
        }

        public bool SearchSubFolders
        {
            get { return searchSubFolders; }
            set { this.searchSubFolders = value; OnPropertyChanged("SearchSubFolders"); }
        }

        public bool GetNestedXrefs
        {
            get { return getNestedXrefs; }
            set { this.getNestedXrefs = value; OnPropertyChanged("GetNestedXrefs"); }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { this.statusMessage = value; OnPropertyChanged("StatusMessage"); }
        }

        public Visibility VisDrawingsLoad
        {
            get { return visDrawingsLoad; }
            set { this.visDrawingsLoad = value; OnPropertyChanged("VisDrawingsLoad"); }
        }

        public Visibility VisDrawingsSelect
        {
            get { return visDrawingsSelect; }
            set { this.visDrawingsSelect = value; OnPropertyChanged("VisDrawingsSelect"); }
        }

        public Visibility VisFindReplaceMode
        {
            get { return visFindReplaceMode; }
            set { this.visFindReplaceMode = value; OnPropertyChanged("VisFindReplaceMode"); }
        }

        public Visibility VisApplyChangesMode
        {
            get { return visApplyChangesMode; }
            set { this.visApplyChangesMode = value; OnPropertyChanged("VisApplyChangesMode"); }
        }

        public Visibility VisApplyChangesConfirm
        {
            get { return visApplyChangesConfirm; }
            set { this.visApplyChangesConfirm = value; OnPropertyChanged("VisApplyChangesConfirm"); }
        }

        public double ProgbarDrawingsLoadMin
        {
            get { return progbarDrawingsLoadMin; }
            set { this.progbarDrawingsLoadMin = value; OnPropertyChanged("ProgbarDrawingsLoadMin"); }
        }

        public double ProgbarDrawingsLoadMax
        {
            get { return progbarDrawingsLoadMax; }
            set { this.progbarDrawingsLoadMax = value; OnPropertyChanged("ProgbarDrawingsLoadMax"); }
        }

        public double ProgbarDrawingsLoadValue
        {
            get { return progbarDrawingsLoadValue; }
            set { this.progbarDrawingsLoadValue = value; OnPropertyChanged("ProgbarDrawingsLoadValue"); }
        }

        public string ProgbarMessage
        {
            get { return progbarMessage; }
            set { this.progbarMessage = value; OnPropertyChanged("ProgbarMessage"); }
        }

        public string FindReplaceWhat
        {
            get { return findreplaceWhat; }
            set { this.findreplaceWhat = value; OnPropertyChanged("FindReplaceWhat"); }
        }

        public string FindReplaceWith
        {
            get { return findreplaceWith; }
            set { this.findreplaceWith = value; OnPropertyChanged("FindReplaceWith"); }
        }

        public bool FindReplacePaths
        {
            get { return findreplacePaths; }
            set { this.findreplacePaths = value; OnPropertyChanged("FindReplacePaths"); }
        }

        public bool FindReplaceNames
        {
            get { return findreplaceNames; }
            set { this.findreplaceNames = value; OnPropertyChanged("FindReplaceNames"); }
        }

        public override void RefreshPalette()
        {
        }

        /// <summary>
        /// Each read builds a new RelayCommand that forwards to the method of the same name; it
        /// takes no parameter and can always execute.
        /// </summary>
        public RelayCommand GetDwgsToEditCommand
        {
            get { return new RelayCommand(() => GetDwgsToEdit()); }
        }

        /// <summary>
        /// Asks for a folder and adds every matching file in it to DwgsToEdit. If the list already
        /// holds entries, the user is asked first: Yes clears both the drawings and the loaded
        /// reference rows, while No keeps both and appends the new files.
        /// </summary>
        public void GetDwgsToEdit()
        {
            if (dwgsToEdit.Count > 0)
            {
                string messageBoxText = "Do you want to clear the current drawing list. 'No' will append drawings to list";
                string caption = "Drawing list clear?";
                MessageBoxButtons button = MessageBoxButtons.YesNo;
                DialogResult ruleResult = System.Windows.Forms.MessageBox.Show(messageBoxText, caption, button);
                if (ruleResult == DialogResult.Yes)
                {
                    dwgsToEdit.Clear();
                    refsToEdit.Clear();
                }
                else if (ruleResult == DialogResult.No)
                {
                }
            }

            folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select a directory containing dwgs to extract references from";
            folderBrowserDialog1.ShowNewFolderButton = false;
            // Cancelling the dialog ends the command, but a list cleared above stays cleared.
            DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                FolderContainingDwgs = folderBrowserDialog1.SelectedPath;
            }
            else
            {
                return;
            }
            folderBrowserDialog1.Dispose();

            // Only the chosen folder is searched unless SearchSubFolders is set, in which case its
            // whole tree is.
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            if (this.searchSubFolders == true)
            {
                searchOption = SearchOption.AllDirectories;
            }

            // The pattern matches any extension starting with .dw, so besides .dwg it also picks
            // up, for example, .dwt and .dws files.
            string[] fileDwgs = Directory.GetFiles(folderContainingDwgs, "*.dw*", searchOption);
            if (fileDwgs.Length > 0)
            {
                ProgressBarDrawingsStart(fileDwgs.Length);
                int i = 0;
                foreach (string fileDwg in fileDwgs)
                {
                    // The index is reported before the add, so the bar runs 0 to N-1 inside the
                    // loop and ProgressBarDrawingsEnd sets it to N.
                    ProgressBarDrawingsUpdate(i);
                    dwgsToEdit.Add(new DrawingFile(Path.GetFileName(fileDwg), fileDwg, true, false));
                    i++;
                }
                ProgressBarDrawingsEnd();
                // The count covers the whole list, including drawings kept from an earlier pick.
                this.StatusMessage = dwgsToEdit.Count.ToString() + " drawings found. Select desired drawings then press Get References";
            }
            else
            {
                this.StatusMessage = "No Drawings Found in selected path";
            }
        }

        public RelayCommand GetRefsToEditCommand
        {
            get { return new RelayCommand(() => GetRefsToEditWorker()); }
        }

        /// <summary>
        /// Reads the references of every listed drawing one after another through GetXrefs, which
        /// appends to RefsToEdit. Clearing the rows first keeps a second run from doubling them.
        /// Each drawing stores the ReadStatus it returned, so one that fails to open is marked
        /// Error while the rest still load.
        /// </summary>
        public void GetRefsToEditWorker()
        {
            if (dwgsToEdit.Count < 1)
            {
                this.StatusMessage = "No drawings are in the list. Please choose some drawings";
            }
            else
            {
                // The bar counts host drawings, not references.
                ProgressBarDrawingsStart(dwgsToEdit.Count);
                if (refsToEdit.Count > 0)
                {
                    refsToEdit.Clear();
                }
                int i = 0;
                foreach (DrawingFile dwgToEdit in dwgsToEdit)
                {
                    // Shows how many hosts are finished before this one, e.g. 0\5 while the first
                    // of five drawings is read.
                    this.StatusMessage = i.ToString() + "\\" + dwgsToEdit.Count.ToString() + " host drawings checked for references";
                    i++;
                    dwgToEdit.ReadStatus = GetXrefs(dwgToEdit, this.GetNestedXrefs);

                    ProgressBarDrawingsUpdate(i);
                }
                if (refsToEdit != null)
                {
                    this.refsToEditOriginal = refsToEdit;
                    this.StatusMessage = refsToEdit.Count.ToString() + " xrefs found in " + dwgsToEdit.Count.ToString() + " drawings. Now make reference changes and press Apply Changes";
                }
                else
                {
                    this.StatusMessage = 0.ToString() + " xrefs found in " + dwgsToEdit.Count.ToString() + " drawings. Chose some drawings that have references";
                }
                ProgressBarDrawingsEnd();
            }
        }

        /// <summary>
        /// Resets the bar to 0 of totalItems, shows the load panel in place of the select panel and
        /// calls DoEvents so this paints before the caller's blocking loop starts. Without the
        /// DoEvents calls in these helpers the palette would only repaint after the whole run.
        /// </summary>
        public void ProgressBarDrawingsStart(double totalItems)
        {
            this.ProgbarDrawingsLoadMin = 0;
            this.ProgbarDrawingsLoadMax = totalItems;
            this.ProgbarDrawingsLoadValue = 0;
            // For a run of 12 items this reads (0/12) Reading Drawings.
            this.ProgbarMessage = "(" + ProgbarDrawingsLoadMin.ToString() + "/" + this.progbarDrawingsLoadMax.ToString() + ") Reading Drawings";
            this.VisDrawingsLoad = Visibility.Visible;
            this.VisDrawingsSelect = Visibility.Collapsed;
            System.Windows.Forms.Application.DoEvents();
        }

        public void ProgressBarDrawingsUpdate(double currentItem)
        {
            this.ProgbarDrawingsLoadValue = currentItem;
            this.ProgbarMessage = "(" + ProgbarDrawingsLoadValue.ToString() + "/" + this.progbarDrawingsLoadMax.ToString() + ") Reading Drawings";
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Fills the bar, restores the select panel and puts the item count into the status, e.g.
        /// 12 Drawings Read after 12 items.
        /// </summary>
        public void ProgressBarDrawingsEnd()
        {
            this.ProgbarDrawingsLoadValue = progbarDrawingsLoadMax;
            this.ProgbarMessage = this.progbarDrawingsLoadMax.ToString() + " Drawings Read";
            // Overwrites any status set just before. GetRefsToEditWorker then replaces it again.
            this.StatusMessage = ProgbarMessage + ". Press Get References to load xrefs";
            this.VisDrawingsLoad = Visibility.Collapsed;
            this.VisDrawingsSelect = Visibility.Visible;
            System.Windows.Forms.Application.DoEvents();
        }

        public RelayCommand FindReplaceModeEnterCommand
        {
            get { return new RelayCommand(() => FindReplaceModeEnter()); }
        }

        /// <summary>
        /// Shows the find-and-replace panel and hides the other two; FindReplaceModeCancel returns
        /// to the default apply-changes panel.
        /// </summary>
        public void FindReplaceModeEnter()
        {
            this.VisFindReplaceMode = Visibility.Visible;
            this.VisApplyChangesMode = Visibility.Collapsed;
            this.VisApplyChangesConfirm = Visibility.Collapsed;
        }

        public RelayCommand FindReplaceModeCancelCommand
        {
            get { return new RelayCommand(() => FindReplaceModeCancel()); }
        }
        public void FindReplaceModeCancel()
        {
            this.VisFindReplaceMode = Visibility.Collapsed;
            this.VisApplyChangesMode = Visibility.Visible;
            this.VisApplyChangesConfirm = Visibility.Collapsed;
        }

        public RelayCommand FindReplaceReferencesCommand
        {
            get { return new RelayCommand(() => FindReplaceReferences()); }
        }
        /// <summary>
        /// Rewrites only each row's new path and new name and leaves its original values, so
        /// nothing changes on disk until ApplyChangesConfirm. Matching is a case-sensitive
        /// substring test, and Replace swaps every occurrence. Counts are per row, not per
        /// occurrence: finding A and replacing with B turns a path A\A.dwg into B\B.dwg and adds
        /// one to the path count.
        /// </summary>
        public void FindReplaceReferences()
        {
            // This guard matters because String.Replace throws when the text to find is empty.
            if (this.findreplaceWhat == "")
            {
                this.StatusMessage = "Please enter a value to find and replace";
            }
            else
            {
                int foundPathCount = 0;
                int foundNameCount = 0;
                foreach (DrawingReference reference in refsToEdit)
                {
                    if (this.FindReplacePaths == true)
                    {
                        if (reference.DrawingPathNew != null)
                        {
                            if (reference.DrawingPathNew.Contains(this.findreplaceWhat))
                            {
                                reference.DrawingPathNew = reference.DrawingPathNew.Replace(this.findreplaceWhat, this.findreplaceWith);
                                foundPathCount++;
                            }
                        }
                    }
                    if (this.FindReplaceNames == true)
                    {
                        if (reference.DrawingPathNew != null)
                        {
                            if (reference.ReferenceNameNew.Contains(this.findreplaceWhat))
                            {
                                reference.ReferenceNameNew = reference.ReferenceNameNew.Replace(this.findreplaceWhat, this.findreplaceWith);
                                foundNameCount++;
                            }
                        }
                    }
                }
                // Reports the two counts separately, e.g. 3 paths and 2 names have been updated.
                this.StatusMessage = foundPathCount.ToString() + " paths and " + foundNameCount.ToString() + " names have been updated. Press Apply Changes to confirm changes"; ;
            }
        }

        public RelayCommand ApplyChangesEnterCommand
        {
            get { return new RelayCommand(() => ApplyChangesEnter()); }
        }

        /// <summary>
        /// Only shows the confirm panel; the write itself happens in ApplyChangesConfirm.
        /// </summary>
        public void ApplyChangesEnter()
        {
            this.VisFindReplaceMode = Visibility.Collapsed;
            this.VisApplyChangesMode = Visibility.Collapsed;
            this.VisApplyChangesConfirm = Visibility.Visible;
        }

        public RelayCommand ApplyChangesCancelCommand
        {
            get { return new RelayCommand(() => ApplyChangesCancel()); }
        }
        /// <summary>
        /// Also called at the end of ApplyChangesConfirm to return to the default panel.
        /// </summary>
        public void ApplyChangesCancel()
        {
            this.VisFindReplaceMode = Visibility.Collapsed;
            this.VisApplyChangesMode = Visibility.Visible;
            this.VisApplyChangesConfirm = Visibility.Collapsed;
        }

        public RelayCommand ApplyChangesConfirmCommand
        {
            get { return new RelayCommand(() => ApplyChangesConfirm()); }
        }

        /// <summary>
        /// Writes edited rows back into their host drawings. Sorting the rows by host path groups
        /// each host's rows together. The outer loop finds a changed row and opens that row's host.
        /// The inner loop then handles that row and the ones after it for the same host, all in one
        /// transaction and one save.
        /// </summary>
        public void ApplyChangesConfirm()
        {
            //Sort refsToedit list by File path
            RefsToEdit = new ObservableCollection<DrawingReference>(refsToEdit.OrderBy(x => x.HostDrawing.DrawingPath));
            //Open a drawing
            string lastDrawingPath = "";
            for(int i= 0; i < refsToEdit.Count;i++)
            {
                // Unchanged rows are skipped, and a host whose rows are all unchanged is never
                // opened or saved.
                if(refsToEdit[i].DrawingPathChanged || refsToEdit[i].ReferenceNameChanged)
                {
                    lastDrawingPath = refsToEdit[i].HostDrawing.DrawingPath;

                    //Code to edit host file and save
                    XrefGraph totalXrefNodes = null;
                    // The host is read into a Database bound to no open document, so the file is
                    // edited without being opened in the editor.
                    using (Database hostDwg = new Database(true, true))
                    {
                        try // read the xrefs from the host database
                        {
                            // ResolveXrefs loads the references so that the graph built next lists
                            // them.
                            hostDwg.ReadDwgFile(refsToEdit[i].HostDrawing.DrawingPath, FileOpenMode.OpenForReadAndAllShare, false, null);
                            hostDwg.ResolveXrefs(true, false);
                            // Ghost nodes are left out of this graph, whereas GetXrefs includes
                            // them.
                            totalXrefNodes = hostDwg.GetHostDwgXrefGraph(false);
                            
                            if (totalXrefNodes != null)
                            {
                                using (Transaction acTrans = hostDwg.TransactionManager.StartTransaction())
                                {
                                    //loop through all xrefs for that drawing
                                    for (int m = i; m < refsToEdit.Count; m++)
                                    {
                                        // Rows are sorted by host path, so the first row of
                                        // another host means this host has no later rows.
                                        if (refsToEdit[m].HostDrawing.DrawingPath == lastDrawingPath)
                                        {
                                            if (refsToEdit[m].DrawingPathChanged || refsToEdit[m].ReferenceNameChanged)
                                            {
                                                // Node 0 is the host itself, so the search starts at
                                                // 1 and takes the first node whose block record name
                                                // equals the row's original reference name.
                                                for (int j = 1; j < totalXrefNodes.NumNodes; j++)
                                                {
                                                    XrefGraphNode xNode = totalXrefNodes.GetXrefNode(j);

                                                    // Opened for write inside the transaction so that
                                                    // both path and name can be changed.
                                                    BlockTableRecord btr = xNode.BlockTableRecordId.GetObject(OpenMode.ForWrite) as BlockTableRecord;

                                                    if (btr.Name == refsToEdit[m].ReferenceName)
                                                    {
                                                        if (refsToEdit[m].DrawingPathChanged)
                                                        {
                                                            btr.PathName = refsToEdit[m].DrawingPathNew; //this is the change
                                                        }

                                                        if (refsToEdit[m].ReferenceNameChanged)
                                                        {
                                                            btr.Name = refsToEdit[m].ReferenceNameNew;
                                                        }
                                                        // The status is set on the row object; a row whose
                                                        // name matches no node keeps its old status.
                                                        refsToEdit[m].Status = "Updated!";
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Setting i to m-1 lets the outer loop's i++ resume at
                                            // m. With sorted rows A, A, B: i=0 opens A, m=0 and 1
                                            // are handled, m=2 is B, so i becomes 1 and the next
                                            // pass starts at 2 with host B.
                                            i = m - 1; break;
                                        }
                                    }
                                    // Committing before SaveAs puts the edits into the database
                                    // that gets written.
                                    acTrans.Commit();
                                }
                            }
                            // Saved over the host's own path in the AC1032 format, replacing the
                            // file read above; this runs even when no graph was returned.
                            hostDwg.SaveAs(lastDrawingPath, DwgVersion.AC1032);
                            hostDwg.Dispose();
                        }
                        catch (System.Exception ex)
                        {
                            // A failure here only updates the status text. The loop then continues
                            // with the next host.
                            this.StatusMessage = "Failed to read xrefs - " + ex.Message;
                        }
                    }
                }
            }
            // Returns the palette to the apply-changes panel whether or not any host was written.
            this.ApplyChangesCancel();
        }
        /// <summary>
        /// Resolves pathToCheck against the folder of currentFile and tests whether a file exists
        /// there. Path.Combine returns a rooted pathToCheck unchanged, so absolute paths are tested
        /// as they are. A relative ..\X\R.dwg from a host in folder D\H becomes D\H\..\X\R.dwg,
        /// which GetFullPath normalises to D\X\R.dwg.
        /// </summary>
        public bool FileExists(string currentFile, string pathToCheck)
        {
            string currentPath = Path.GetDirectoryName(currentFile);
            string combindedPath = Path.Combine(currentPath, pathToCheck);
            string fullPath = Path.GetFullPath(combindedPath);
            if (!File.Exists(fullPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens file in a side database, walks its resolved xref graph and appends one
        /// DrawingReference per listed node to RefsToEdit. It returns Error if the file can't be
        /// read and Read otherwise. Nested references are listed only when getNestedXrefs is true;
        /// otherwise only the host's direct references appear. Rows are gathered in a local list
        /// and moved to the collection at the end.
        /// </summary>
        public ReadStatus GetXrefs(DrawingFile file, bool getNestedXrefs=false)
        {
            List<DrawingReference> xrefsList = new List<DrawingReference>();
            using (var xrefDwg = new Database(true, true))
            {
                XrefGraph totalXrefNodes = null;
                try // read the xrefs from the host database
                {
                    //Read File without showing
                    xrefDwg.ReadDwgFile(file.DrawingPath, FileShare.Read, false, null);
                    xrefDwg.ResolveXrefs(true, false);
                    totalXrefNodes = xrefDwg.GetHostDwgXrefGraph(true);
                }
                catch (System.Exception ex)
                {
                    // None of this host's rows are added, and the caller's next progress text
                    // replaces this message.
                    this.StatusMessage = "Failed to read xrefs - " + ex.Message;
                    return ReadStatus.Error;
                }

                if (totalXrefNodes != null)
                {
                    using (var xt = xrefDwg.TransactionManager.StartTransaction())
                    {
                        //loop through all drawings
                        //Start at 1 (index of outermost drawing - ignore that one)
                        //Outermost drawing is 0 index
                        //Drawings loaded in at second level are 1 index
                        //those nested in that drawing are 2 index
                        //etc...
                        for (int i = 1; i < totalXrefNodes.NumNodes; i++)
                        {
                            DrawingFile fileWithXref = null;
                            string refName="";
                            string refPath = null;
                            string refStatus = null;
                            // These defaults stand when the node's block record is not an external
                            // reference: no path, and overlay true.
                            bool isOverlay = true;
                            bool isNested = false;

                            XrefGraphNode xNode = totalXrefNodes.GetXrefNode(i);

                            //Assigns refName and determines Nested file and filePathToEdit during write loop
                            refName = xNode.Name;

                            BlockTableRecord btr = (BlockTableRecord)xNode.BlockTableRecordId.GetObject(OpenMode.ForRead);
                            if (btr.IsFromExternalReference)
                            {
                                refPath = btr.PathName;
                                if (btr.IsFromOverlayReference)
                                {
                                    isOverlay = true;
                                }
                                else
                                {
                                    isOverlay = false;
                                }
                            }

                            // The status comes from whether the stored path resolves to a file
                            // relative to the host, not from the resolve step above.
                            if(FileExists(file.DrawingPath, refPath))
                            {
                                refStatus = "Resolved";
                            }
                            else
                            {
                                refStatus = "File Not Found";
                            }

                            // Only nested nodes without a Database take this branch; every other
                            // node, including nested ones that have a Database, is attributed to
                            // the host file itself.
                            if (xNode.IsNested && getNestedXrefs && xNode.Database == null)
                            {
                                isNested = true;
                                //loop backwards through loaded xrefs to see which one has this one nested
                                for (int h = 1; h <= i; h++)
                                {
                                    if (totalXrefNodes.GetXrefNode(i - h).IsNested == false)
                                    {
                                        if (h < 2)
                                        {
                                            // Graph node k sits at xrefsList index k-1 because
                                            // node 0 is never listed. With getNestedXrefs true
                                            // every earlier node was added, so node 3 is
                                            // xrefsList[2].
                                            dwgsToEditXrefs.Add(new DrawingFile(xrefsList[(i - h) - 1].ReferenceName, xrefsList[(i - h) - 1].DrawingPath, true, true));
                                        }
                                        // The loop doesn't break, so this is reassigned for each
                                        // non-nested node found; while DwgsToEditXrefs is empty
                                        // the host file itself is used.
                                        fileWithXref = dwgsToEditXrefs.Count > 0 ? dwgsToEditXrefs.Last() : file;
                                    }
                                }
                            }
                            else
                            {
                                fileWithXref = file;
                            }

                            // A node is listed when it is direct, or when nested references were
                            // requested.
                            if (xNode.IsNested == false | getNestedXrefs == true)
                            {
                                xrefsList.Add(new DrawingReference(fileWithXref, refPath, refName, isOverlay, isNested, refStatus));
                            }
                        }
                    }
                }

                xrefDwg.Dispose();
            }
            //This is to move from list to ObservableCollection
            if (xrefsList != null)
            {
                // Each Add raises a collection change, so the bound list grows as each host
                // finishes.
                foreach (DrawingReference dwgRef in xrefsList)
                {
                    refsToEdit.Add(dwgRef);
                }
            }

            // Also returned when the graph was null and no rows were added.
            return ReadStatus.Read;
        }
        /// <summary>
        /// Explicit interface implementation that forwards to the base class's Dispose.
        /// </summary>
        void IDisposable.Dispose() => base.Dispose();

        /// <summary>
        /// Wraps an action that takes the command parameter, plus an optional predicate; CanExecute
        /// returns true when no predicate is given.
        /// </summary>
        public class DelegateCommand : ICommand
        {
            readonly Predicate<object> _canExecute;
            readonly Action<object> _execute;
            /// <summary>
            /// Chains to the two-argument constructor with no predicate.
            /// </summary>
            public DelegateCommand(Action<object> execute) : this(execute, null)
            {
                _execute = execute;
            }

            public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public bool CanExecute(object parameter)
            {
                if (_canExecute == null) return true; else return _canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                _execute(parameter);
            }
            public event EventHandler CanExecuteChanged;
        }
    }
}
