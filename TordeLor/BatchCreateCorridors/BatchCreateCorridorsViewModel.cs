/*
 * Keeps an editable list of corridor definitions for a palette grid and turns each usable row into
 * a Civil 3D corridor in the active drawing. RefreshPalette loads the lookup lists from the
 * drawing through C3Dobjects and sets CanCreateCorridor. AddCorridor seeds each new row with the
 * first item of those lists, so it needs a prior refresh that found at least one alignment,
 * profile and assembly. CreateMultipleCorridors walks NewCorridors, skips rows whose name is taken
 * or whose choices are missing, builds each corridor under its own document lock and transaction,
 * and finally calls ResetCorridors to leave one default row and a count message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.Input;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Text.Json;
using TordeLor;
using System.Xml.XPath;
using Autodesk.Civil.DatabaseServices;
using Microsoft.Win32;

namespace TordeLor.BatchCreateCorridors
{
    public class BatchCreateCorridorsViewModel : PaletteViewModel, IDisposable
    {
        public BatchCreateCorridorsViewModel()
        {
            // A first row is added only if CanCreateCorridor is already true here; otherwise
            // AddCorridor just sets the status message and returns, and the row list stays null.
            AddCorridor();
        }

        /// <summary>
        /// The lookup lists below are replaced as whole collections by RefreshPalette rather than
        /// edited in place, and each setter raises PropertyChanged so bound lists pick up the new
        /// collection.
        /// </summary>
        ObservableCollection<AlignmentStatic> alignments;
        public ObservableCollection<AlignmentStatic> Alignments
        {
            get { return alignments; }
            set
            {
                alignments = value;
                OnPropertyChanged("Alignments");
            }
        }

        ObservableCollection<ProfileStatic> profiles;
        public ObservableCollection<ProfileStatic> Profiles
        {
            get { return profiles; }
            set
            {
                profiles = value;
                OnPropertyChanged("Profiles");
            }
        }

        ObservableCollection<AssemblyStatic> assemblies;
        public ObservableCollection<AssemblyStatic> Assemblies
        {
            get { return assemblies; }
            set
            {
                assemblies = value;
                OnPropertyChanged("Assemblies");
            }
        }

        ObservableCollection<SurfaceStatic> surfaces;
        public ObservableCollection<SurfaceStatic> Surfaces
        {
            get { return surfaces; }
            set
            {
                surfaces = value;
                OnPropertyChanged("Surfaces");
            }
        }        
        
        /// <summary>
        /// Besides RefreshPalette, IsCorridorNameValid reloads this list from the drawing once per
        /// row checked, so it tracks corridors made earlier in the same batch.
        /// </summary>
        ObservableCollection<CorridorStatic> corridors;
        public ObservableCollection<CorridorStatic> Corridors
        {
            get { return corridors; }
            set
            {
                corridors = value;
                OnPropertyChanged("Corridors");
            }
        }

        ObservableCollection<CorridorStyle> corridorStyles;
        public ObservableCollection<CorridorStyle> CorridorStyles
        {
            get { return corridorStyles; }
            set
            {
                corridorStyles = value;
                OnPropertyChanged("CorridorStyles");
            }
        }

        ObservableCollection<CodeSetStyle> codeSetStyles;
        public ObservableCollection<CodeSetStyle> CodeSetStyles
        {
            get { return codeSetStyles; }
            set
            {
                codeSetStyles = value;
                OnPropertyChanged("CodeSetStyles");
            }
        }        
        
        ObservableCollection<SurfaceStyle> surfaceStyles;
        public ObservableCollection<SurfaceStyle> SurfaceStyles
        {
            get { return surfaceStyles; }
            set
            {
                surfaceStyles = value;
                OnPropertyChanged("SurfaceStyles");
            }
        }

        /// <summary>
        /// The grid rows; null until AddCorridor or ResetCorridors creates the collection.
        /// </summary>
        ObservableCollection<NewCorridor> newCorridors;
        public ObservableCollection<NewCorridor> NewCorridors
        {
            get { return newCorridors; }
            set
            {
                newCorridors = value;
                OnPropertyChanged("NewCorridors");
            }
        }

        /// <summary>
        /// Row position used by AddCorridor and RemoveCorridor; both check it against the row
        /// count, so -1 or an index past the end does no harm.
        /// </summary>
        int selectedIndex;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        string statusMessage;
        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Gate read by AddCorridor; it stays false until RefreshPalette finds at least one
        /// alignment, profile and assembly.
        /// </summary>
        bool canCreateCorridor;
        public bool CanCreateCorridor
        {
            get { return canCreateCorridor; }
            set
            {
                canCreateCorridor = value;
                OnPropertyChanged("CanCreateCorridor");
            }
        }






        /// <summary>
        /// Reloads every lookup list from the active drawing and decides whether rows can be added.
        /// AddCorridor takes element 0 of profiles, assemblies and alignments, so it depends on
        /// this check being true.
        /// </summary>
        public override void RefreshPalette()
        {
            Alignments = new ObservableCollection<AlignmentStatic>(C3Dobjects.GetAlignments(false));
            Profiles = new ObservableCollection<ProfileStatic>(C3Dobjects.GetProfiles());
            Assemblies = new ObservableCollection<AssemblyStatic>(C3Dobjects.GetAssemblies());
            Surfaces = new ObservableCollection<SurfaceStatic>(C3Dobjects.GetSurfaces(true));
            Corridors = new ObservableCollection<CorridorStatic>(C3Dobjects.GetCorridors());
            CorridorStyles = new ObservableCollection<CorridorStyle>(C3Dobjects.GetCorridorStyles());
            CodeSetStyles = new ObservableCollection<CodeSetStyle>(C3Dobjects.GetCodeSetStyles());
            SurfaceStyles = new ObservableCollection<SurfaceStyle>(C3Dobjects.GetSurfaceStyles());

            if (Alignments == null)
                return;

            // Surfaces and the style lists are not checked here; AddCorridor leaves the field
            // empty when one of them has no items.
            if (alignments.Count > 0 && profiles.Count > 0 && assemblies.Count > 0)
            {
                CanCreateCorridor = true;
                StatusMessage = "Choose Alignment/Profiles/Assemblies/Surfaces to create Corridors";
            } else
            {
                CanCreateCorridor = false;
                StatusMessage = "No Alignments/Profiles/Assemblies found in Drawing! Can't Create Corridors without one alignment/profile/assembly";
            }
        }

        /// <summary>
        /// AddCorridor may set its own "Missing..." status, but the assignment after it overwrites
        /// that, so the caller's message is always the one shown.
        /// </summary>
        public void ResetCorridors(string newMessage="Choose Alignment/Profiles/Assemblies/Surfaces to create Corridors")
        {
            if (NewCorridors != null)
            {
                NewCorridors.Clear();
            } else
            {
                NewCorridors = new ObservableCollection<NewCorridor>();
            }
            
            AddCorridor();
            StatusMessage = newMessage;
        }

        /// <summary>
        /// The expression body builds a new RelayCommand each time the property is read.
        /// </summary>
        public RelayCommand CreateCorridorsCommand => new RelayCommand(() => CreateMultipleCorridors());

        public void CreateMultipleCorridors()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.ApplicationServices.Document dwg = Application.DocumentManager.MdiActiveDocument;
            CivilDocument doc = CivilApplication.ActiveDocument;
            Database db = dwg.Database;
            // Counts only corridors whose transaction reached Commit; skipped and failed rows are
            // not included.
            int createdCorridorsCount = 0;
            StatusMessage = "Creating Corridors";
            foreach (NewCorridor nc in newCorridors)
            {
                // IsCorridorNameValid reloads existing corridors on every call, so if two rows are
                // both named "A", the first is created and the second then finds "A" in the
                // drawing and is skipped.
                if (!IsCorridorNameValid(nc.CorridorName))
                {
                    continue;
                }

                // The surface target is part of this check because it is read a few lines below,
                // outside the try.
                if (nc.CorridorProfile == null ||
                    nc.CorridorSurfaceTarget == null ||
                    nc.CorridorAssembly == null ||
                    nc.CorridorStyle == null ||
                    nc.CorridorCodeSetStyle == null ||
                    nc.CorridorSurfaceStyle == null
                    )
                {
                    continue;
                }

                // The layer name is derived from the corridor name and written back to the row,
                // replacing the value AddCorridor seeded.
                nc.CorridorLayer = C3Dsettings.GetCorridorLayerFormat(nc.CorridorName);
                ObjectId newLayer = AcadTools.CreateLayer(nc.CorridorLayer, 7);

                // Corridor Surface Target
                ObjectIdCollection surfaceTargetObjectIds = new ObjectIdCollection();
                // This one surface becomes the target of every surface-type subassembly target set
                // below.
                surfaceTargetObjectIds.Add(nc.CorridorSurfaceTarget.ObjectId);

                // Each row gets its own lock, and the finally releases it even when an exception
                // that the inner catch does not handle leaves the method, in which case the
                // remaining rows and ResetCorridors are not run.
                Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
                try
                {
                // If an AutoCAD exception is thrown before Commit, the catch logs it and the using
                // disposes the uncommitted transaction, so the counter is not incremented and the
                // loop moves on to the next row.
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Create Corridor
                        string baseLineNameFormat = C3Dsettings.GetCorridorBaseLineNameFormat(nc.CorridorName);
                        string regionNameFormat = C3Dsettings.GetCorridorRegionNameFormat(nc.CorridorName);

                        // The baseline alignment is taken from the chosen profile's AlignmentId,
                        // so profile and alignment always belong together.
                        ObjectId corrID = doc.CorridorCollection.Add(
                                                nc.CorridorName, 
                                                baseLineNameFormat, 
                                                nc.CorridorProfile.AlignmentId, 
                                                nc.CorridorProfile.ObjectId, 
                                                regionNameFormat, 
                                                nc.CorridorAssembly.ObjectId
                                                );

                        Corridor corridor = (Corridor)trans.GetObject(corrID, OpenMode.ForWrite);
                        corridor.StyleId = nc.CorridorStyle.ObjectId;
                        corridor.CodeSetStyleId = nc.CorridorCodeSetStyle.ObjectId;
                        corridor.LayerId = newLayer;

                        // Set Corridor Target
                        SubassemblyTargetInfoCollection targets = corridor.GetTargets();
                        // Only surface-type targets are changed; targets of other types keep the
                        // values returned by GetTargets, and the edits are applied by SetTargets
                        // after the loop.
                        foreach (SubassemblyTargetInfo t in targets)
                        {
                            if (t.TargetType == SubassemblyLogicalNameType.Surface)
                            {
                                t.TargetIds = surfaceTargetObjectIds;
                            }
                        }
                        corridor.SetTargets(targets);
                        corridor.Rebuild();

                        // Create Corridor Surface
                        if (nc.CorridorNeedsSurface)
                        {

                            // The placeholder is replaced and stored back on the row; for example
                            // "<UseCorridorName>" with corridor name "Road1" becomes "Road1".
                            if (nc.CorridorSurfaceName.Contains("<UseCorridorName>"))
                            {
                                   nc.CorridorSurfaceName =nc.CorridorSurfaceName.Replace("<UseCorridorName>", nc.CorridorName);
                            }

                            CorridorSurface casbSurface = corridor.CorridorSurfaces.Add(nc.CorridorSurfaceName, nc.CorridorSurfaceStyle.ObjectId);

                            // Add Corridor Surface Define Links
                            string[] links = nc.CorridorSurfaceDefineLinks.ToString().Split(',').Select(s => s.Trim()).ToArray();
                            foreach (string codeLink in links)
                            {
                                // Codes are split on commas and trimmed, so "Top, Datum" gives
                                // "Top" and "Datum"; a code not found among the assembly's links
                                // is silently left out.
                                if (IsLinkValid(codeLink, nc.CorridorAssembly))
                                {
                                    casbSurface.AddLinkCode(codeLink, true);
                                }
                            }

                            // Add Corridor Surface Define Points
                            string[] pointcodesstring = nc.CorridorSurfaceDefineStrings.ToString().Split(',').Select(s => s.Trim()).ToArray();
                            foreach (string pointcode in pointcodesstring)
                            {
                                // Same filtering as for links, but checked against the assembly's
                                // point code strings.
                                if (IsPointCodesValid(pointcode, nc.CorridorAssembly))
                                {
                                    casbSurface.AddFeatureLineCode(pointcode);
                                }
                            }

                            casbSurface.Boundaries.AddCorridorExtentsBoundary("CorridorShrinkwrap");

                        }
                        // Rebuilt again so the corridor reflects the surface definition added
                        // above, when there is one.
                        corridor.Rebuild();

                        trans.Commit();
                        createdCorridorsCount++;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // The failure is reported on the command line and this row is left
                        // uncreated while later rows still run.
                        ed.WriteMessage("\n Exception message :" + ex.Message);
                    }
                }
                }
                finally
                {
                    docLock.Dispose();
                }
            }
            // The reset clears every row, including rows that were skipped, and shows a message
            // such as "3 corridors created".
            ResetCorridors(createdCorridorsCount+" corridors created");
        }


        /// <summary>
        /// Each entry in the assembly's Links may itself hold several comma-separated codes, so
        /// entries are split and trimmed before an exact, case-sensitive match; with Links {"Top,
        /// Datum", "Pave1"}, "Datum" returns true and "datum" returns false.
        /// </summary>
        public bool IsLinkValid(string linkString, AssemblyStatic staticAssembly)
        {
            foreach(string link in staticAssembly.Links)
            {
                string[] linkStrings = link.ToString().Split(',');
                foreach (string l in linkStrings)
                {
                    if (l.Trim() == linkString)
                    {
                        return true;
                    }
                }
            }
            return false;
        }        
        
        /// <summary>
        /// Mirrors IsLinkValid against the assembly's Strings; with Strings {"P1,P2"}, "P2" returns
        /// true.
        /// </summary>
        public bool IsPointCodesValid(string pointString, AssemblyStatic staticAssembly)
        {
            foreach(string point in staticAssembly.Strings)
            {
                string[] pointStrings = point.ToString().Split(',');
                foreach (string p in pointStrings)
                {
                    if (p.Trim() == pointString)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the Corridors property from the drawing before matching, which raises
        /// PropertyChanged on every call; the comparison is exact and case-sensitive.
        /// </summary>
        bool IsCorridorNameValid(string corridorName)
        {
            Corridors = new ObservableCollection<CorridorStatic>(C3Dobjects.GetCorridors());
            foreach (CorridorStatic c in corridors)
            {
                if (c.Name == corridorName)
                {
                    return false;
                }
            }
            return true;
        }

        public RelayCommand RemoveCorridorCommand => new RelayCommand(() => RemoveCorridor());

        /// <summary>
        /// At least one row is always kept: with a single row nothing is removed, and an index
        /// outside the list is ignored.
        /// </summary>
        public void RemoveCorridor()
        {
            if (NewCorridors.Count>1 && selectedIndex >= 0 && selectedIndex < NewCorridors.Count)
            {
                NewCorridors.RemoveAt(selectedIndex);
            }
        }

                public RelayCommand AddCorridorCommand => new RelayCommand(() => AddCorridor());

        /// <summary>
        /// Defaults come from the first item of each lookup list, with stations from the first
        /// alignment; FirstOrDefault leaves a field null when its list is empty, and such a row is
        /// later skipped by the null check in CreateMultipleCorridors. The name counts from the
        /// current row total, so with 2 rows the new one is "NewCorridor_3".
        /// </summary>
        public void AddCorridor()
        {
            if (!CanCreateCorridor)
            {
                StatusMessage = "Missing Alignments/Profiles/Assemblies needed to create corridors";
                return;
            }

            // If NewCorridors List is null, create new
            if (newCorridors == null)
            {
                NewCorridors = new ObservableCollection<NewCorridor>();
            }

            // Get Corridor Number 
            int ncI = newCorridors.Count;

            NewCorridor nC = new NewCorridor(
                        profiles[0],
                        assemblies[0],
                        alignments[0].StartStation,
                        alignments[0].EndStation,
                        surfaces.FirstOrDefault(),
                        "NewCorridor_" + (ncI + 1).ToString(),
                        corridorStyles.FirstOrDefault(),
                        codeSetStyles.FirstOrDefault(),
                        "CorridorLayer", // Each Corridor will have a layer
                        false,
                        "<UseCorridorName>",    
                        "Top",
                        "P2",
                        surfaceStyles.FirstOrDefault()
                        );

            // If selected index doesn't exist,add at the end
            if (selectedIndex < newCorridors.Count && selectedIndex > 0)
            {
                // With 5 rows and index 2 the new row goes in at position 3; with index 0, -1 or 5
                // it is appended at the end instead.
                newCorridors.Insert(selectedIndex + 1, nC);
            }
            else
            {
                newCorridors.Add(nC);
            }
        }
        /// <summary>
        /// Explicit implementation, so disposing works through an IDisposable reference such as the
        /// user control's shutdown handler, and it hands off to the base class Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
