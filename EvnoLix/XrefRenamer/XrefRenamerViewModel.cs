/*
 * Collects drawing files from a chosen folder, opens each one in memory to list its external
 * references, lets the user find and replace text in their new paths and names, and then writes
 * those edits back into each host file. GetDwgsToEdit fills DwgsToEdit. GetRefsToEditWorker then
 * calls GetXrefs for each drawing, which appends to refsToEdit and, for nested references, to
 * dwgsToEditXrefs. FindReplaceReferences edits only the in-memory New values. ApplyChangesConfirm
 * sorts references by host, opens each host, renames and repaths its xref blocks, and saves the
 * file. The Vis properties decide which panel is shown, and the progress-bar helpers pump the
 * message loop so the view repaints while these synchronous loops run.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using RaldeZa;
using File = System.IO.File;
using Path = System.IO.Path;
using Visibility = System.Windows.Visibility;
using Forms = System.Windows.Forms;

namespace EvnoLix.XrefRenamer
{
    public class XrefRenamerViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Host drawings shown for selection; GetRefsToEditWorker passes each entry to GetXrefs and
        /// stores the returned ReadStatus on it.
        /// </summary>
        ObservableCollection<DrawingFile> dwgsToEdit;
        /// <summary>
        /// Receives a DrawingFile for each parent reference that GetXrefs finds above a nested
        /// reference, so the nested entry can name that parent as its host.
        /// </summary>
        List<DrawingFile> dwgsToEditXrefs;
        ObservableCollection<DrawingReference> refsToEdit;
        /// <summary>
        /// GetRefsToEditWorker assigns this the same collection instance as refsToEdit, so it
        /// follows later edits rather than holding a separate copy.
        /// </summary>
        ObservableCollection<DrawingReference> refsToEditOriginal;
        string folderContainingDwgs;
        bool searchSubFolders;
        bool getNestedXrefs;
        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

        string statusMessage;
        /// <summary>
        /// Starts Hidden; ProgressBarDrawingsStart shows it and ProgressBarDrawingsEnd hides it
        /// again.
        /// </summary>
        Visibility visDrawingsLoad = Visibility.Hidden;
        /// <summary>
        /// Left at the enum's zero value, Visible, so the selection panel shows from the start.
        /// </summary>
        Visibility visDrawingsSelect;
        Visibility visFindReplaceMode = Visibility.Hidden;
        /// <summary>
        /// Also starts at Visible, so the apply-changes panel is the initial mode of the three edit
        /// panels.
        /// </summary>
        Visibility visApplyChangesMode;
        Visibility visApplyChangesConfirm = Visibility.Hidden;
        double progbarDrawingsLoadMin;
        /// <summary>
        /// Holds 100 only until ProgressBarDrawingsStart replaces it with the item count.
        /// </summary>
        double progbarDrawingsLoadMax = 100;
        double progbarDrawingsLoadValue;
        string progbarMessage = "Loading Drawings";

        /// <summary>
        /// An empty search text makes FindReplaceReferences stop before it touches any reference.
        /// </summary>
        string findreplaceWhat = "";
        string findreplaceWith = "";
        /// <summary>
        /// Both flags start true, so a replace touches paths and names unless the user clears one
        /// of them.
        /// </summary>
        bool findreplacePaths = true;
        bool findreplaceNames = true;

        /// <summary>
        /// All three collections are created here, so the Count checks in the commands have a list
        /// to read even before any drawings are loaded.
        /// </summary>
        public XrefRenamerViewModel()
        {
            dwgsToEdit = new ObservableCollection<DrawingFile>();
            dwgsToEditXrefs = new List<DrawingFile>();
            refsToEdit = new ObservableCollection<DrawingReference>();
            refsToEditOriginal = new ObservableCollection<DrawingReference>();
            statusMessage = "Select Drawings to Get References From";
        }
        public ObservableCollection<DrawingFile> DwgsToEdit
        {
            get { return dwgsToEdit; }
            // Replacing the collection raises the change notification, so the bound list rebinds
            // to the new instance.
            set { dwgsToEdit = value; OnPropertyChanged("DwgsToEdit"); }
        }
        public ObservableCollection<DrawingReference> RefsToEdit
        {
            get { return refsToEdit; }
            set { refsToEdit = value; OnPropertyChanged("RefsToEdit"); }
        }
        public ObservableCollection<DrawingReference> RefsToEditOriginal
        {
            get { return refsToEditOriginal; }
            set { refsToEditOriginal = value; OnPropertyChanged("RefsToEditOriginal"); }
        }
        public List<DrawingFile> DwgsToEditXrefs
        {
            get { return dwgsToEditXrefs; }
            set { dwgsToEditXrefs = value; OnPropertyChanged("DwgsToEditXrefs"); }
        }
        public string FolderContainingDwgs
        {
            get { return folderContainingDwgs; }
            set { folderContainingDwgs = value; OnPropertyChanged("FolderContainingDwgs"); }
        }
        public bool SearchSubFolders
        {
            get { return searchSubFolders; }
            set { searchSubFolders = value; OnPropertyChanged("SearchSubFolders"); }
        }
        public bool GetNestedXrefs
        {
            get { return getNestedXrefs; }
            set { getNestedXrefs = value; OnPropertyChanged("GetNestedXrefs"); }
        }
        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; OnPropertyChanged("StatusMessage"); }
        }
        public Visibility VisDrawingsLoad
        {
            get { return visDrawingsLoad; }
            set { visDrawingsLoad = value; OnPropertyChanged("VisDrawingsLoad"); }
        }
        public Visibility VisDrawingsSelect
        {
            get { return visDrawingsSelect; }
            set { visDrawingsSelect = value; OnPropertyChanged("VisDrawingsSelect"); }
        }
        public Visibility VisFindReplaceMode
        {
            get { return visFindReplaceMode; }
            set { visFindReplaceMode = value; OnPropertyChanged("VisFindReplaceMode"); }
        }
        public Visibility VisApplyChangesMode
        {
            get { return visApplyChangesMode; }
            set { visApplyChangesMode = value; OnPropertyChanged("VisApplyChangesMode"); }
        }
        public Visibility VisApplyChangesConfirm
        {
            get { return visApplyChangesConfirm; }
            set { visApplyChangesConfirm = value; OnPropertyChanged("VisApplyChangesConfirm"); }
        }
        /// <summary>
        /// Min, Max and Value feed the progress bar and are set only through the three
        /// ProgressBarDrawings methods below.
        /// </summary>
        public double ProgbarDrawingsLoadMin
        {
            get { return progbarDrawingsLoadMin; ; }
            set { progbarDrawingsLoadMin = value; OnPropertyChanged("ProgbarDrawingsLoadMin"); }
        }
        public double ProgbarDrawingsLoadMax
        {
            get { return progbarDrawingsLoadMax; ; }
            set { progbarDrawingsLoadMax = value; OnPropertyChanged("ProgbarDrawingsLoadMax"); }
        }
        public double ProgbarDrawingsLoadValue
        {
            get { return progbarDrawingsLoadValue; ; }
            set { progbarDrawingsLoadValue = value; OnPropertyChanged("ProgbarDrawingsLoadValue"); }
        }
        public string ProgbarMessage
        {
            get { return progbarMessage; ; }
            set { progbarMessage = value; OnPropertyChanged("ProgbarMessage"); }
        }
        public string FindReplaceWhat
        {
            get { return findreplaceWhat; ; }
            set { findreplaceWhat = value; OnPropertyChanged("FindReplaceWhat"); }
        }
        public string FindReplaceWith
        {
            get { return findreplaceWith; ; }
            set { findreplaceWith = value; OnPropertyChanged("FindReplaceWith"); }
        }
        public bool FindReplacePaths
        {
            get { return findreplacePaths; ; }
            set { findreplacePaths = value; OnPropertyChanged("FindReplacePaths"); }
        }
        public bool FindReplaceNames
        {
            get { return findreplaceNames; ; }
            set { findreplaceNames = value; OnPropertyChanged("FindReplaceNames"); }
        }

        /// <summary>
        /// Does nothing: the palette's state lives in the bound collections and properties, which
        /// notify the view themselves.
        /// </summary>
        public override void RefreshPalette()
        {
        }


        /// <summary>
        /// Communtity MVVM Toolkit button actions
        /// </summary>
        public RelayCommand GetDwgsToEditCommand
        {
            // Each read creates a new RelayCommand without a can-execute check, so the bound
            // button is always enabled.
            get { return new RelayCommand(GetDwgsToEdit); }
        }
        public void GetDwgsToEdit()
        {
            // Asks only when drawings are already listed. Yes clears both drawings and references,
            // and No keeps them so the new files are appended.
            if (dwgsToEdit.Count > 0)
            {
                string messageBoxText = "Do you want to clear the current drawing list. 'No' will append drawings to list";
                string caption = "Drawing list clear?";
                System.Windows.Forms.MessageBoxButtons button = System.Windows.Forms.MessageBoxButtons.YesNo;
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(messageBoxText, caption, button);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    dwgsToEdit.Clear();
                    refsToEdit.Clear();
                }
                else
                {
                }
            }
            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select a directory containing dwgs to extract references from";
            folderBrowserDialog1.ShowNewFolderButton = false;
            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FolderContainingDwgs = folderBrowserDialog1.SelectedPath;
            }
            else
            {
                // Cancelling the folder dialog leaves the list and status unchanged.
                return;
            }
            folderBrowserDialog1.Dispose();
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            if (searchSubFolders) { searchOption = SearchOption.AllDirectories; }
            // With the wildcard "*.dw*", any extension that starts with .dw matches, so .dwt or
            // .dws files are listed alongside .dwg files. SearchSubFolders extends the search to
            // nested folders.
            string[] drawings = Directory.GetFiles(folderContainingDwgs, "*.dw*", searchOption);

            if (drawings.Length != 0)
            {
                ProgressBarDrawingsStart(drawings.Length);
                int i = 0;
                foreach (string drawing in drawings)
                {
                    // The counter is incremented before the update, so with 3 files the bar reads
                    // 1/3, 2/3 and then 3/3.
                    i++;
                    ProgressBarDrawingsUpdate(i);
                    DwgsToEdit.Add(new DrawingFile(Path.GetFileName(drawing), drawing, true, false));
                }


                ProgressBarDrawingsEnd();
                // Overwrites the message set by ProgressBarDrawingsEnd. When files were appended,
                // the count includes the entries that were kept.
                StatusMessage = DwgsToEdit.Count.ToString() + " drawings found. Select desired drawings then press Get References";
            }
            else { StatusMessage = "No Drawings Found in selected path"; }
            

        }

        public RelayCommand GetRefsToEditCommand {
            get { return new RelayCommand(GetRefsToEditWorker); }
        }
        /// <summary>
        /// Rebuilds the reference list from scratch: it clears refsToEdit, then lets GetXrefs
        /// append each drawing's references in list order.
        /// </summary>
        public void GetRefsToEditWorker()
        {
            if (dwgsToEdit.Count < 1)
            {
                statusMessage = "No drawings are in the list. Please choose some drawings";
                return;
            }
            ProgressBarDrawingsStart(dwgsToEdit.Count);
            if (refsToEdit.Count > 0) { refsToEdit.Clear(); }
            int count = 0;
            foreach(DrawingFile file in dwgsToEdit)
            {
                // The message is built before the counter increments, so it shows 0\N while the
                // first drawing is being read.
                StatusMessage = count.ToString() + "\\" + dwgsToEdit.Count.ToString() + " host drawings checked for references";
                ++count;
                // Besides returning Error or Read, GetXrefs appends directly to refsToEdit and may
                // add entries to dwgsToEditXrefs.
                file.ReadStatus = GetXrefs(file, getNestedXrefs);
                ProgressBarDrawingsUpdate(count);
            }
            if(refsToEdit != null) { refsToEditOriginal = refsToEdit;
                statusMessage = refsToEdit.Count.ToString() + " xrefs found in " + dwgsToEdit.Count.ToString() + " drawings. Now make reference changes and press Apply Changes"; }
            else { statusMessage = 0.ToString() + " xrefs found in " + dwgsToEdit.Count.ToString() + " drawings. Chose some drawings that have references"; }
                
            // ProgressBarDrawingsEnd then sets StatusMessage to "N Drawings Read. Press Get
            // References to load xrefs".
            ProgressBarDrawingsEnd();
        }

        /// <summary>
        /// Resets the range to 0 through totalItems and swaps the selection panel for the loading
        /// panel. DoEvents lets the view render this before the caller's blocking loop starts, for
        /// example showing "(0/5) Reading Drawings".
        /// </summary>
        public void ProgressBarDrawingsStart(double totalItems)
        {
            ProgbarDrawingsLoadMin = 0;
            ProgbarDrawingsLoadMax = totalItems;
            ProgbarDrawingsLoadValue = 0;
            ProgbarMessage = "(" + ProgbarDrawingsLoadMin.ToString() + "/" + progbarDrawingsLoadMax.ToString() + ") Reading Drawings";
            VisDrawingsLoad = Visibility.Visible;
            VisDrawingsSelect = Visibility.Hidden;
            Forms.Application.DoEvents();
        }
        /// <summary>
        /// Called once per item with a count starting at 1, and repaints through DoEvents because
        /// the caller holds the UI thread.
        /// </summary>
        public void ProgressBarDrawingsUpdate(double currentItem)
        {
            ProgbarDrawingsLoadValue = currentItem;
            ProgbarMessage = "(" + ProgbarDrawingsLoadValue.ToString() + "/" + progbarDrawingsLoadMax.ToString() + ") Reading Drawings";
            Forms.Application.DoEvents();
        }
        /// <summary>
        /// Fills the bar to Max, writes the final message, and swaps the loading panel back for the
        /// selection panel.
        /// </summary>
        public void ProgressBarDrawingsEnd()
        {
            ProgbarDrawingsLoadValue = progbarDrawingsLoadMax;
            ProgbarMessage = progbarDrawingsLoadMax.ToString() + " Drawings Read";
            StatusMessage = ProgbarMessage + ". Press Get References to load xrefs";
            VisDrawingsLoad = Visibility.Hidden;
            VisDrawingsSelect = Visibility.Visible;
            Forms.Application.DoEvents();
        }

        public RelayCommand FindReplaceModeEnterCommand {
            get { return new RelayCommand(FindReplaceModeEnter); }
        }
        /// <summary>
        /// Each of the mode methods below leaves exactly one of the three edit panels Visible; this
        /// one shows the find-and-replace panel.
        /// </summary>
        public void FindReplaceModeEnter()
        {
            VisFindReplaceMode = Visibility.Visible;
            VisApplyChangesMode = Visibility.Hidden;
            VisApplyChangesConfirm = Visibility.Hidden;
        }

        public RelayCommand FindReplaceModeCancelCommand {
            get { return new RelayCommand(FindReplaceModeCancel); }
        }
        /// <summary>
        /// Returns from find-and-replace to the apply-changes panel without changing any reference.
        /// </summary>
        public void FindReplaceModeCancel()
        {
            VisFindReplaceMode = Visibility.Hidden;
            VisApplyChangesMode = Visibility.Visible;
            VisApplyChangesConfirm = Visibility.Hidden;
        }

        public RelayCommand FindReplaceReferencesCommand {
            get { return new RelayCommand(FindReplaceReferences); }
        }

        /// <summary>
        /// Only the New path and name are rewritten, so the originals stay available for matching
        /// in ApplyChangesConfirm. Contains and Replace are case-sensitive and replace every
        /// occurrence; for example, "C:\Old\a.dwg" with "Old" replaced by "New" becomes
        /// "C:\New\a.dwg" and counts as one path updated.
        /// </summary>
        public void FindReplaceReferences() {
            // Required because string.Replace throws on an empty search value.
            if(findreplaceWhat == "") { statusMessage = "Please enter a value to find and replace"; return; }
            int pathsUpdated = 0;
            int namesUpdated = 0;
            foreach (DrawingReference reference in refsToEdit)
            {
                // References without a path or name are skipped, so Contains is never called on
                // null.
                if(findreplacePaths && reference.DrawingPathNew != null && reference.DrawingPathNew.Contains(findreplaceWhat))
                {
                    reference.DrawingPathNew = reference.DrawingPathNew.Replace(findreplaceWhat, findreplaceWith);
                    pathsUpdated++;
                }
                if (findreplaceNames && reference.ReferenceNameNew != null && reference.ReferenceNameNew.Contains(findreplaceWhat))
                {
                    reference.ReferenceNameNew = reference.ReferenceNameNew.Replace(findreplaceWhat, findreplaceWith);
                    namesUpdated++;
                }
            }
            StatusMessage = pathsUpdated.ToString() + " paths and " + namesUpdated.ToString() + " names have been updated. Press Apply Changes to confirm changes";
        }


        public RelayCommand ApplyChangesEnterCommand {
            get { return new RelayCommand(ApplyChangesEnter); }
        }
        /// <summary>
        /// Shows only the confirmation panel; nothing is written until ApplyChangesConfirm runs.
        /// </summary>
        public void ApplyChangesEnter()
        {
            VisFindReplaceMode = Visibility.Hidden;
            VisApplyChangesMode = Visibility.Hidden;
            VisApplyChangesConfirm = Visibility.Visible;
        }

        public RelayCommand ApplyChangesCancelCommand {
            get { return new RelayCommand(ApplyChangesCancel); }
        }
        public void ApplyChangesCancel()
        {
            VisFindReplaceMode = Visibility.Hidden;
            VisApplyChangesMode = Visibility.Visible;
            VisApplyChangesConfirm = Visibility.Hidden;
        }

        public RelayCommand ApplyChangesConfirmCommand {
            get { return new RelayCommand(ApplyChangesConfirm); }
        }
        public void ApplyChangesConfirm()
        {
            // Sorting by host path puts each host's references next to each other, so the inner
            // loop below can handle a whole host in one open and save.
            refsToEdit = new ObservableCollection<DrawingReference>(refsToEdit.OrderBy(x => x.HostDrawing.DrawingPath));
            string current = "";
            //Opening and closing in a loop is inefficient, could edit all references at once, but this way preserves an atomic action per file, preventing crashes if one file fails
            for (int i = 0; i < refsToEdit.Count; i++)
            {
                // References with neither a path change nor a name change do not cause their host
                // to be opened.
                if (refsToEdit[i].DrawingPathChanged || refsToEdit[i].ReferenceNameChanged)
                {
                    current = refsToEdit[i].HostDrawing.DrawingPath;
                    XrefGraph xrefGraph = null;
                    // The database is built with no document attached and is disposed after each
                    // host, whether or not the save succeeds.
                    using (Database db = new Database(true, true))
                    {
                        try
                        {
                            db.ReadDwgFile(refsToEdit[i].HostDrawing.DrawingPath, FileOpenMode.OpenForReadAndAllShare, false, null);
                            db.ResolveXrefs(true, false);
                            xrefGraph = db.GetHostDwgXrefGraph(false);

                            if (xrefGraph != null)
                            {
                                using (Transaction xTransaction = db.TransactionManager.StartTransaction())
                                {
                                    // Walks forward from the current reference through the run
                                    // that shares the same host path, applying every changed entry
                                    // in one transaction.
                                    for (int xrefCount = i; xrefCount < refsToEdit.Count; xrefCount++)
                                    {
                                        if (refsToEdit[xrefCount].HostDrawing.DrawingPath == current)
                                        {
                                            if (refsToEdit[xrefCount].DrawingPathChanged || refsToEdit[xrefCount].ReferenceNameChanged)
                                            {
                                                // Node 0 of the xref graph is the host drawing
                                                // itself, so the search for matching xref blocks
                                                // starts at 1.
                                                for (int drawingToEditXrefsCount = 1; drawingToEditXrefsCount < xrefGraph.NumNodes; drawingToEditXrefsCount++)
                                                {
                                                    BlockTableRecord xrefBlockRecord = (BlockTableRecord)xrefGraph.GetXrefNode(drawingToEditXrefsCount).BlockTableRecordId.GetObject(OpenMode.ForWrite);
                                                    // Matching uses the original ReferenceName, because
                                                    // the block still carries its old name until this
                                                    // update runs.
                                                    if (xrefBlockRecord.Name == refsToEdit[xrefCount].ReferenceName)
                                                    {
                                                        if (refsToEdit[xrefCount].DrawingPathChanged)
                                                        {
                                                            xrefBlockRecord.PathName = refsToEdit[xrefCount].DrawingPathNew;
                                                        }
                                                        if (refsToEdit[xrefCount].ReferenceNameChanged)
                                                        {
                                                            xrefBlockRecord.Name = refsToEdit[xrefCount].ReferenceNameNew;
                                                        }
                                                        refsToEdit[xrefCount].Status = "Updated!";
                                                        // Stops after the first block with that name, since
                                                        // a block name is unique within one drawing.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On reaching a different host, i moves back one
                                            // position so that the outer loop's i++ lands on that
                                            // host's first reference. For example, with hosts [A,
                                            // A, B] and i = 0, the scan stops at index 2, sets i
                                            // to 1, and the outer loop resumes at 2.
                                            i = (xrefCount - 1);
                                            break;
                                        }
                                    }
                                    xTransaction.Commit();
                                }
                            }
                            // The changed database is written back over the file it was read from.
                            db.SaveAs(current, DwgVersion.Current);
                        }
                        catch (System.Exception e)
                        {
                            // A failure on one host only updates the status message, and the loop
                            // carries on with the following references.
                            StatusMessage = "Failed to read xrefs - " + e.Message;
                        }
                    }
                }
            }
            // Returns the panels to apply-changes mode once every host has been processed.
            ApplyChangesCancel();
        }

        /// <summary>
        /// Resolves pathToCheck against the host file's folder. A relative xref path such as
        /// "..\x\r.dwg" under C:\P\h.dwg becomes C:\x\r.dwg, while a rooted path is used as it is,
        /// because Path.Combine returns the rooted second argument.
        /// </summary>
        public bool FileExists(string currentFile,string pathToCheck)
        {
            if (!File.Exists(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(currentFile), pathToCheck))))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the drawing into a side database, resolves its xrefs, and turns each graph node
        /// after the host into a DrawingReference. Results are collected locally and appended to
        /// refsToEdit only when reading succeeds. Returns Error with nothing appended if the file
        /// cannot be read, and Read otherwise.
        /// </summary>
        public ReadStatus GetXrefs(DrawingFile file, bool getNestedXrefs = false)
        {
            List<DrawingReference> myDrawingReferences = new List<DrawingReference>();
            using (Database db = new Database(true, true))
            {
                XrefGraph xrefGraph = null;
                try
                {
                    db.ReadDwgFile(file.DrawingPath, FileShare.Read, false, null);
                    db.ResolveXrefs(true, false);
                    xrefGraph = db.GetHostDwgXrefGraph(true);
                }
                catch (System.Exception e)
                {
                    StatusMessage = "Failed to read xrefs - " + e.Message;
                    // Returning inside the using block still disposes the side database.
                    return ReadStatus.Error;
                }

                if (xrefGraph != null)
                {
                    using (Transaction e = db.TransactionManager.StartTransaction())
                    {
                        for (int refs = 1; refs < xrefGraph.NumNodes; refs++)
                        {
                            DrawingFile drawing = null;
                            XrefGraphNode xrefNode = xrefGraph.GetXrefNode(refs);

                            string referenceName = xrefNode.Name;
                            string filePath = null;
                            string fileStatus = null;
                            bool overlayFlag = true;
                            bool nestedFlag = false;

                            // Nested nodes get parent tracking only when nested xrefs are
                            // requested and the node has no loaded database of its own.
                            if (xrefNode.IsNested && getNestedXrefs && xrefNode.Database == null)
                            {
                                nestedFlag = true;
                                // Looks backwards for non-nested nodes. When the node directly
                                // before this one is top-level (nestedLevel 1), it is registered
                                // as a DrawingFile and becomes this entry's host. For example,
                                // with nodes host, R1 and nested N at index 2, R1 is read from
                                // myDrawingReferences[0], because list index k - 1 matches node k
                                // while every earlier node was added.
                                for (int nestedLevel = 1; nestedLevel <= refs; nestedLevel++)
                                {
                                    if (!xrefGraph.GetXrefNode(refs - nestedLevel).IsNested)
                                    {
                                        if (nestedLevel < 2)
                                        {
                                            dwgsToEditXrefs.Add(new DrawingFile(myDrawingReferences[(refs - nestedLevel) - 1].ReferenceName, myDrawingReferences[(refs - nestedLevel) - 1].DrawingPath, true, true));
                                        }
                                        drawing = dwgsToEditXrefs.Count > 0 ? dwgsToEditXrefs.Last() : file;
                                    }
                                }
                            }
                            else
                            {
                                drawing = file;
                            }

                            // Opened read-only, since only the xref's path and overlay kind are
                            // read here.
                            BlockTableRecord blockRec = (BlockTableRecord)xrefNode.BlockTableRecordId.GetObject(OpenMode.ForRead);
                            if (blockRec.IsFromExternalReference)
                            {
                                filePath = blockRec.PathName;
                                // Distinguishes overlay xrefs from attached ones. For blocks that
                                // are not external references, filePath stays null and overlayFlag
                                // stays true.
                                if (blockRec.IsFromOverlayReference)
                                {
                                    overlayFlag = true;
                                }
                                else { overlayFlag = false; }
                            }
                            // Existence is tested relative to the top-level host file, even for a
                            // nested reference whose host was set to its parent.
                            if (FileExists(file.DrawingPath, filePath))
                            {
                                fileStatus = "Resolved";
                            }
                            else
                            {
                                fileStatus = "File Not Found";
                            }
                            // Top-level references are always added, and nested ones only when
                            // getNestedXrefs is set; the non-short-circuit | gives the same result
                            // for two bools.
                            if (!xrefNode.IsNested | getNestedXrefs)
                            {
                                myDrawingReferences.Add(new DrawingReference(drawing, filePath, referenceName, overlayFlag, nestedFlag, fileStatus));
                            }
                        }
                    }
                }
            }
            if (myDrawingReferences != null)
            {
                // Appended to the shared collection only after the whole graph has been read, so a
                // drawing's references stay grouped together in file order.
                foreach (DrawingReference refer in myDrawingReferences)
                {
                    refsToEdit.Add(refer);
                }
            }
            return ReadStatus.Read;
        }

        /// <summary>
        /// The explicit interface implementation only forwards disposal to the PaletteViewModel
        /// base.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Minimal ICommand adapter around delegates: a missing can-execute predicate means the
        /// command is always executable, and this class never raises CanExecuteChanged itself.
        /// </summary>
        public class DelegateCommand : System.Windows.Input.ICommand
        {
            private readonly Predicate<object> _canExecute;
            private readonly Action<object> _execute;

            /// <summary>
            /// Chains to the two-argument constructor with a null predicate, which assigns both
            /// fields.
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
                if (_canExecute == null)
                {
                    return true;
                }
                return _canExecute(parameter);
            }
            public void Execute(object parameter)
            {
                _execute(parameter);
            }
            public event EventHandler CanExecuteChanged;
        }
    }
    /// <summary>
    /// The Description attributes give display text for each value. GetXrefs returns Read or Error,
    /// and NotRead, as the zero value, is the default for an unset field of this type.
    /// </summary>
    public enum ReadStatus
    {
        [Description("Ready To Read")]
        NotRead,
        [Description("Xrefs Loaded")]
        Read,
        [Description("Failed To Read")]
        Error
    }
}
