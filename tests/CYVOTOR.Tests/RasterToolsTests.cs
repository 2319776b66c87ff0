/*
 * Tests of raster import that drive the private world-file reader and the two placing methods by
 * reflection. Image writes a blank 200 x 100 PNG, with an optional .pgw world file beside it, into
 * its own temporary folder. Images lists the RasterImage entities in model space, so the tests can
 * check each image's position and size and count how many were placed.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TordeLor;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>
    /// Raster import: its command opens a WPF file dialog, which Mono lacks, so the world-file reading and the image
    /// placing it runs for each chosen file are called here (they are private, and the class has no other way in).
    /// </summary>
    public class RasterToolsTests
    {
        /// <summary>
        /// Each call gets a new RasterTools instance, so nothing carries over between calls. The
        /// lookup matches only non-public instance methods, by exact name.
        /// </summary>
        private static object Call(string method, params object[] args) =>
            typeof(RasterTools).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new RasterTools(), args);

        /// <summary>A 200 x 100 pixel image in a new folder, with a world file of the given lines when any are given.</summary>
        private static string Image(string name, params string[] worldFile)
        {
            // A random folder per image keeps same-named files from different tests apart, and
            // keeps each world file next to its own image.
            string folder = Path.Combine(Path.GetTempPath(), "cyvotor-raster-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(200, 100)) bitmap.Save(path, ImageFormat.Png);
            // ChangeExtension turns ortho.png into ortho.pgw, the sidecar name the reader looks
            // for.
            if (worldFile.Length > 0) File.WriteAllLines(Path.ChangeExtension(path, ".pgw"), worldFile);
            return path;
        }

        private static RasterImage[] Images(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<RasterImage>().ToArray();
            }
        }

        [Fact]
        public void GeoreferencedImage_IsPlacedOverTheExtentItsWorldFileGives()
        {
            Document doc = Harness.NewDrawing();
            // The six lines are pixel width 0.5, two zero rotations, pixel height −0.5 and the
            // centre of the top-left pixel at (1000.25, 5000.25). Half a pixel back gives the
            // corner at (1000, 5000.5). 200 px × 0.5 = 100 wide and 100 px × 0.5 = 50 high, so the
            // extent is 1000..1100 by 4950.5..5000.5.
            string path = Image("ortho.png", "0.5", "0", "0", "-0.5", "1000.25", "5000.25");

            var geo = (GeoreferenceInfo)Call("ReadWorldFile", path);
            var extents = (Extents3d)Call("InsertGeoreferencedRaster", path, geo, doc.Database, doc.Editor);
            // The same file is placed a second time. The checks below show both images share one
            // image definition.
            Call("InsertGeoreferencedRaster", path, geo, doc.Database, doc.Editor);

            Assert.Equal(new Point3d(1000, 4950.5, 0), extents.MinPoint);
            Assert.Equal(new Point3d(1100, 5000.5, 0), extents.MaxPoint);
            RasterImage[] images = Images(doc.Database);
            Assert.Equal(2, images.Length);
            Assert.Equal(new Point3d(1000, 4950.5, 0), images[0].Position);
            Assert.Equal(100, images[0].Width, 9);
            Assert.Equal(50, images[0].Height, 9);
            Assert.Equal(images[0].ImageDefId, images[1].ImageDefId);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var dict = (DBDictionary)tr.GetObject(RasterImageDef.GetImageDictionary(doc.Database), OpenMode.ForRead);
                // The definition is keyed by the file name without its extension ("ortho") and
                // keeps the full source path.
                Assert.Equal(path, ((RasterImageDef)tr.GetObject(dict.GetAt("ortho"), OpenMode.ForRead)).SourceFileName);
            }
        }

        [Fact]
        public void WorldFile_IsMissingForNoFileAShortFileOrAnUnknownImageType()
        {
            Harness.NewDrawing();
            // These three cases all give null: no world file at all, a world file of five lines
            // instead of six, and a .gif even when a .pgw lies beside it.
            Assert.Null(Call("ReadWorldFile", Image("plain.png")));
            Assert.Null(Call("ReadWorldFile", Image("short.png", "0.5", "0", "0", "-0.5", "1000")));
            string gif = Image("photo.gif");
            File.WriteAllLines(Path.ChangeExtension(gif, ".pgw"), new[] { "1", "0", "0", "-1", "0", "0" });
            Assert.Null(Call("ReadWorldFile", gif));
        }

        [Fact]
        public void ImageWithoutWorldFile_IsPlacedAtThePickedPointAndScale_OrNotAtAllOnEsc()
        {
            Document doc = Harness.NewDrawing();
            string path = Image("sketch.png");

            // Cancelling the insertion-point prompt returns null and adds no image.
            Harness.Answer("*cancel*");
            Assert.Null(Call("InsertRasterAtPoint", path, doc.Database, doc.Editor));
            Assert.Empty(Images(doc.Database));

            // At point 10,20 with scale 2, the 200 x 100 pixel image becomes 400 x 200, so its far
            // corner is (410, 220).
            Harness.Answer("10,20", "2");
            var extents = (Extents3d)Call("InsertRasterAtPoint", path, doc.Database, doc.Editor);
            Assert.Equal(new Point3d(410, 220, 0), extents.MaxPoint);
            RasterImage image = Images(doc.Database).Single();
            Assert.Equal(new Point3d(10, 20, 0), image.Position);
            Assert.Equal(400, image.Width, 9);

            // An empty answer takes the scale prompt's default. The resulting extent of 200 x 100
            // shows that default to be 1.
            Harness.Answer("0,0", "");
            extents = (Extents3d)Call("InsertRasterAtPoint", path, doc.Database, doc.Editor);
            Assert.Equal(new Point3d(200, 100, 0), extents.MaxPoint);
        }
    }
}
