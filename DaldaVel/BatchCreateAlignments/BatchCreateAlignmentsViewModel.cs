/*
 * Backs the alignment panel: Alignments mirrors the alignments read from the drawing, and
 * NewAlignments holds the rows the user edits, with SelectedIndex and StatusMessage feeding the
 * grid and status line. Create walks the rows and makes one Civil 3D alignment per row, each under
 * its own document lock and transaction, records it in Alignments, then resets the rows to one
 * default. Delete erases every alignment in Alignments and clears the list. Add and Remove edit
 * the rows, and Remove never takes away the last one.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanleLin;
using System;
using System.Collections.ObjectModel;

namespace DaldaVel.BatchCreateAlignments
{
    public class BatchCreateAlignmentsViewModel : PaletteViewModel, IDisposable
    {
        private ObservableCollection<AlignmentStatic> alignments;
        private ObservableCollection<NewAlignment> newAlignments;
        /// <summary>
        /// Read by Add and Remove; a negative value counts as no selection, so Remove does nothing
        /// and Add appends.
        /// </summary>
        private int selectedIndex;
        private string statusMessage;

        public ObservableCollection<AlignmentStatic> Alignments
        {
            get { return alignments; }
            set { alignments = value; OnPropertyChanged(nameof(Alignments)); }
        }
        public ObservableCollection<NewAlignment> NewAlignments
        {
            get { return newAlignments; }
            set { newAlignments = value; OnPropertyChanged(nameof(NewAlignments)); }
        }
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; OnPropertyChanged(nameof(SelectedIndex)); }
        }
        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }

        }

        public override void RefreshPalette()
        {
            // The collection is replaced rather than refilled, so the setter raises a change and
            // bound lists rebind to the new instance.
            Alignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments());
        }

        /// <summary>
        /// Clearing keeps the existing collection instance bound; one default row is then added so
        /// the grid is never left empty, and the status line is set last.
        /// </summary>
        public void ResetPallete(string newMessage = "Click Create to create Alignments.Fill Station Values to generate corresponding PI in Design Speed section")
        {
            if (NewAlignments != null) { NewAlignments.Clear(); }
            else { NewAlignments = new ObservableCollection<NewAlignment>(); }
            AddAlignment();
            StatusMessage = newMessage;
        }

        public RelayCommand CreateAlignmentCommand { get => new RelayCommand(CreateAlignments); }
        public void CreateAlignments()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database database = doc.Database;

            // Alignments is still null if RefreshPalette has not run; an empty list lets the loop
            // below append its results.
            if (Alignments == null) { Alignments = new ObservableCollection<AlignmentStatic>(); }


            StatusMessage = "Creating Alignments";
            // Expects NewAlignments to exist, which ResetPallete or AddAlignment ensures.
            foreach (NewAlignment item in newAlignments)
            {
                // The entry is appended after the lock is released even when creation throws; it
                // then keeps its default AlignmentId and Name.
                AlignmentStatic newAlignment = new AlignmentStatic();
                // The command runs from a modeless palette, so the document must be locked before
                // its database is written.
                using (DocumentLock documentLock = doc.LockDocument())

                {
                    using (Transaction tr = database.TransactionManager.StartTransaction())
                    {
                        // Only AutoCAD runtime exceptions are caught and written to the command
                        // line; the transaction is then disposed without commit, which rolls back
                        // that row's alignment. Any other exception leaves the loop.
                        try
                        {
                            // Created without a site on the current layer, using the first
                            // alignment style and the first alignment label set style, so the
                            // drawing needs at least one of each.
                            ObjectId alignmentId = Alignment.Create(civilDoc, item.AlignmentName, ObjectId.Null, database.Clayer,
                                                                    civilDoc.Styles.AlignmentStyles[0],
                                                                    civilDoc.Styles.LabelSetStyles.AlignmentLabelSetStyles[0]);
                            Alignment alignment = (Alignment)tr.GetObject(alignmentId, OpenMode.ForWrite);

                            // Stations are used as X coordinates on the world X axis at Y = 0; the
                            // defaults 0 and 1000 give a 1000-unit line starting at the origin.
                            alignment.Entities.AddFixedLine(new Autodesk.AutoCAD.Geometry.Point3d(item.AlignmentStartStation, 0, 0),
                                                            new Autodesk.AutoCAD.Geometry.Point3d(item.AlignmentEndStation, 0, 0));

                            tr.Commit();

                            newAlignment.AlignmentId = alignmentId;
                            newAlignment.Name = item.AlignmentName;
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex) { ed.WriteMessage("Exception message:" + ex.Message); }
                    }
                }

                Alignments.Add(newAlignment);
            }
            // Runs after every row, so the success message appears even when some rows failed.
            ResetPallete("Alignments Created Successfully");
        }


        public RelayCommand DeleteAllAlignmentsCommand { get => new RelayCommand(DeleteAllAlignments); }
        public void DeleteAllAlignments()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;

            StatusMessage = "Deleting Alignments";
            int totalAlignCount = 0;
            foreach (AlignmentStatic alignment in Alignments)
            {
                try
                {
                    // One lock and transaction per alignment, so a failure on one leaves earlier
                    // erasures committed.
                    using (DocumentLock documentLock = doc.LockDocument())
                    {
                        using (Transaction transaction = database.TransactionManager.StartTransaction())
                        {
                            // ObjectId.GetObject opens through the top transaction, which is the
                            // one started just above.
                            Alignment al = (Alignment)alignment.AlignmentId.GetObject(OpenMode.ForWrite);
                            if (alignment.AlignmentId.IsValid && !alignment.AlignmentId.IsErased) { al.Erase(true); }
                            transaction.Commit();
                            ed.WriteMessage("\n Alignment deleted [" + alignment.Name + "] ID:" + alignment.AlignmentId);
                            // Counts every entry that reaches commit, including ones whose erase
                            // was skipped by the validity check.
                            totalAlignCount++;
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex) { ed.WriteMessage("Exception message:" + ex.Message); }
            }

            // Cleared whatever the outcome, so failed entries also leave the list.
            Alignments.Clear();
            ResetPallete(totalAlignCount.ToString() + " Alignments deleted of a type Horizonatal");
        }
        /// <summary>
        /// Reloads Alignments from the drawing, replacing the bound list, then compares names
        /// exactly and case-sensitively; returns true only when no existing alignment has the name.
        /// </summary>
        public bool IsAlignmentNameValid(string alignmentName)
        {
            Alignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments());
            foreach (AlignmentStatic matchAlignment in alignments)
            {
                if (matchAlignment.Name == alignmentName) { return false; }
            }
            return true;
        }

        public RelayCommand RemoveAlignmentCommand { get => new RelayCommand(RemoveAlignment); }
        public void RemoveAlignment()
        {
            // With one row left nothing is removed, so the grid always keeps a row.
            if (NewAlignments.Count > 1)
            {
                if (SelectedIndex >= 0 && SelectedIndex < NewAlignments.Count) { NewAlignments.RemoveAt(selectedIndex); }
            }
        }

        public RelayCommand AddAlignmentCommand { get => new RelayCommand(AddAlignment); }
        public void AddAlignment()
        {
            if (NewAlignments == null) { NewAlignments = new ObservableCollection<NewAlignment>(); }
            // Names come from the row count: with two rows the new one is NewAlignment_3. After a
            // removal the count-based name can match an existing row, e.g. rows _1, _2, _3 minus
            // _2 yields another _3.
            int newIndex = newAlignments.Count;
            NewAlignment newAlignment = new NewAlignment(0, 1000, "NewAlignment_" + (newIndex + 1).ToString());
            // Same placement rule as the corridor table: below the selected row unless row 0 or
            // no row is selected.
            if (SelectedIndex < NewAlignments.Count && selectedIndex > 0) { NewAlignments.Insert(SelectedIndex + 1, newAlignment); }
            else { NewAlignments.Add(newAlignment); }
            OnPropertyChanged(nameof(NewAlignments));
        }
    }

    /// <summary>
    /// One editable grid row: start and end station along X and the alignment name, each setter
    /// raising a change notification. The parameterless constructor leaves both stations at 0 and
    /// the name null.
    /// </summary>
    public class NewAlignment : ObservableObject
    {
        private double alignmentStartStation;
        private double alignmentEndStation;

        private string alignmentName;

        public NewAlignment() { }
        public NewAlignment(double alignmentStartStation_, double alignmentEndStation_, string alignmentName_)
        {
            alignmentStartStation = alignmentStartStation_;
            alignmentEndStation = alignmentEndStation_;
            alignmentName = alignmentName_;
        }
        public double AlignmentStartStation
        {
            get { return alignmentStartStation; }
            set { alignmentStartStation = value; OnPropertyChanged(nameof(AlignmentStartStation)); }
        }

        public double AlignmentEndStation
        {
            get { return alignmentEndStation; }
            set { alignmentEndStation = value; OnPropertyChanged(nameof(AlignmentEndStation)); }
        }

        public string AlignmentName
        {
            get { return alignmentName; }
            set { alignmentName = value; OnPropertyChanged(nameof(AlignmentName)); }
        }
    }
}
