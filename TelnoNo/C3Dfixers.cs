/*
 * Rebuilds a drawing file by cloning its model space into a fresh database and then swapping the
 * files. The source is read into a side database, and a new database receives a few unit header
 * values, the Civil 3D drawing units (kept or forced) and a wblock clone of every model space
 * object. The result is saved under a random name in the temp folder. The original is then moved
 * into an "SS" folder beside it with a timestamped name, and the temp file is moved into its
 * place. Progress and errors go to an optional editor, and the outcome is returned in a result
 * object.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

public class C3Dfixers
{
    /// <summary>
    /// BackupFilePath is only set once the file swap has run; Success is true only after that.
    /// </summary>
    public class WblockCleanResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string BackupFilePath { get; set; }
    }

    /// <summary>
    /// KeepExisting copies the source drawing's Civil 3D units unchanged.
    /// </summary>
    public enum Civil3DUnitOverride
    {
        KeepExisting = 0,
        ForceMetric = 1,      // DrawingUnitType.Meters
        ForceImperial = 2      // DrawingUnitType.Feet
    }

    /// <summary>
    /// Steps run in a fixed order: check the file, read it, copy settings, clone, save to temp,
    /// then swap. Any exception in the body is caught and reported through the result instead of
    /// being thrown.
    /// </summary>
    public static WblockCleanResult WblockCleanDrawing(
        string filePath,
        Editor ed = null,
        Civil3DUnitOverride unitOverride = Civil3DUnitOverride.KeepExisting)
    {
        var result = new WblockCleanResult { Success = false };

        try
        {
            // A missing file returns before any database or temp file is created.
            if (!File.Exists(filePath))
            {
                result.ErrorMessage = $"File not found: {filePath}";
                ed?.WriteMessage($"  ERROR: {result.ErrorMessage}\n");
                return result;
            }

            string fileName = Path.GetFileName(filePath);
            string tempPath = Path.GetTempPath();
            // The temp file is later moved, not copied, over the original path.
            string tempFileName = Path.GetRandomFileName() + ".dwg";
            string tempFilePath = Path.Combine(tempPath, tempFileName);

            ed?.WriteMessage($"  Loading database...\n");

            // Load original drawing
            using (Database originalDb = new Database(false, true))
            {
                // Opened read-only with sharing allowed, with code-page conversion enabled and an
                // empty password.
                originalDb.ReadDwgFile(filePath, FileOpenMode.OpenForReadAndAllShare, true, "");

                // Create new database
                using (Database newDb = new Database(true, true))
                {
                    // Settings are copied before the clone, so cloned entities land in a database
                    // that already has the source units.
                    CopyDatabaseSettings(originalDb, newDb);
                    ApplyCivil3DSettings(originalDb, newDb, unitOverride, ed);
                    int entityCount = CloneModelSpaceEntities(originalDb, newDb, ed);

                    // The count is the number of objects in the new model space after cloning.
                    if (entityCount == 0)
                        ed?.WriteMessage($"  Warning: Model space is empty\n");
                    else
                        ed?.WriteMessage($"  Cloned {entityCount} object(s)\n");

                    // Save temp file
                    newDb.SaveAs(tempFilePath, DwgVersion.Newest);
                }
            }

            // Guards against a save that left no file, before the original is touched.
            if (!File.Exists(tempFilePath))
                throw new Exception("Temporary file was not created");

            // Create backup and replace original
            result.BackupFilePath = CreateBackupAndReplace(filePath, tempFilePath, ed);

            ed?.WriteMessage($"  ? {fileName} cleaned successfully\n");
            result.Success = true;
            return result;
        }
        catch (Exception ex)
        {
            result.ErrorMessage = ex.Message;
            ed?.WriteMessage($"  ERROR: {ex.Message}\n");
            return result;
        }
    }

    /// <summary>
    /// Only insertion units, linear and angular unit format and precision, and the measurement
    /// system are carried over; other header values keep the new database's defaults.
    /// </summary>
    private static void CopyDatabaseSettings(Database sourceDb, Database newDb)
    {
        newDb.Insunits = sourceDb.Insunits;
        newDb.Lunits = sourceDb.Lunits;
        newDb.Luprec = sourceDb.Luprec;
        newDb.Aunits = sourceDb.Aunits;
        newDb.Auprec = sourceDb.Auprec;
        newDb.Measurement = sourceDb.Measurement;
    }

    /// <summary>
    /// Any exception, for example when the drawing has no Civil 3D data, is reported as "Not a
    /// Civil 3D drawing", and the new database keeps its default Civil units.
    /// </summary>
    private static void ApplyCivil3DSettings(
        Database sourceDb,
        Database newDb,
        Civil3DUnitOverride unitOverride,
        Editor ed = null)
    {
        try
        {
            CivilDocument sourceCivilDoc = CivilDocument.GetCivilDocument(sourceDb);
            if (sourceCivilDoc != null)
            {
                CivilDocument newCivilDoc = CivilDocument.GetCivilDocument(newDb);
                if (newCivilDoc != null)
                {
                    DrawingUnitType currentUnits = sourceCivilDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits;
                    DrawingUnitType unitsToApply = currentUnits;

                    if (unitOverride == Civil3DUnitOverride.ForceMetric)
                    {
                        unitsToApply = DrawingUnitType.Meters;
                        ed?.WriteMessage("  Civil 3D units set to: Metric (Meters)\n");
                    }
                    else if (unitOverride == Civil3DUnitOverride.ForceImperial)
                    {
                        unitsToApply = DrawingUnitType.Feet;
                        ed?.WriteMessage("  Civil 3D units set to: Imperial (Feet)\n");
                    }
                    else
                    {
                        ed?.WriteMessage($"  Civil 3D units preserved: {currentUnits}\n");
                    }

                    // The chosen units are written to the new database even when they equal the
                    // source's.
                    newCivilDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits = unitsToApply;
                }
            }
        }
        catch (Exception)
        {
            ed?.WriteMessage($"  Note: Not a Civil 3D drawing\n");
        }
    }

    /// <summary>
    /// Clones every model space object in one WblockCloneObjects call and returns how many objects
    /// the new model space holds afterwards; an empty source returns 0 without opening the new
    /// database.
    /// </summary>
    private static int CloneModelSpaceEntities(Database sourceDb, Database newDb, Editor ed = null)
    {
        int entityCount = 0;

        using (Transaction sourceTr = sourceDb.TransactionManager.StartTransaction())
        {
            BlockTable sourceBt = (BlockTable)sourceTr.GetObject(sourceDb.BlockTableId, OpenMode.ForRead);
            BlockTableRecord sourceModelSpace = (BlockTableRecord)sourceTr.GetObject(
                sourceBt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            ObjectIdCollection idsToClone = new ObjectIdCollection();
            foreach (ObjectId objId in sourceModelSpace)
            {
                idsToClone.Add(objId);
            }

            if (idsToClone.Count > 0)
            {
                using (Transaction newTr = newDb.TransactionManager.StartTransaction())
                {
                    BlockTable newBt = (BlockTable)newTr.GetObject(newDb.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord newModelSpace = (BlockTableRecord)newTr.GetObject(
                        newBt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    IdMapping idMapping = new IdMapping();
                    // With DuplicateRecordCloning.Replace, referenced records such as layers that
                    // already exist by name in the new database are overwritten by the source
                    // versions.
                    sourceDb.WblockCloneObjects(
                        idsToClone,
                        newModelSpace.ObjectId,
                        idMapping,
                        DuplicateRecordCloning.Replace,
                        false);

                    foreach (ObjectId id in newModelSpace)
                        entityCount++;

                    newTr.Commit();
                }
            }

            sourceTr.Commit();
        }

        return entityCount;
    }

    /// <summary>
    /// Backups go to an "SS" folder next to the original, named like
    /// "Site_yyyy-MM-dd@HH-mm-ss_wblockcleaned.dwg" for "Site.dwg".
    /// </summary>
    private static string CreateBackupAndReplace(string originalFilePath, string tempFilePath, Editor ed = null)
    {
        string SSFolder = Path.Combine(Path.GetDirectoryName(originalFilePath), "SS");

        if (!Directory.Exists(SSFolder))
            Directory.CreateDirectory(SSFolder);

        string datePart = DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss");
        string backupFileName = Path.GetFileNameWithoutExtension(originalFilePath) + "_" + datePart + "_wblockcleaned.dwg";
        string backupFilePath = Path.Combine(SSFolder, backupFileName);

        ed?.WriteMessage($"  Creating backup: SS\\{backupFileName}\n");

        // The original is moved first to free its path for the temp file. File.Move throws if the
        // target exists, for example after two runs within the same second; the caller catches
        // this. If the second move fails, the original remains only as the backup.
        File.Move(originalFilePath, backupFilePath);
        File.Move(tempFilePath, originalFilePath);

        return backupFilePath;
    }
}
