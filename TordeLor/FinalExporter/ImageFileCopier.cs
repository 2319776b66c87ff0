/*
 * Finds the raster image files an AutoCAD drawing database refers to and copies them into one
 * destination folder. State is kept across calls, so a batch of drawings can share one record of
 * what was handled. DiscoverAndCopyImages first reads every image definition inside a transaction
 * and resolves each stored path through ResolveImagePath. It copies the resolved files only after
 * that transaction commits. Two case-insensitive sets persist per instance: source paths already
 * handled, and destination paths already claimed, the latter used to give clashing file names a
 * numeric suffix. Failures for a single image are logged and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace TordeLor.FinalExporter
{
    public class ImageFileCopier
    {
        private readonly string destinationFolder;
        private readonly Action<string> logger;
        /// <summary>
        /// Resolved source paths that were copied or deliberately skipped as already present,
        /// compared case-insensitively. A path added here is skipped by every later call on this
        /// instance.
        /// </summary>
        private readonly HashSet<string> copiedImages;
        /// <summary>
        /// Destination paths claimed by this instance, so a second source with the same file name
        /// from another folder gets a suffixed name instead of replacing the first.
        /// </summary>
        private readonly HashSet<string> copiedDestinations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every log call uses the null-conditional operator, so passing no logger simply silences
        /// output.
        /// </summary>
        public ImageFileCopier(string destinationFolder, Action<string> logger = null)
        {
            this.destinationFolder = destinationFolder;
            this.logger = logger;
            this.copiedImages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Exposes the live set itself, so callers see later additions and any change they make
        /// affects which paths are skipped.
        /// </summary>
        public HashSet<string> CopiedImages => copiedImages;

        /// <summary>
        /// Returns how many files were actually copied in this call; skipped images are not
        /// counted. The drawingFilePath argument is preferred over db.OriginalFileName for the base
        /// folder, and if neither exists on disk drawingDirectory stays null, so relative paths are
        /// tried only against the process's current directory.
        /// </summary>
        public int DiscoverAndCopyImages(Database db, string drawingName, string drawingFilePath = null)
        {
            int imagesCopied = 0;
            var imageFilePaths = new List<string>();
            string drawingDirectory = null;

            // First, try to get drawing directory from provided file path
            if (!string.IsNullOrEmpty(drawingFilePath) && File.Exists(drawingFilePath))
            {
                drawingDirectory = Path.GetDirectoryName(drawingFilePath);
            }
            // Fallback to db.OriginalFileName
            else if (!string.IsNullOrEmpty(db.OriginalFileName) && File.Exists(db.OriginalFileName))
            {
                drawingDirectory = Path.GetDirectoryName(db.OriginalFileName);
            }

            // An exception escaping the per-image handlers ends the call here and returns the
            // count reached so far, which is 0 if it happens during the transaction phase because
            // copying has not started yet.
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // A null id means the drawing has no image dictionary at all; the transaction
                    // is still committed before returning.
                    ObjectId imageDictId = RasterImageDef.GetImageDictionary(db);
                    if (imageDictId.IsNull)
                    {
                        logger?.Invoke($"  [{drawingName}] No image dictionary found");
                        tr.Commit();
                        return 0;
                    }

                    DBDictionary imageDict = (DBDictionary)tr.GetObject(imageDictId, OpenMode.ForRead);
                    if (imageDict.Count == 0)
                    {
                        logger?.Invoke($"  [{drawingName}] No images found in drawing");
                        tr.Commit();
                        return 0;
                    }

                    logger?.Invoke($"  [{drawingName}] Scanning for image files... ({imageDict.Count} image definition(s) found)");

                    foreach (DBDictionaryEntry entry in imageDict)
                    {
                        try
                        {
                            // The cast throws if an entry is not a RasterImageDef, and the catch
                            // below logs it and moves on to the next entry.
                            RasterImageDef imageDef = (RasterImageDef)tr.GetObject(entry.Value, OpenMode.ForRead);
                            string imagePath = imageDef.SourceFileName;

                            if (string.IsNullOrWhiteSpace(imagePath))
                            {
                                logger?.Invoke($"    Warning: Image '{entry.Key}' has no source file path");
                                continue;
                            }

                            // Resolve the image path - handles absolute, relative, and missing files
                            string resolvedPath = ResolveImagePath(imagePath, drawingDirectory, entry.Key);
                            if (string.IsNullOrEmpty(resolvedPath))
                            {
                                logger?.Invoke($"    Warning: Image file not found: {imagePath}");
                                continue;
                            }

                            // The same resolved path can be added twice here; the copy loop skips
                            // the repeat through copiedImages once the first one has been
                            // recorded.
                            imageFilePaths.Add(resolvedPath);
                        }
                        catch (Exception ex)
                        {
                            logger?.Invoke($"    Warning: Failed to process image '{entry.Key}': {ex.Message}");
                        }
                    }

                    // Paths are gathered first and copied after the commit, so file I/O never runs
                    // inside the transaction.
                    tr.Commit();
                }

                // Copy all discovered images
                if (imageFilePaths.Count > 0)
                {
                    logger?.Invoke($"  [{drawingName}] Found {imageFilePaths.Count} image file(s) to process");

                    foreach (var imagePath in imageFilePaths)
                    {
                        try
                        {
                            // Check if this image has already been copied in this batch
                            if (copiedImages.Contains(imagePath))
                            {
                                logger?.Invoke($"    Skipping (already copied): {Path.GetFileName(imagePath)}");
                                continue;
                            }

                            // Suffix example: if C:\a\logo.png already went to dest\logo.png and
                            // C:\b\logo.png arrives, n=2 gives logo_2.png, and if that is claimed
                            // too, logo_3.png. Only destinations claimed by this instance count,
                            // so a file left in the folder by an earlier run gets no suffix and is
                            // handled by the existence checks below.
                            string fileName = Path.GetFileName(imagePath);
                            string destinationPath = Path.Combine(destinationFolder, fileName);
                            for (int n = 2; copiedDestinations.Contains(destinationPath); n++)
                            {
                                fileName = $"{Path.GetFileNameWithoutExtension(imagePath)}_{n}{Path.GetExtension(imagePath)}";
                                destinationPath = Path.Combine(destinationFolder, fileName);
                            }

                            // Check for duplicate filenames
                            if (File.Exists(destinationPath))
                            {
                                // Check if source path is same
                                if (string.Equals(Path.GetFullPath(imagePath), Path.GetFullPath(destinationPath), StringComparison.OrdinalIgnoreCase))
                                {
                                    // The source already is the destination file. It is recorded
                                    // as handled so later calls skip it, but it is not counted as
                                    // copied.
                                    logger?.Invoke($"    Skipping (same location): {fileName}");
                                    copiedImages.Add(imagePath);
                                    copiedDestinations.Add(destinationPath);
                                    continue;
                                }
                                // Check if file dates are the same
                                var sourceInfo = new FileInfo(imagePath);
                                var destInfo = new FileInfo(destinationPath);
                                // Timestamps less than one second apart count as the same file:
                                // source 10:00:00.4 against destination 10:00:00.9 differ by 0.5 s
                                // and are skipped. Size and content are not compared.
                                if (Math.Abs((sourceInfo.LastWriteTime - destInfo.LastWriteTime).TotalSeconds) < 1.0)
                                {
                                    logger?.Invoke($"    Skipping (same modification date): {fileName}");
                                    copiedImages.Add(imagePath);
                                    copiedDestinations.Add(destinationPath);
                                    continue;
                                }
                                // Different files with same name - overwrite
                                logger?.Invoke($"    Overwriting (different modification date): {fileName}");
                            }

                            // Overwrite must be true because an existing file with a different
                            // timestamp reaches this line. The path is recorded only after a
                            // successful copy, so a failed copy leaves it eligible for retry in a
                            // later call.
                            File.Copy(imagePath, destinationPath, true);
                            copiedImages.Add(imagePath);
                            copiedDestinations.Add(destinationPath);
                            imagesCopied++;
                            logger?.Invoke($"    Copied: {Path.GetFileName(imagePath)} -> {fileName}");
                        }
                        catch (Exception ex)
                        {
                            logger?.Invoke($"    Warning: Failed to copy image '{Path.GetFileName(imagePath)}': {ex.Message}");
                        }
                    }

                    if (imagesCopied > 0)
                    {
                        logger?.Invoke($"  [{drawingName}] Successfully copied {imagesCopied} image file(s)");
                    }
                }
                else
                {
                    logger?.Invoke($"  [{drawingName}] No valid image files to copy");
                }
            }
            catch (Exception ex)
            {
                logger?.Invoke($"  [{drawingName}] Error discovering images: {ex.Message}");
            }

            return imagesCopied;
        }

        /// <summary>
        /// Counts copiedImages, which also holds sources skipped as same location or same
        /// timestamp, so this can exceed the sum of the values DiscoverAndCopyImages returned.
        /// </summary>
        public int GetTotalImagesCopied()
        {
            return copiedImages.Count;
        }

        /// <summary>
        /// Tries three candidates in order: a rooted path as given, the path combined with
        /// drawingDirectory and normalized, and the path resolved against the current directory.
        /// The first one that exists wins, else null is returned. For example, images\a.png with a
        /// drawing in D:\proj becomes D:\proj\images\a.png. A rooted path that does not exist falls
        /// through, and since Path.Combine returns a rooted second argument unchanged, the later
        /// steps recheck the same file.
        /// </summary>
        private string ResolveImagePath(string imagePath, string drawingDirectory, string imageName)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                return null;

            // Check if it's an absolute path
            if (Path.IsPathRooted(imagePath) && File.Exists(imagePath))
            {
                logger?.Invoke($"    Found (absolute): {imagePath}");
                return imagePath;
            }

            // Check if it's a relative path (like "img_src/screenshot_002.png")
            if (!string.IsNullOrEmpty(drawingDirectory))
            {
                try
                {
                    string resolved = Path.GetFullPath(Path.Combine(drawingDirectory, imagePath));
                    if (File.Exists(resolved))
                    {
                        logger?.Invoke($"    Found (relative): {imagePath} -> {resolved}");
                        return resolved;
                    }
                }
                catch (Exception ex)
                {
                    logger?.Invoke($"    Warning: Failed to resolve relative path for '{imageName}': {ex.Message}");
                }
            }

            // Check if it exists in current directory (just the filename)
            try
            {
                // GetFullPath resolves against the process's current directory, which need not be
                // the drawing's folder. Any exception it raises is swallowed and the method falls
                // through to the not-found result.
                string currentDir = Path.GetFullPath(imagePath);
                if (File.Exists(currentDir))
                {
                    logger?.Invoke($"    Found (current dir): {currentDir}");
                    return currentDir;
                }
            }
            catch { }

            // If not found, log a warning but don't try alternate locations
            logger?.Invoke($"    Not found: '{imageName}' - Searched: {imagePath}");
            // Null tells the caller to log the image as missing and skip it.
            return null;
        }
    }
}
