/*
 * Writes a processed drawing database into an export folder, either as one DWG or as one DWG per
 * paper space layout. Both paths build the output name from the source file name and switch to a
 * "_processed.dwg" name when that would overwrite the source. The per-layout path first saves the
 * whole drawing and reopens that file in a side database. For each layout it saves a copy with
 * every other paper space layout erased, then deletes the whole-drawing file. The stopOnError flag
 * decides whether save errors are wrapped in ProcessingException with component, item and context
 * details.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Handles saving drawings to export folder (Single File or Multiple Layout Files)
    /// Implements Fail Fast and Stop on Error pattern
    /// </summary>
    public class DrawingExporter
    {
        private readonly string exportFolderPath;
        private readonly Action<string> logger;
        /// <summary>
        /// Save failures are thrown in both modes. This flag chooses between a ProcessingException
        /// wrapper and the original exception, and in the layout loop it decides whether one failed
        /// layout ends the run.
        /// </summary>
        private readonly bool stopOnError;

        public DrawingExporter(string exportFolderPath, Action<string> logger = null, bool stopOnError = false)
        {
            this.exportFolderPath = exportFolderPath;
            this.logger = logger;
            this.stopOnError = stopOnError;
        }


        // ========================================
        // Single File Save
        // ========================================
        public void SaveAsSingleFile(Database db, DrawingFile drawing)
        {
            var fileName = Path.GetFileName(drawing.FilePath);
            var outputPath = Path.Combine(exportFolderPath, fileName);

            // Keeps the source from being overwritten when the export folder is the source folder;
            // the comparison ignores case. For example, exporting C:\Jobs\Plan.dwg into C:\Jobs
            // gives C:\Jobs\Plan_processed.dwg. The suffix always brings a .dwg extension.
            if (string.Equals(drawing.FilePath, outputPath, StringComparison.OrdinalIgnoreCase))
            {
                var newFileName = Path.GetFileNameWithoutExtension(fileName) + "_processed.dwg";
                outputPath = Path.Combine(exportFolderPath, newFileName);
            }

            logger?.Invoke($"  [{drawing.FileName}] Saving to: {outputPath}");

            try
            {
                db.SaveAs(outputPath, Autodesk.AutoCAD.DatabaseServices.DwgVersion.AC1032);
                logger?.Invoke($"  [{drawing.FileName}] File saved successfully");
            }
            catch (System.Exception ex)
            {
                logger?.Invoke($"  [{drawing.FileName}] ERROR: Failed to save file: {ex.Message}");

                if (stopOnError)
                {
                    throw new ProcessingException("Failed to save drawing file", ex)
                    {
                        Component = "File Save",
                        FailedItem = drawing.FileName,
                        Context = $"Output path: {outputPath}"
                    };
                }

                // Without stopOnError the original exception is rethrown with its stack intact, so
                // the caller still sees the failure.
                throw;
            }

        }

        // ========================================
        // Multiple Layout Files Save
        // ========================================
        public void SaveAsMultipleLayoutFiles(Database db, DrawingFile drawing)
        {
            // Step 1: Prepare database for saving to avoid DWGXREF errors
            try
            {
                logger?.Invoke($"  [{drawing.FileName}] Preparing database for save...");

                // Ensure all entities are properly committed
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Just accessing and committing ensures the database state is clean
                    tr.Commit();
                }

                logger?.Invoke($"  [{drawing.FileName}] Database preparation completed");
            }
            catch (System.Exception ex)
            {
                logger?.Invoke($"  [{drawing.FileName}] Warning: Database preparation issue: {ex.Message}");
                // Continue anyway - let the save attempt provide the real error
            }

            var fileName = Path.GetFileName(drawing.FilePath);
            var outputPath = Path.Combine(exportFolderPath, fileName);

            // This is the same overwrite guard as the single-file path. The whole-drawing file,
            // e.g. Plan.dwg or Plan_processed.dwg, lands beside the layout files and is reread
            // later as their source.
            if (string.Equals(drawing.FilePath, outputPath, StringComparison.OrdinalIgnoreCase))
            {
                var newFileName = Path.GetFileNameWithoutExtension(fileName) + "_processed.dwg";
                outputPath = Path.Combine(exportFolderPath, newFileName);
            }

            // Step 2: First save complete file to ensure all DWG references are available
            logger?.Invoke($"  [{drawing.FileName}] Saving complete file with all layouts to: {Path.GetFileName(outputPath)}");

            // Add auditing before save to detect potential issues
            try
            {
                // Audit problems are logged but never stop the save that follows.
                db.Audit(true, false);
                logger?.Invoke($"  [{drawing.FileName}] Database audit completed before save");
            }
            catch (System.Exception ex)
            {
                logger?.Invoke($"  [{drawing.FileName}] Warning: Database audit issue: {ex.Message}");
            }

            try
            {
                db.SaveAs(outputPath, Autodesk.AutoCAD.DatabaseServices.DwgVersion.AC1032);
                logger?.Invoke($"  [{drawing.FileName}] Complete file saved successfully");
            }
            catch (System.Exception ex)
            {
                logger?.Invoke($"  [{drawing.FileName}] ERROR: Failed to save complete file: {ex.Message}");

                // A failure here ends the method before any layout file is made, in either mode.
                if (stopOnError)
                {
                    throw new ProcessingException("Failed to save complete file before layout split", ex)
                    {
                        Component = "File Save",
                        FailedItem = drawing.FileName,
                        Context = $"Output path: {outputPath}"
                    };
                }

                throw;
            }

            // Step 3: Get layouts from the saved file
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layoutDict = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                var layoutsToExport = new List<string>();

                // ModelType filters out model space, so only paper space layout names are
                // gathered. They are taken in dictionary order, which sets the order in which the
                // files are written.
                foreach (var entry in layoutDict)
                {
                    var layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                    if (!layout.ModelType)
                    {
                        layoutsToExport.Add(layout.LayoutName);
                    }
                }

                tr.Commit();

                // Returning here skips the delete step, so a drawing with no paper space layouts
                // keeps the whole-drawing file as its only output.
                if (layoutsToExport.Count == 0)
                {
                    logger?.Invoke($"  [{drawing.FileName}] No paper space layouts found");
                    return;
                }

                logger?.Invoke($"  [{drawing.FileName}] Found {layoutsToExport.Count} paper space layout(s), splitting into separate files...");

                var drawingNameWithoutExt = Path.GetFileNameWithoutExtension(drawing.FilePath);

                // Step 4: Load saved file and split into individual layout files
                int successCount = 0;
                // successCount and failedCount only feed the summary log line; they don't change
                // the outcome.
                int failedCount = 0;

                // The side database is created empty and without a document, then filled from the
                // file just saved. Each copy is therefore taken from the file as written to disk,
                // not from db.
                using (var sourceDb = new Database(false, true))
                {
                    // Load the complete file we just saved (with all references intact)
                    sourceDb.ReadDwgFile(outputPath, FileOpenMode.OpenForReadAndAllShare, true, "");

                    // Now export each layout from the complete file
                    foreach (var layoutName in layoutsToExport)
                    {
                        // Each layout gets a fresh Wblock copy of the whole source, so erasing
                        // layouts in one copy never affects the next.
                        try
                        {
                            // Create a copy of the source database
                            using (var layoutDb = sourceDb.Wblock())
                            {
                                // Remove all paper space layouts except the one we want
                                using (var layoutTr = layoutDb.TransactionManager.StartTransaction())
                                {
                                    var layoutDbDict = (DBDictionary)layoutTr.GetObject(layoutDb.LayoutDictionaryId, OpenMode.ForRead);
                                    // Erasing happens in a second pass over these IDs, so the
                                    // dictionary is not modified while it is being enumerated.
                                    var layoutsToRemove = new List<ObjectId>();

                                    // Identify layouts to remove
                                    foreach (var layoutEntry in layoutDbDict)
                                    {
                                        var candidate = (Layout)layoutTr.GetObject(layoutEntry.Value, OpenMode.ForRead);
                                        // The model layout is never erased. Only paper space
                                        // layouts other than the target are collected, so each
                                        // output keeps model space plus one layout.
                                        if (!candidate.ModelType && candidate.LayoutName != layoutName)
                                        {
                                            layoutsToRemove.Add(layoutEntry.Value);
                                        }
                                    }

                                    // Remove the identified layouts
                                    foreach (var objId in layoutsToRemove)
                                    {
                                        var layoutObj = (Layout)layoutTr.GetObject(objId, OpenMode.ForWrite);
                                        layoutObj.Erase();
                                    }

                                    layoutTr.Commit();
                                }

                                // Save as new file named after the source file + layout name
                                var safeLayoutName = MakeSafeFileName(layoutName);
                                // The file name is the source name plus the cleaned layout name.
                                // For example, Plan.dwg with layout "Sheet 1" gives
                                // Plan_Sheet_1.dwg. This name does not get the _processed suffix.
                                var newFileName = drawingNameWithoutExt + "_" + safeLayoutName + ".dwg";
                                var newFilePath = Path.Combine(exportFolderPath, newFileName);

                                layoutDb.SaveAs(newFilePath, Autodesk.AutoCAD.DatabaseServices.DwgVersion.AC1032);
                                logger?.Invoke($"  [{drawing.FileName}] Saved layout '{layoutName}' to: {newFileName}");
                                successCount++;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            failedCount++;
                            logger?.Invoke($"  [{drawing.FileName}] Failed to save layout '{layoutName}': {ex.Message}");

                            // With stopOnError, the first failed layout ends the loop and the
                            // method, so later layouts and the delete step are skipped. Otherwise
                            // the failure is counted and the next layout is tried.
                            if (stopOnError)
                            {
                                throw new ProcessingException($"Failed to export layout: {layoutName}", ex)
                                {
                                    Component = "Layout Export",
                                    FailedItem = layoutName,
                                    Context = $"Drawing: {drawing.FileName}"
                                };
                            }
                        }
                    }
                }

                if (failedCount > 0)
                {
                    logger?.Invoke($"  [{drawing.FileName}] Layout export complete: {successCount} succeeded, {failedCount} failed");
                }
                else
                {
                    logger?.Invoke($"  [{drawing.FileName}] Layout export complete: All {successCount} layout(s) exported successfully");
                }

                // Step 5: Delete the interim complete file since we only want the individual layout files
                try
                {
                    // The whole-drawing file is deleted even when some layouts failed, leaving
                    // only the layout files that succeeded.
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                        logger?.Invoke($"  [{drawing.FileName}] Deleted complete file (keeping only individual layouts)");
                    }
                }
                catch (System.Exception ex)
                {
                    logger?.Invoke($"  [{drawing.FileName}] Warning: Could not delete complete file: {ex.Message}");
                    // Don't fail the whole operation if we can't delete the temp file
                }
            }
        }

        /// <summary>
        /// Replaces each character that Path reports as invalid in a file name, and each space,
        /// with an underscore; e.g. "A/B 1" becomes "A_B_1".
        /// </summary>
        private static string MakeSafeFileName(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }

            fileName = fileName.Replace(' ', '_');
            return fileName;
        }


    }
}
