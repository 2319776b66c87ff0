/*
 * Imports one or more raster images into model space and places each one from its world file when
 * it has one. For each selected image the command finds the matching world file and measures the
 * image in pixels with System.Drawing. It turns the six world-file numbers into ground bounds held
 * in a GeoreferenceInfo, then builds a RasterImage whose corner and edge vectors match those
 * bounds. An image without a world file is skipped when several were selected; when it is the only
 * selection it can be placed at a picked point and scale. Each insertion runs in its own
 * transaction and reuses any image definition whose source path is the same text, and the bounds
 * of all placed images are merged for a final zoom.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Xml.Linq;
using System.Reflection.Emit;
using System.Net.NetworkInformation;

using System.Linq;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Publishing;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsSystem;
using AcException = Autodesk.AutoCAD.Runtime.Exception;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using Microsoft.Win32;

namespace TordeLor
{
    /// <summary>
    /// Raster image import and management tools
    /// </summary>
    internal class RasterTools
    {
        /// <summary>
        /// Import raster image with world file (.tfw, .jgw, .pgw, .bpw)
        /// Supports GeoTIFF, JPEG, PNG, BMP with associated world files
        /// </summary>
        [CommandMethod("CYVOTOR_RASTER_IMPORT_GEO")]
        [CommandMethod("CYVOTOR_RII")] // Short alias
        public void ImportGeoreferencedImage()
        {
            // With no active drawing there is no editor to report to, so the command quietly does
            // nothing.
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Editor ed = doc.Editor;
            Database db = doc.Database;

            // Errors that escape the per-image helpers, such as dialog failures, end the whole
            // command here; the helpers catch their own insertion errors, so one bad image does
            // not stop the loop.
            try
            {
                // Open file dialog to select image file(s)
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = "Select Georeferenced Image(s)",
                    Filter = "Image Files (*.tif;*.tiff;*.jpg;*.jpeg;*.png)|*.tif;*.tiff;*.jpg;*.jpeg;*.png|" +
                            "TIFF Files (*.tif;*.tiff)|*.tif;*.tiff|" +
                            "JPEG Files (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                            "PNG Files (*.png)|*.png|" +
                            "All Files (*.*)|*.*",
                    Multiselect = true,
                    CheckFileExists = true
                };

                // ShowDialog returns a nullable bool here, so only an explicit true counts; a
                // closed or cancelled dialog falls through to the cancellation message.
                if (openFileDialog.ShowDialog() == true)
                {
                    string[] imageFiles = openFileDialog.FileNames;

                    if (imageFiles.Length == 0)
                    {
                        ed.WriteMessage("\nNo files selected.");
                        return;
                    }

                    ed.WriteMessage($"\n{imageFiles.Length} image file(s) selected.");

                    // Counters feed the summary. A georeferenced or manual insertion that returns
                    // null increments none of them, so the successful and skipped counts can add
                    // up to less than the number of files selected.
                    int successCount = 0;
                    int georeferencedCount = 0;
                    int noWorldFileCount = 0;
                    int skippedCount = 0;

                    // Null until the first image is placed; it then grows to the union of all
                    // placed image bounds and drives the final zoom.
                    Extents3d? totalExtents = null;

                    foreach (string imagePath in imageFiles)
                    {
                        ed.WriteMessage($"\n\nProcessing: {Path.GetFileName(imagePath)}");

                        // Try to read world file
                        GeoreferenceInfo geoInfo = ReadWorldFile(imagePath);

                        // A null result covers every failure inside ReadWorldFile: an unsupported
                        // extension, a missing world file, fewer than six lines, an unparsable
                        // number or an unreadable image.
                        if (geoInfo != null)
                        {
                            ed.WriteMessage($"\n  World file found!");
                            ed.WriteMessage($"\n  Geographic extent:");
                            ed.WriteMessage($"\n    Min X: {geoInfo.MinX:F3}, Max X: {geoInfo.MaxX:F3}");
                            ed.WriteMessage($"\n    Min Y: {geoInfo.MinY:F3}, Max Y: {geoInfo.MaxY:F3}");
                            ed.WriteMessage($"\n    Pixel size: {geoInfo.PixelSizeX:F6} x {geoInfo.PixelSizeY:F6}");

                            // Insert the image with georeference
                            var extents = InsertGeoreferencedRaster(imagePath, geoInfo, db, ed);

                            // A null result means the insertion failed and its transaction was
                            // rolled back; the message was already written inside the helper.
                            if (extents != null)
                            {
                                successCount++;
                                georeferencedCount++;

                                // Track total extents
                                if (totalExtents == null)
                                {
                                    totalExtents = extents;
                                }
                                else
                                {
                                    // Component-wise min and max of both boxes. For example,
                                    // (0,0)-(100,50) merged with (80,-20)-(150,40) gives
                                    // (0,-20)-(150,50).
                                    totalExtents = new Extents3d(
                                        new Point3d(
                                            Math.Min(totalExtents.Value.MinPoint.X, extents.Value.MinPoint.X),
                                            Math.Min(totalExtents.Value.MinPoint.Y, extents.Value.MinPoint.Y),
                                            Math.Min(totalExtents.Value.MinPoint.Z, extents.Value.MinPoint.Z)),
                                        new Point3d(
                                            Math.Max(totalExtents.Value.MaxPoint.X, extents.Value.MaxPoint.X),
                                            Math.Max(totalExtents.Value.MaxPoint.Y, extents.Value.MaxPoint.Y),
                                            Math.Max(totalExtents.Value.MaxPoint.Z, extents.Value.MaxPoint.Z)));
                                }
                            }
                        }
                        else
                        {
                            ed.WriteMessage($"\n  Warning: No world file found for this image.");

                            // With several files the loop stays non-interactive, so images without
                            // world files are only counted as skipped.
                            if (imageFiles.Length > 1)
                            {
                                // Multiple files selected - skip files without world files
                                ed.WriteMessage($"\n  Skipping (no world file) - use single file selection for manual insertion.");
                                skippedCount++;
                            }
                            else
                            {
                                // Single file selected - ask user
                                ed.WriteMessage($"\n  You can still insert the image, but it won't be georeferenced.");

                                // AllowNone lets the user just press Enter, and the default
                                // keyword is No.
                                PromptKeywordOptions proceedKeywords = new PromptKeywordOptions("\nInsert image without georeferencing?")
                                {
                                    AllowNone = true
                                };
                                proceedKeywords.Keywords.Add("Yes");
                                proceedKeywords.Keywords.Add("No");
                                proceedKeywords.Keywords.Default = "No";

                                PromptResult proceedResult = ed.GetKeywords(proceedKeywords);

                                // Anything other than an OK result with the Yes keyword counts as
                                // skipped, so Enter, Esc and No all leave the drawing unchanged.
                                if (proceedResult.Status == PromptStatus.OK && proceedResult.StringResult == "Yes")
                                {
                                    var extents = InsertRasterAtPoint(imagePath, db, ed);

                                    if (extents != null)
                                    {
                                        successCount++;
                                        noWorldFileCount++;
                                        // Plain assignment is enough because this branch only runs
                                        // when exactly one file was selected.
                                        totalExtents = extents;
                                    }
                                }
                                else
                                {
                                    skippedCount++;
                                }
                            }
                        }
                    }

                    // Summary
                    ed.WriteMessage($"\n\n=== Import Summary ===");
                    ed.WriteMessage($"\n  Total files selected: {imageFiles.Length}");
                    ed.WriteMessage($"\n  Successfully inserted: {successCount}");

                    if (georeferencedCount > 0)
                        ed.WriteMessage($"\n    - Georeferenced: {georeferencedCount}");
                    if (noWorldFileCount > 0)
                        ed.WriteMessage($"\n    - Manual placement: {noWorldFileCount}");
                    if (skippedCount > 0)
                        ed.WriteMessage($"\n  Skipped: {skippedCount}");

                    // Zoom to inserted image(s)
                    if (totalExtents != null && successCount > 0)
                    {
                        // The zoom uses only the X and Y of the merged box, padded on each side.
                        ZoomToExtents(totalExtents.Value, ed);
                        ed.WriteMessage("\n  Zoomed to inserted image(s).");
                    }
                }
                else
                {
                    ed.WriteMessage("\nImage selection cancelled.");
                }
            }
            catch (System.Exception ex)
            {
                // The message is written to the command line and the exception is not rethrown, so
                // the command ends normally.
                ed.WriteMessage($"\nError importing georeferenced image: {ex.Message}");
            }
        }

        /// <summary>
        /// Zoom to a specific extents
        /// </summary>
        private void ZoomToExtents(Extents3d extents, Editor ed)
        {
            try
            {
                // Add some padding around the extents (5%)
                double width = extents.MaxPoint.X - extents.MinPoint.X;
                double height = extents.MaxPoint.Y - extents.MinPoint.Y;
                // Adds 5% of each dimension on every side. Bounds from (0,0) to (1000,500) become
                // (-50,-25) to (1050,525), giving a view 1100 by 550 centred on (500,250).
                double paddingX = width * 0.05;
                double paddingY = height * 0.05;

                Point3d minPoint = new Point3d(
                    extents.MinPoint.X - paddingX,
                    extents.MinPoint.Y - paddingY,
                    extents.MinPoint.Z);

                Point3d maxPoint = new Point3d(
                    extents.MaxPoint.X + paddingX,
                    extents.MaxPoint.Y + paddingY,
                    extents.MaxPoint.Z);

                // The current view record is changed in place and written back, so view settings
                // other than size and centre are kept.
                using (ViewTableRecord view = ed.GetCurrentView())
                {
                    view.Width = maxPoint.X - minPoint.X;
                    view.Height = maxPoint.Y - minPoint.Y;
                    view.CenterPoint = new Point2d(
                        (minPoint.X + maxPoint.X) / 2.0,
                        (minPoint.Y + maxPoint.Y) / 2.0);

                    ed.SetCurrentView(view);
                }
            }
            catch (System.Exception ex)
            {
                // A zoom failure only warns; the images have already been committed by then.
                ed.WriteMessage($"\n  Warning: Could not zoom to extents: {ex.Message}");
            }
        }

        /// <summary>
        /// Read world file (.tfw, .jgw, .pgw, .bpw) to get geographic coordinates
        /// World files contain: 6 lines with transformation parameters
        /// Format: pixel size X, rotation X, rotation Y, pixel size Y, top-left X, top-left Y
        /// </summary>
        private GeoreferenceInfo ReadWorldFile(string imagePath)
        {
            try
            {
                // Determine world file extension based on image file extension
                string worldExtension = GetWorldFileExtension(imagePath);
                // Extensions outside the supported list have no world-file pairing, so such images
                // are treated as having no georeference.
                if (worldExtension == null)
                {
                    return null;
                }

                // The world file is the image path with its extension swapped, for example
                // photo.tif to photo.tfw in the same folder.
                string worldFilePath = Path.ChangeExtension(imagePath, worldExtension);

                if (!File.Exists(worldFilePath))
                {
                    // Try alternative extensions (some systems use different casing)
                    worldFilePath = Path.ChangeExtension(imagePath, worldExtension.ToLower());
                    if (!File.Exists(worldFilePath))
                    {
                        return null;
                    }
                }

                // Read world file
                string[] lines = File.ReadAllLines(worldFilePath);

                // Only the first six lines are read and any further lines are ignored. A
                // non-numeric line makes double.Parse throw, and the catch at the end turns that
                // into a null result.
                if (lines.Length < 6)
                {
                    return null;
                }

                // Parse world file parameters
                // Line 1: Pixel size in X direction
                // Line 2: Rotation about Y axis (usually 0)
                // Line 3: Rotation about X axis (usually 0)
                // Line 4: Pixel size in Y direction (negative for north-up images)
                // Line 5: X coordinate of center of upper-left pixel
                // Line 6: Y coordinate of center of upper-left pixel

                double pixelSizeX = double.Parse(lines[0].Trim(), CultureInfo.InvariantCulture);
                // Invariant culture makes a decimal point the separator whatever the machine's
                // regional settings are.
                double rotationY = double.Parse(lines[1].Trim(), CultureInfo.InvariantCulture);
                double rotationX = double.Parse(lines[2].Trim(), CultureInfo.InvariantCulture);
                double pixelSizeY = double.Parse(lines[3].Trim(), CultureInfo.InvariantCulture);
                double topLeftX = double.Parse(lines[4].Trim(), CultureInfo.InvariantCulture);
                double topLeftY = double.Parse(lines[5].Trim(), CultureInfo.InvariantCulture);

                // Get image pixel dimensions
                var imageDimensions = GetImageDimensions(imagePath);

                // Pixel dimensions are needed to turn pixel sizes into ground extents, so an image
                // that System.Drawing cannot open yields no georeference even when its world file
                // is valid.
                if (imageDimensions.width == 0 || imageDimensions.height == 0)
                {
                    return null;
                }

                // Calculate bounding box
                // Note: Topleft is at the center of the upper-left pixel
                var geoInfo = new GeoreferenceInfo
                {
                    Width = imageDimensions.width,
                    Height = imageDimensions.height,
                    TopLeftX = topLeftX,
                    TopLeftY = topLeftY,
                    PixelSizeX = pixelSizeX,
                    PixelSizeY = Math.Abs(pixelSizeY), // Use absolute value, sign indicates orientation
                    RotationX = rotationX,
                    RotationY = rotationY,
                    MinX = topLeftX - (pixelSizeX / 2.0), // Subtract half pixel
                    MaxX = 0,
                    MinY = 0,
                    MaxY = topLeftY - (pixelSizeY / 2.0)
                };

                // Calculate bounds
                geoInfo.MaxX = geoInfo.MinX + (imageDimensions.width * pixelSizeX);
                // The bounds use the signed Y size and expect it to be negative. Example: pixel
                // sizes 0.5 and -0.5, upper-left centre (1000.25, 1999.75), 200x100 pixels. MinX =
                // 1000.25 - 0.25 = 1000, MaxY = 1999.75 + 0.25 = 2000, MaxX = 1000 + 200 × 0.5 =
                // 1100, MinY = 2000 + 100 × (-0.5) = 1950.
                geoInfo.MinY = geoInfo.MaxY + (imageDimensions.height * pixelSizeY); // pixelSizeY is negative

                return geoInfo;
            }
            catch (System.Exception)
            {
                // Any failure, including an I/O or parse error, is reported to the caller only as
                // a null result.
                return null;
            }
        }

        /// <summary>
        /// Get world file extension based on image file extension
        /// </summary>
        private string GetWorldFileExtension(string imagePath)
        {
            // Lower-casing the extension makes the match case-insensitive, so .TIF and .Tif also
            // map to .tfw.
            string extension = Path.GetExtension(imagePath).ToLower();

            switch (extension)
            {
                case ".tif":
                case ".tiff":
                    return ".tfw";
                case ".jpg":
                case ".jpeg":
                    return ".jgw";
                case ".png":
                    return ".pgw";
                case ".bmp":
                    return ".bpw";
                // Returning null here makes ReadWorldFile give up before it looks for any world
                // file.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get image dimensions using System.Drawing
        /// </summary>
        private (int width, int height) GetImageDimensions(string imagePath)
        {
            try
            {
                // Disposing the image releases the file, so AutoCAD can later load the same file
                // for the raster definition.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(imagePath))
                {
                    return (img.Width, img.Height);
                }
            }
            catch
            {
                // Zero size signals failure; ReadWorldFile checks for it instead of catching an
                // exception.
                return (0, 0);
            }
        }

        /// <summary>
        /// Insert georeferenced raster image into AutoCAD
        /// </summary>
        private Extents3d? InsertGeoreferencedRaster(
            string imagePath,
            GeoreferenceInfo geoInfo,
            Database db,
            Editor ed)
        {
            // Returns the placed bounds on success and null on failure. Returning before Commit
            // disposes the transaction without committing, so nothing it added is kept.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Get or create raster image definition
                    ObjectId rasterDefId = GetOrCreateRasterImageDef(imagePath, db, tr);

                    // A null definition id means there is nothing to attach the image to, so no
                    // entity is created.
                    if (rasterDefId.IsNull)
                    {
                        ed.WriteMessage("\n  Failed to create raster image definition.");
                        return null;
                    }

                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Images always go into model space, whatever space is current.
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // Create raster image entity
                    RasterImage rasterImage = new RasterImage();
                    rasterImage.ImageDefId = rasterDefId;

                    // Set insertion point (bottom-left corner of image in world coordinates)
                    Point3d insertionPoint = new Point3d(geoInfo.MinX, geoInfo.MinY, 0);

                    // Calculate scale factors
                    double scaleX = geoInfo.MaxX - geoInfo.MinX;
                    // In a raster orientation the U and V vectors span the whole image, so these
                    // lengths are the ground width and height, not per-pixel factors. In the
                    // earlier example they are 100 and 50.
                    double scaleY = geoInfo.MaxY - geoInfo.MinY;

                    // Create orientation vectors
                    Vector3d uVector = new Vector3d(scaleX, 0, 0);
                    Vector3d vVector = new Vector3d(0, scaleY, 0);

                    // Set orientation using CoordinateSystem3d
                    CoordinateSystem3d orientation = new CoordinateSystem3d(insertionPoint, uVector, vVector);
                    // The origin is the lower-left corner, so with axis-aligned vectors the image
                    // covers exactly MinX..MaxX by MinY..MaxY.
                    rasterImage.Orientation = orientation;

                    // Display settings
                    rasterImage.ShowImage = true;
                    // ImageTransparency is switched on for every inserted image.
                    rasterImage.ImageTransparency = true;

                    // The entity is appended and registered with the transaction before it is
                    // linked to its definition.
                    btr.AppendEntity(rasterImage);
                    tr.AddNewlyCreatedDBObject(rasterImage, true);

                    // Associate with raster def
                    RasterImageDef rasterDef = tr.GetObject(rasterDefId, OpenMode.ForWrite) as RasterImageDef;
                    if (rasterDef != null)
                    {
                        // UpdateEntities refreshes the images that use this definition, so the new
                        // image displays with the loaded file.
                        rasterImage.AssociateRasterDef(rasterDef);
                        rasterDef.UpdateEntities();
                    }

                    ed.WriteMessage($"\n  Georeferenced image inserted successfully.");
                    ed.WriteMessage($"\n    Insertion point: ({insertionPoint.X:F3}, {insertionPoint.Y:F3})");
                    ed.WriteMessage($"\n    Image size: {scaleX:F3} x {scaleY:F3} units");

                    // Calculate extents for return
                    Point3d minPoint = new Point3d(geoInfo.MinX, geoInfo.MinY, 0);
                    Point3d maxPoint = new Point3d(geoInfo.MaxX, geoInfo.MaxY, 0);

                    var extents = new Extents3d(minPoint, maxPoint);

                    // The extents are built before Commit but only returned after it succeeds; a
                    // commit failure goes to the catch and yields null.
                    tr.Commit();

                    return extents;
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage($"\n  Error inserting raster image: {ex.Message}");
                    // Abort discards the entity and any definition created in this transaction,
                    // leaving the drawing as it was before this image.
                    tr.Abort();
                    return null;
                }
            }
        }

        /// <summary>
        /// Insert raster at specific point (no georeferencing)
        /// </summary>
        private Extents3d? InsertRasterAtPoint(string imagePath, Database db, Editor ed)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Get insertion point
                    PromptPointOptions ppo = new PromptPointOptions("\nSpecify insertion point: ");
                    // The point and scale are asked for before any database change, so cancelling
                    // here leaves nothing to roll back.
                    PromptPointResult ppr = ed.GetPoint(ppo);

                    if (ppr.Status != PromptStatus.OK)
                    {
                        return null;
                    }

                    Point3d insertionPoint = ppr.Value;

                    // Optional: Get scale
                    PromptDoubleOptions pdo = new PromptDoubleOptions("\nSpecify scale factor");
                    pdo.DefaultValue = 1.0;
                    pdo.AllowNegative = false;
                    pdo.AllowZero = false;
                    pdo.AllowNone = true;

                    PromptDoubleResult pdr = ed.GetDouble(pdo);
                    // Any non-OK result, including Enter or Esc, falls back to scale 1.0 instead
                    // of cancelling the insertion.
                    double scale = (pdr.Status == PromptStatus.OK) ? pdr.Value : 1.0;

                    // Get or create raster image definition
                    ObjectId rasterDefId = GetOrCreateRasterImageDef(imagePath, db, tr);

                    if (rasterDefId.IsNull)
                    {
                        ed.WriteMessage("\nFailed to create raster image definition.");
                        return null;
                    }

                    // The definition is opened read-only first to read its pixel size; it is
                    // upgraded later for association.
                    RasterImageDef rasterDef = tr.GetObject(rasterDefId, OpenMode.ForRead) as RasterImageDef;

                    // Create raster image entity
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    RasterImage rasterImage = new RasterImage();
                    rasterImage.ImageDefId = rasterDefId;

                    // Calculate scaled dimensions
                    double width = rasterDef.Size.X * scale;
                    // Size is in pixels, so the image is sized at one drawing unit per pixel times
                    // the scale. An 800x600 image at scale 2 becomes 1600 by 1200 units.
                    double height = rasterDef.Size.Y * scale;

                    // Create orientation vectors
                    Vector3d uVector = new Vector3d(width, 0, 0);
                    Vector3d vVector = new Vector3d(0, height, 0);

                    CoordinateSystem3d orientation = new CoordinateSystem3d(insertionPoint, uVector, vVector);
                    rasterImage.Orientation = orientation;

                    // Display settings
                    rasterImage.ShowImage = true;
                    rasterImage.ImageTransparency = true;

                    btr.AppendEntity(rasterImage);
                    tr.AddNewlyCreatedDBObject(rasterImage, true);

                    // Associate with raster def
                    if (!rasterDef.IsWriteEnabled)
                        rasterDef.UpgradeOpen();
                    // Association needs the definition open for write. The check above upgrades
                    // only when it is still read-only, because a definition created in this same
                    // transaction may already be writable.
                    rasterImage.AssociateRasterDef(rasterDef);
                    rasterDef.UpdateEntities();

                    ed.WriteMessage($"\nImage inserted at ({insertionPoint.X:F3}, {insertionPoint.Y:F3})");

                    // Calculate extents
                    Point3d minPoint = insertionPoint;
                    Point3d maxPoint = new Point3d(
                        insertionPoint.X + width,
                        insertionPoint.Y + height,
                        insertionPoint.Z);

                    // The box runs from the picked corner to the far corner at the same Z as the
                    // picked point.
                    var extents = new Extents3d(minPoint, maxPoint);

                    tr.Commit();

                    return extents;
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage($"\nError inserting raster image: {ex.Message}");
                    tr.Abort();
                    // Returning null makes the caller count this image in neither the inserted nor
                    // the skipped total.
                    return null;
                }
            }
        }

        /// <summary>
        /// Get or create raster image definition for the specified image file
        /// </summary>
        private ObjectId GetOrCreateRasterImageDef(string imagePath, Database db, Transaction tr)
        {
            // Get the raster image definition dictionary
            ObjectId dictId = RasterImageDef.GetImageDictionary(db);

            // The image dictionary may not exist yet in a drawing that never held an image.
            if (dictId.IsNull)
            {
                // Create image dictionary if it doesn't exist
                dictId = RasterImageDef.CreateImageDictionary(db);
            }

            // Opened read-only; it is upgraded only if a new entry has to be added.
            DBDictionary imageDict = tr.GetObject(dictId, OpenMode.ForRead) as DBDictionary;

            string imageName = Path.GetFileNameWithoutExtension(imagePath);

            // Names are tried as the bare file name, then name_1, name_2 and so on. For example,
            // if "aerial" and "aerial_1" exist, the new entry is "aerial_2". The name is only used
            // when no existing definition matches.
            string uniqueName = imageName;
            int counter = 1;

            // Create a unique name for the image definition
            while (imageDict.Contains(uniqueName))
            {
                uniqueName = $"{imageName}_{counter++}";
            }

            // Look for existing raster image def with same file path
            foreach (DBDictionaryEntry entry in imageDict)
            {
                RasterImageDef existingDef = tr.GetObject(entry.Value, OpenMode.ForRead) as RasterImageDef;
                // The match is an exact string comparison of paths, so the same file reached
                // through differently written paths gets a separate definition. Entries that are
                // not raster definitions are skipped.
                if (existingDef != null && existingDef.SourceFileName == imagePath)
                {
                    // Reusing the definition keeps the dictionary to one entry per image file,
                    // even across repeated imports.
                    return entry.Value;
                }
            }

            // Create new raster image definition
            RasterImageDef rasterDef = new RasterImageDef();
            // Both names get the full path as selected.
            rasterDef.SourceFileName = imagePath;
            rasterDef.ActiveFileName = imagePath;

            // Load the image to get actual dimensions
            rasterDef.Load();

            // Add to dictionary
            imageDict.UpgradeOpen();
            // The definition is loaded before it enters the dictionary; if the file cannot be
            // loaded, the exception reaches the caller's catch, which aborts the whole insertion.
            ObjectId defId = imageDict.SetAt(uniqueName, rasterDef);
            tr.AddNewlyCreatedDBObject(rasterDef, true);

            // Make sure the image is loaded
            if (!rasterDef.IsWriteEnabled)
                rasterDef.UpgradeOpen();
            // A second load only happens if the definition still reports itself as unloaded after
            // being added to the database.
            if (!rasterDef.IsLoaded)
            {
                rasterDef.Load();
            }

            // The id is valid within the caller's transaction and becomes permanent only when that
            // transaction commits.
            return defId;
        }
    }

    /// <summary>
    /// Georeference information extracted from world file
    /// </summary>
    public class GeoreferenceInfo
    {
        /// <summary>
        /// Image size in pixels, as reported by System.Drawing.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public double TopLeftX { get; set; }
        /// <summary>
        /// Ground coordinates of the centre of the upper-left pixel, copied from world-file lines
        /// five and six.
        /// </summary>
        public double TopLeftY { get; set; }
        public double PixelSizeX { get; set; }
        /// <summary>
        /// Stored as an absolute value, while the bounds below were computed with the signed
        /// world-file value.
        /// </summary>
        public double PixelSizeY { get; set; }
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        /// <summary>
        /// Ground bounds of the outer pixel edges, half a pixel beyond the pixel centres. MinX and
        /// MinY form the insertion corner, and Max minus Min gives the image width and height.
        /// </summary>
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }

        public string Projection { get; set; }
    }
}
