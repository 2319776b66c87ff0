/*
 * Drives the plug-in through the host the way a user would. One test runs commands by name through
 * Harness.Run and checks both the drawing and the command-line output. The other finds the context
 * menu registered for surfaces and clicks its Triangles item against the pick-first set. Each test
 * builds its own fresh drawing first.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>The plug-in joined to its host: commands run by name through the registry, the surface menu.</summary>
    public class CommandsTests
    {
        [Fact]
        public void Commands_RunByNameThroughTheRegistry_AsTheHostRunsThem()
        {
            Document doc = Harness.NewDrawing();
            string text = Harness.Add(doc.Database, new MText { Contents = "{\\fArial|b1;Kerb} {\\LNorth\\l} gate C:\\\\Lot\\\\Kerb \\{x\\}" });

            // The handle string returned by Harness.Add is the command's answer; the test later
            // parses the same string as hex to reopen that MText.
            string output = Harness.Run("cyvotor_striptextformatting", text, "");
            Assert.DoesNotContain("Unknown command", output);
            var stripped = (MText)doc.Database.GetObjectId(false, new Handle(long.Parse(text, System.Globalization.NumberStyles.HexNumber)), 0).GetObject(OpenMode.ForRead);
            // Font and underline codes are removed from Contents while the escaped backslashes and
            // braces stay escaped there; Text shows them resolved once.
            Assert.Equal(("Kerb North gate C:\\\\Lot\\\\Kerb \\{x\\}", "Kerb North gate C:\\Lot\\Kerb {x}"), (stripped.Contents, stripped.Text));

            Assert.Contains("CYVOTOR 1.0.0", Harness.Run("CYVOTOR_GETVERSION"));
            Assert.Contains("Unknown command \"CYVOTOR_NOSUCH\"", Harness.Run("CYVOTOR_NOSUCH"));
        }

        [Fact]
        public void SurfaceContextMenu_IsAttachedAtStart_AndItsItemTogglesThePickedSurface()
        {
            Document doc = Harness.NewDrawing();
            TinSurface surface = SurfaceToolsTests.Surface(doc.Database, "Ground", (x, y) => x / 10);
            ContextMenuExtension menu = Application.ObjectContextMenus[RXObject.GetClass(typeof(Surface))].Single();

            // The menu item acts on the pick-first set, so the surface must be in it before the
            // click.
            doc.Editor.PickFirst.Add(surface.ObjectId);
            menu.MenuItems.Single(i => i.Text.Trim() == "Triangles").PerformClick();

            var style = (SurfaceStyle)surface.StyleId.GetObject(OpenMode.ForRead);
            Assert.False(style.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Visible);
            // Only the triangles component is switched off; the border in the same style stays
            // visible.
            Assert.True(style.GetDisplayStylePlan(SurfaceDisplayStyleType.Border).Visible);
        }
    }
}
