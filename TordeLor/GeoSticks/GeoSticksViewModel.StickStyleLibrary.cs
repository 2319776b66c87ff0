/*
 * Turns stick style settings into AutoCAD objects and manages the stick style library and where it
 * is saved. Block insertion components become scaled, rotated block references, and converters map
 * attachment, colour and line-weight settings to AutoCAD values, falling back to a default for
 * anything unrecognised. The style commands each write to GeoSticksStyleLibrary at
 * StyleLibraryPath first and only then update AvailableStickStyles and SelectedStickStyle,
 * reporting through the console and through StyleLibraryStatusMessage and HasStyleLibraryError.
 * StyleLibraryPath is kept in an Xrecord in a drawing dictionary so that a later read can restore
 * it and load the library. Property-change handlers refresh which point-table commands can run.
 */
using TelnoNo;
using Autodesk.AutoCAD.Publishing;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ExcelDataReader;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using AttachmentPoint = Autodesk.AutoCAD.DatabaseServices.AttachmentPoint;
using AutoCAD = Autodesk.AutoCAD.ApplicationServices;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

using Color = Autodesk.AutoCAD.Colors.Color;
using ColorMethod = Autodesk.AutoCAD.Colors.ColorMethod;
using LineWeight = Autodesk.AutoCAD.DatabaseServices.LineWeight;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Point3dCollection = Autodesk.AutoCAD.Geometry.Point3dCollection;

namespace TordeLor.GeoSticks
{
    public partial class GeoSticksViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Inserts a block reference for a block insertion component, applying offset, scale and rotation
        /// </summary>
        private void RenderBlockInsertionComponent(BlockInsertionComponent blockComp, BlockTableRecord btr, Transaction tr, double scale)
        {
            WriteToConsole($"  Rendering BlockInsertion: {blockComp.Name}");
            
            // A null or empty block name ends the method with only a warning, so no reference is
            // created.
            if (string.IsNullOrEmpty(blockComp.BlockName))
            {
                WriteWarningToConsole($"    Block name is empty, skipping");
                return;
            }
            
            try
            {
                // Get the block definition from the drawing
                Database db = btr.Database;
                // The block table comes from the target record's own database, so the block is
                // looked up in the same drawing that the reference is added to.
                BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Checking first turns an absent block name into a warning and a skip instead of
                // an exception from the indexer below.
                if (!blockTable.Has(blockComp.BlockName))
                {
                    WriteWarningToConsole($"    Block '{blockComp.BlockName}' not found in drawing, skipping");
                    return;
                }
                ObjectId blockId = blockTable[blockComp.BlockName];
                
                // Offsets are multiplied by the same overall scale as the block. With
                // InsertOffsetX 2, InsertOffsetY -1 and scale 0.5, the insertion point is (1,
                // -0.5, 0).
                double x = blockComp.InsertOffsetX * scale;
                double y = blockComp.InsertOffsetY * scale;
                BlockReference blockRef = new BlockReference(new Point3d(x, y, 0), blockId);
                // X and Y combine the component's own factors with the overall scale, while Z
                // takes only the overall scale. For ScaleX 2, ScaleY 1 and scale 0.5, the factors
                // are (1, 0.5, 0.5).
                blockRef.ScaleFactors = new Scale3d(blockComp.ScaleX * scale, blockComp.ScaleY * scale, scale);
                // Rotation is held in degrees but AutoCAD expects radians, so 90 becomes about
                // 1.5708.
                blockRef.Rotation = blockComp.Rotation * (Math.PI / 180.0);
                // The entity is appended to the record and then registered with the caller's
                // transaction, and both steps are needed for it to be kept. This method never
                // commits, so the new reference only persists if the caller commits.
                btr.AppendEntity(blockRef);
                tr.AddNewlyCreatedDBObject(blockRef, true);
                WriteToConsole($"    Block '{blockComp.BlockName}' inserted at ({x:F3}, {y:F3})");
            }
            catch (System.Exception ex)
            {
                // The failure is logged and not rethrown, so the caller carries on as if this
                // component had been skipped.
                WriteErrorToConsole($"    Error inserting block '{blockComp.BlockName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Converts TextAttachmentPoint enum to AutoCAD AttachmentPoint enum
        /// </summary>
        private AttachmentPoint ConvertToAttachmentPoint(TextAttachmentPoint attachmentPoint)
        {
            // Each named position maps to the AutoCAD value of the same name, and any other value
            // falls back to MiddleCenter instead of throwing.
            switch (attachmentPoint)
            {
                case TextAttachmentPoint.TopLeft: return AttachmentPoint.TopLeft;
                case TextAttachmentPoint.TopCenter: return AttachmentPoint.TopCenter;
                case TextAttachmentPoint.TopRight: return AttachmentPoint.TopRight;
                case TextAttachmentPoint.MiddleLeft: return AttachmentPoint.MiddleLeft;
                case TextAttachmentPoint.MiddleCenter: return AttachmentPoint.MiddleCenter;
                case TextAttachmentPoint.MiddleRight: return AttachmentPoint.MiddleRight;
                case TextAttachmentPoint.BottomLeft: return AttachmentPoint.BottomLeft;
                case TextAttachmentPoint.BottomCenter: return AttachmentPoint.BottomCenter;
                case TextAttachmentPoint.BottomRight: return AttachmentPoint.BottomRight;
                default: return AttachmentPoint.MiddleCenter;
            }
        }

        /// <summary>
        /// Converts color string (ACI index, RGB hex, or RGB values) to AutoCAD Color
        /// </summary>
        private Color ConvertToAcadColor(string colorValue)
        {
            // Null or empty input skips all parsing and gets the same default as a string that
            // matches no format.
            if (string.IsNullOrEmpty(colorValue))
            {
                return Color.FromColorIndex(ColorMethod.ByAci, 7); // White default
            }

            // Three formats are tried in order: hex, then comma-separated values, then an ACI
            // prefix. Input that matches none, or that throws while parsing, reaches the default
            // at the end.
            try
            {
                // Check if it's a hex color (e.g., "#FF0000")
                if (colorValue.StartsWith("#") && colorValue.Length == 7)
                {
                    // Only the exact seven-character form gets here: "#FF0000" splits into FF, 00
                    // and 00, giving (255, 0, 0). A short form such as "#F00" skips this branch,
                    // and a non-hex digit makes Convert.ToByte throw into the catch.
                    string hex = colorValue.TrimStart('#');
                    byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                    byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                    byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                    return Color.FromRgb(r, g, b);
                }

                // Check if it's RGB values (e.g., "255,0,0")
                if (colorValue.Contains(","))
                {
                    // Text with commas but not exactly three parts, such as "1,2" or "1,2,3,4",
                    // skips this branch and then fails the ACI check, so it ends at the default.
                    string[] parts = colorValue.Split(',');
                    if (parts.Length == 3)
                    {
                        // byte.Parse throws for non-numbers and for values outside 0 to 255, so
                        // "256,0,0" becomes the default colour rather than being clamped.
                        byte r = byte.Parse(parts[0].Trim());
                        byte g = byte.Parse(parts[1].Trim());
                        byte b = byte.Parse(parts[2].Trim());
                        return Color.FromRgb(r, g, b);
                    }
                }

                // Try to parse as ACI color index (e.g., "ACI:7")
                if (colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
                {
                    // The prefix match ignores case, so "aci:7" is accepted too. The text after
                    // the four-character prefix must parse as a short, otherwise the default is
                    // used.
                    if (short.TryParse(colorValue.Substring(4), out short aciIndex))
                    {
                        return Color.FromColorIndex(ColorMethod.ByAci, aciIndex);
                    }
                }
            }
            catch
            {
                // If parsing fails, fall through to default
            }

            return Color.FromColorIndex(ColorMethod.ByAci, 7); // White default
        }

        /// <summary>
        /// Converts a line weight value (in millimetres, e.g., 0.25, 0.35, 0.50) to AutoCAD LineWeight enum
        /// </summary>
        private LineWeight ConvertToLineWeight(double weightValue)
        {
            // The AutoCAD LineWeight enum is in 1/100th mm; unmatched values use the default line weight
            
            int hundredthsMm = (int)Math.Round(weightValue * 100);
            
            // The millimetre value is rounded to whole hundredths before matching. 0.35 gives 35
            // and LineWeight035, while 0.33 gives 33, matches no case and returns the default.
            // Math.Round rounds halves to even, so 0.125 gives 12, not 13.
            switch (hundredthsMm)
            {
                case 0: return LineWeight.ByLineWeightDefault;
                case 5: return LineWeight.LineWeight005;
                case 9: return LineWeight.LineWeight009;
                case 13: return LineWeight.LineWeight013;
                case 15: return LineWeight.LineWeight015;
                case 18: return LineWeight.LineWeight018;
                case 20: return LineWeight.LineWeight020;
                case 25: return LineWeight.LineWeight025;
                case 30: return LineWeight.LineWeight030;
                case 35: return LineWeight.LineWeight035;
                case 40: return LineWeight.LineWeight040;
                case 50: return LineWeight.LineWeight050;
                case 53: return LineWeight.LineWeight053;
                case 60: return LineWeight.LineWeight060;
                case 70: return LineWeight.LineWeight070;
                case 80: return LineWeight.LineWeight080;
                case 90: return LineWeight.LineWeight090;
                case 100: return LineWeight.LineWeight100;
                case 106: return LineWeight.LineWeight106;
                case 120: return LineWeight.LineWeight120;
                case 140: return LineWeight.LineWeight140;
                case 158: return LineWeight.LineWeight158;
                case 200: return LineWeight.LineWeight200;
                case 211: return LineWeight.LineWeight211;
                // Negative inputs also land here, since no case is below zero; for example, -0.25
                // gives -25.
                default: return LineWeight.ByLineWeightDefault;
            }
        }

        /// <summary>
        /// Command to create a new stick style
        /// </summary>
        public RelayCommand CreateNewStickStyleCommand => 
            _createNewStickStyleCommand ?? (_createNewStickStyleCommand = new RelayCommand(CreateNewStickStyle, () => HasStyleLibrary));
        
        /// <summary>
        /// Command to rename the selected stick style
        /// </summary>
        public RelayCommand RenameStickStyleCommand => 
            _renameStickStyleCommand ?? (_renameStickStyleCommand = new RelayCommand(RenameStickStyle, () => HasSelectedStickStyle));
        
        /// <summary>
        /// Command to duplicate the selected stick style
        /// </summary>
        public RelayCommand DuplicateStickStyleCommand => 
            _duplicateStickStyleCommand ?? (_duplicateStickStyleCommand = new RelayCommand(DuplicateStickStyle, () => HasSelectedStickStyle));
        
        /// <summary>
        /// Command to delete the selected stick style
        /// </summary>
        public RelayCommand DeleteStickStyleCommand => 
            _deleteStickStyleCommand ?? (_deleteStickStyleCommand = new RelayCommand(DeleteStickStyle, () => HasSelectedStickStyle));
        
        /// <summary>
        /// Command to save the current stick style
        /// </summary>
        public RelayCommand SaveStickStyleCommand => 
            _saveStickStyleCommand ?? (_saveStickStyleCommand = new RelayCommand(SaveStickStyle, () => HasSelectedStickStyle && HasUnsavedChanges));
        


        /// <summary>
        /// Create a new stick style
        /// </summary>
        private void CreateNewStickStyle()
        {
            try
            {
                WriteToConsole($"Creating new stick style...");
                
                string defaultName = "New Stick Style";
                string newStyleName = PromptForStyleName(defaultName);
                
                // An empty or whitespace-only reply counts as cancel, and nothing is written to
                // the library or the list.
                if (string.IsNullOrWhiteSpace(newStyleName))
                {
                    WriteToConsole($"Style creation cancelled");
                    return;
                }
                
                // Check if style already exists
                if (AvailableStickStyles.Contains(newStyleName))
                {
                    // A name already in AvailableStickStyles is refused before the library is
                    // touched, and the error flag is set along with the status message.
                    WriteWarningToConsole($"Style '{newStyleName}' already exists");
                    StyleLibraryStatusMessage = "Style name already exists";
                    HasStyleLibraryError = true;
                    return;
                }
                
                // Add new style to library
                GeoSticksStyleLibrary.AddStickStyle(StyleLibraryPath, newStyleName);
                // The list is updated only after the library call has returned, so an exception
                // from the library leaves the list and the selection unchanged.
                AvailableStickStyles.Add(newStyleName);
                // Selecting the new name makes the rename, duplicate, delete and save commands act
                // on it next.
                SelectedStickStyle = newStyleName;
                
                WriteSuccessToConsole($"Created new style: {newStyleName}");
                StyleLibraryStatusMessage = $"Created style: {newStyleName}";
                HasStyleLibraryError = false;
            }
            catch (System.Exception ex)
            {
                // Any exception ends here and is reported in both the console and the status
                // message, with the error flag set.
                WriteErrorToConsole($"Error creating stick style", ex);
                StyleLibraryStatusMessage = $"Error creating style: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }
        
        /// <summary>
        /// Rename the selected stick style
        /// </summary>
        private void RenameStickStyle()
        {
            try
            {
                // Returns with only a console warning when nothing is selected, leaving the status
                // message as it was.
                if (string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole($"No style selected to rename");
                    return;
                }
                
                WriteToConsole($"Renaming stick style: {SelectedStickStyle}...");
                
                // The current name is offered as the starting text of the prompt.
                string newStyleName = PromptForStyleName(SelectedStickStyle);
                
                if (string.IsNullOrWhiteSpace(newStyleName))
                {
                    WriteToConsole($"Style rename cancelled");
                    return;
                }
                
                // This check comes before the duplicate test because the current name is itself in
                // AvailableStickStyles and would otherwise be reported as already existing.
                if (newStyleName == SelectedStickStyle)
                {
                    WriteToConsole($"Style name unchanged");
                    return;
                }
                
                // Check if new name already exists
                if (AvailableStickStyles.Contains(newStyleName))
                {
                    WriteWarningToConsole($"Style '{newStyleName}' already exists");
                    StyleLibraryStatusMessage = "Style name already exists";
                    HasStyleLibraryError = true;
                    return;
                }
                
                // Rename style in library
                var oldName = SelectedStickStyle;
                // The library is renamed first; if this throws, the catch below reports it and the
                // list still holds the old name.
                GeoSticksStyleLibrary.RenameStickStyle(StyleLibraryPath, oldName, newStyleName);
                
                // Update UI
                int index = AvailableStickStyles.IndexOf(oldName);
                // Replacing the entry in place keeps the style at the same position in the list
                // instead of moving it to the end.
                AvailableStickStyles[index] = newStyleName;
                // oldName was captured before this assignment changes SelectedStickStyle, because
                // the log and status lines below still need the previous name.
                SelectedStickStyle = newStyleName;
                
                WriteSuccessToConsole($"Renamed style: '{oldName}' to '{newStyleName}'");
                StyleLibraryStatusMessage = $"Renamed to: {newStyleName}";
                HasStyleLibraryError = false;
            }
            catch (System.Exception ex)
            {
                WriteErrorToConsole($"Error renaming stick style", ex);
                StyleLibraryStatusMessage = $"Error renaming style: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }
        
        /// <summary>
        /// Duplicate the selected stick style
        /// </summary>
        private void DuplicateStickStyle()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole($"No style selected to duplicate");
                    return;
                }
                
                WriteToConsole($"Duplicating stick style: {SelectedStickStyle}...");
                
                // The prompt is filled in with the selected name plus " Copy", so "Road A"
                // suggests "Road A Copy". That suggestion is still checked against existing names
                // below.
                string newStyleName = PromptForStyleName(SelectedStickStyle + " Copy");
                
                if (string.IsNullOrWhiteSpace(newStyleName))
                {
                    WriteToConsole($"Style duplication cancelled");
                    return;
                }
                
                // Check if new name already exists
                if (AvailableStickStyles.Contains(newStyleName))
                {
                    WriteWarningToConsole($"Style '{newStyleName}' already exists");
                    StyleLibraryStatusMessage = "Style name already exists";
                    HasStyleLibraryError = true;
                    return;
                }
                
                // Duplicate style in library
                GeoSticksStyleLibrary.DuplicateStickStyle(StyleLibraryPath, SelectedStickStyle, newStyleName);
                
                // Update UI
                AvailableStickStyles.Add(newStyleName);
                // The copy is appended to the end of the list and becomes the selection, while the
                // original stays both in the library and in the list.
                SelectedStickStyle = newStyleName;
                
                WriteSuccessToConsole($"Duplicated style: {newStyleName}");
                StyleLibraryStatusMessage = $"Duplicated to: {newStyleName}";
                HasStyleLibraryError = false;
            }
            catch (System.Exception ex)
            {
                WriteErrorToConsole($"Error duplicating stick style", ex);
                StyleLibraryStatusMessage = $"Error duplicating style: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }
        
        /// <summary>
        /// Delete the selected stick style
        /// </summary>
        private void DeleteStickStyle()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole($"No style selected to delete");
                    return;
                }
                
                WriteToConsole($"Deleting stick style: {SelectedStickStyle}...");
                
                // Confirm deletion
                var result = MessageBox.Show(
                    $"Are you sure you want to delete the style '{SelectedStickStyle}'?",
                    "Delete Style",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                
                // Any answer other than Yes cancels without touching the library.
                if (result != MessageBoxResult.Yes)
                {
                    WriteToConsole($"Style deletion cancelled");
                    return;
                }
                
                // Delete style from library
                var styleToDelete = SelectedStickStyle;
                // The library deletion runs before the list changes, so a failure leaves the style
                // listed.
                GeoSticksStyleLibrary.DeleteStickStyle(StyleLibraryPath, SelectedStickStyle);
                
                // Remove from UI
                AvailableStickStyles.Remove(SelectedStickStyle);
                
                // Select first available style if any
                if (AvailableStickStyles.Count > 0)
                {
                    // After removal the first remaining style becomes selected; when the list is
                    // now empty, this code does not change the selection.
                    SelectedStickStyle = AvailableStickStyles[0];
                }
                
                // styleToDelete holds the name captured before removal, because SelectedStickStyle
                // may already point at another style by now.
                WriteSuccessToConsole($"Deleted style: {styleToDelete}");
                StyleLibraryStatusMessage = $"Deleted: {styleToDelete}";
                HasStyleLibraryError = false;
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException is handled apart from other failures. Its message
                // is shown as given and logged as a warning, not as an error with the exception
                // details.
                WriteWarningToConsole(ex.Message);
                StyleLibraryStatusMessage = ex.Message;
                HasStyleLibraryError = true;
            }
            catch (System.Exception ex)
            {
                WriteErrorToConsole($"Error deleting stick style", ex);
                StyleLibraryStatusMessage = $"Error deleting style: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }
        
        /// <summary>
        /// Save the current stick style
        /// </summary>
        private void SaveStickStyle()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedStickStyle))
                {
                    WriteWarningToConsole($"No style selected to save");
                    return;
                }
                
                WriteToConsole($"Saving stick style: {SelectedStickStyle}...");
                
                // Save all header components to library
                if (HeaderComponents != null && HeaderComponents.Count > 0)
                {
                    // ToList hands the library a new list holding the header components as they
                    // are at this moment.
                    var components = HeaderComponents.ToList();
                    // All header components go to the library in one call, passed with "Header"
                    // and the selected style name.
                    GeoSticksStyleLibrary.SaveAllComponents(StyleLibraryPath, SelectedStickStyle, "Header", components);
                    WriteToConsole($"Saved {components.Count} header component(s)");
                }
                
                // The unsaved flag is cleared even when HeaderComponents is null or empty and
                // nothing was written. Clearing it also makes the save command's CanExecute
                // condition false until changes are marked again.
                HasUnsavedChanges = false;
                WriteSuccessToConsole($"✓ Saved style: {SelectedStickStyle}");
                StyleLibraryStatusMessage = $"✓ Style saved: {SelectedStickStyle}";
                HasStyleLibraryError = false;
            }
            catch (System.Exception ex)
            {
                WriteErrorToConsole($"Error saving stick style", ex);
                StyleLibraryStatusMessage = $"Error saving style: {ex.Message}";
                HasStyleLibraryError = true;
            }
        }
        


        /// <summary>
        /// This saves GeoSticksViewModel settings to the xdata dictionary
        /// </summary>
        private void SaveStickStylerSettingsToXData()
        {
            WriteToConsole("Saving StickStyler Settings to XData...");
            WriteToConsole($"  StyleLibraryPath: {StyleLibraryPath ?? "(null)"}");
            
            // The active document is locked for the whole write, as AutoCAD requires when a
            // drawing database is changed from outside a command, such as from a palette.
            using (AutoCAD.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Recreate master dictionary if it was disposed
                if (xDataMaster == null)
                {
                    WriteToConsole("  xDataMaster is null, reinitializing...");
                    xDataMaster = C3Dxdata.GetXdataDictionary(xDataMasterName, true);
                }
                
                // Get or create the sub-dictionary
                xDataSubStickStyler = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubStickStylerName, true);
                
                // When no sub-dictionary comes back, nothing is written and only a warning is
                // logged.
                if (xDataSubStickStyler != null)
                {
                    WriteToConsole($"Found/Created XData sub-dictionary: {xDataSubStickStylerName}");
                    
                    // The transaction is started on the sub-dictionary's own database, so the
                    // write goes to the drawing that holds it.
                    using (Transaction tr = xDataSubStickStyler.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The dictionary is opened for write because, in this single
                            // transaction, every existing entry is removed and the new record is
                            // added.
                            var subDict = (DBDictionary)tr.GetObject(xDataSubStickStyler.ObjectId, OpenMode.ForWrite);
                            
                            // Remove existing records
                            var keysToRemove = new List<string>();
                            // Keys are first gathered into a separate list, because removing
                            // entries while enumerating the dictionary itself would break the
                            // enumeration.
                            foreach (DBDictionaryEntry entry in subDict)
                            {
                                keysToRemove.Add(entry.Key);
                            }
                            foreach (string key in keysToRemove)
                            {
                                // Each entry is removed from the dictionary and its object is also
                                // erased, so old records do not stay in the database detached from
                                // the dictionary. After this loop the dictionary is empty.
                                var objId = subDict.GetAt(key);
                                subDict.Remove(key);
                                var dbObj = tr.GetObject(objId, OpenMode.ForWrite);
                                dbObj.Erase();
                                WriteToConsole($"  Removed old XData key: {key}");
                            }
                            
                            // Save style library path
                            var pathRecord = new Xrecord();
                            // The record holds a 1001 entry naming the value and a 1000 entry
                            // holding the path, and the reader below looks only for the 1000
                            // entry. A null path is stored as an empty string, which the reader
                            // treats as no path.
                            pathRecord.Data = new ResultBuffer(
                                new TypedValue(1001, "StyleLibraryPath"),
                                new TypedValue(1000, StyleLibraryPath ?? "")
                            );
                            // SetAt puts the record in the dictionary and AddNewlyCreatedDBObject
                            // registers it with the transaction; both are needed before commit for
                            // the record to be kept.
                            subDict.SetAt("StyleLibraryPath", pathRecord);
                            tr.AddNewlyCreatedDBObject(pathRecord, true);
                            WriteToConsole($"  Saved StyleLibraryPath");
                            
                            // All older keys were removed just above, so this count covers only
                            // the record added in this transaction.
                            int recordCount = subDict.Count;
                            tr.Commit();
                            WriteSuccessToConsole($"StickStyler settings saved successfully ({recordCount} records)");
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            // Only AutoCAD runtime exceptions are caught here; aborting discards
                            // both the removals and the new record, leaving the dictionary as it
                            // was.
                            WriteErrorToConsole($"Error saving StickStyler settings to XData", ex);
                            tr.Abort();
                        }
                    }
                }
                else
                {
                    WriteWarningToConsole($"Cannot save StickStyler settings - xDataSubStickStyler is null");
                }
            }
        }

        /// <summary>
        /// This reads GeoSticksViewModel settings from the xdata dictionary
        /// </summary>
        private void ReadStickStylerSettingsFromXData()
        {
            WriteToConsole("Reading StickStyler Settings from XData...");
            
            // Unlike on save, no third argument is passed. A null result and an empty dictionary
            // both lead to the defaults branch at the end.
            xDataSubStickStyler = C3Dxdata.GetSubXdataDictionary(xDataMasterName, xDataSubStickStylerName);
            
            if (xDataSubStickStyler != null && xDataSubStickStyler.Count > 0)
            {
                WriteToConsole($"Found XData sub-dictionary: {xDataSubStickStylerName}");
                WriteToConsole($"XData record count: {xDataSubStickStyler.Count}");
                
                // The read transaction starts on the dictionary's own database, and the document
                // is not locked here because nothing is written.
                using (Transaction tr = xDataSubStickStyler.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var subDict = (DBDictionary)tr.GetObject(xDataSubStickStyler.ObjectId, OpenMode.ForRead);
                        
                        WriteToConsole($"Reading from XData dictionary with {subDict.Count} entries");
                        
                        // Read style library path
                        if (subDict.Contains("StyleLibraryPath"))
                        {
                            // Only the StyleLibraryPath key is read, and any other entries in the
                            // dictionary are ignored.
                            var objId = subDict.GetAt("StyleLibraryPath");
                            var xRec = (Xrecord)tr.GetObject(objId, OpenMode.ForRead);
                            var data = xRec.Data;
                            var iter = data.GetEnumerator();
                            
                            // The loop takes the first entry with type code 1000 and then stops,
                            // passing over the 1001 name entry written before it.
                            while (iter.MoveNext())
                            {
                                var value = iter.Current;
                                if (value.TypeCode == 1000)
                                {
                                    string path = value.Value.ToString();
                                    // An empty stored path, as written when StyleLibraryPath was
                                    // null at save time, leaves the current StyleLibraryPath
                                    // unchanged.
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // The path is applied even when the file is missing, so
                                        // the setting is kept and only the loading is skipped.
                                        StyleLibraryPath = path;
                                        WriteToConsole($"  Read StyleLibraryPath: {StyleLibraryPath}");
                                        
                                        // Load style library if file exists
                                        if (System.IO.File.Exists(path))
                                        {
                                            WriteToConsole($"  Library file exists, loading...");
                                            // LoadStyleLibrary runs while this read transaction is
                                            // still open and after StyleLibraryPath has already
                                            // been set.
                                            LoadStyleLibrary();
                                        }
                                        else
                                        {
                                            WriteWarningToConsole($"  Library file not found: {path}");
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        
                        // The read-only transaction is committed rather than aborted, which ends
                        // it without undoing anything.
                        tr.Commit();
                        WriteSuccessToConsole("Successfully read StickStyler settings from XData");
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception is caught here, and the using block then disposes the
                        // transaction without a commit. StyleLibraryPath keeps whatever value it
                        // had when the error occurred, which may already be the newly read path.
                        WriteErrorToConsole($"Error reading StickStyler settings from XData", ex);
                    }
                }
            }
            else
            {
                // A missing sub-dictionary is told apart from one that exists with no records;
                // both cases leave the current settings as they are.
                if (xDataSubStickStyler == null)
                {
                    WriteToConsole("No StickStyler Settings XData found - using defaults");
                }
                else
                {
                    WriteToConsole($"StickStyler Settings XData dictionary exists but is empty ({xDataSubStickStyler.Count} records) - using defaults");
                }
            }
        }

        #region IDisposable Implementation

        /// <summary>
        /// As an explicit interface implementation, this is reached only through an IDisposable
        /// reference, and it only forwards to PaletteViewModel's Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            // First call base class to cleanup PaletteViewModel.
            base.Dispose();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// A change in table validity re-evaluates whether the confirm and insert commands can run.
        /// </summary>
        private void OnPointTableDefinition_ValidChanged(object s, PropertyChangedEventArgs e)
        {
            // nameof yields just "IsValid", so any IsValid change raised by the sender matches.
            // The null-conditional calls skip commands that have not been created yet.
            if (e.PropertyName == nameof(_pointTableDefinition.IsValid))
            {
                // Both commands re-evaluate their CanExecute conditions, so anything bound to them
                // updates as the table becomes valid or invalid.
                _confirmPointTableCommand?.NotifyCanExecuteChanged();
                _insertPointsToDrawingCommand?.NotifyCanExecuteChanged();
                WriteToConsole($"Point Table IsValid changed to: {_pointTableDefinition.IsValid}");
            }
        }

        private void OnValidatingChanged(object s, PropertyChangedEventArgs e)
        {
            // An IsValidating change affects only the confirm command here; this handler leaves
            // the insert command alone.
            if (e.PropertyName == nameof(IsValidating))
            {
                _confirmPointTableCommand?.NotifyCanExecuteChanged();
            }
        }
        #endregion

        #region GeoSticks Point Table

        private void OnValidChanged(object s, PropertyChangedEventArgs e)
        {
            // Uses the same IsValid test as the handler above but refreshes only the confirm
            // command, leaving the insert command's availability as it was.
            if (e.PropertyName == nameof(_pointTableDefinition.IsValid))
            {
                _confirmPointTableCommand?.NotifyCanExecuteChanged();
                WriteToConsole($"Point Table IsValid changed to: {_pointTableDefinition.IsValid}");
            }
        }
        #endregion
    }
}
