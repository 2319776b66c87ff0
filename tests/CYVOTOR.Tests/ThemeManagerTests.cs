/*
 * Tests for the theme manager, driven through a view model created as its palette would create it.
 * NewRoadDrawing builds a drawing with one alignment and fills the fields with the ids of the
 * styles, layers and alignment that the tests change and check. SaveNewTheme goes through the
 * palette's steps: open the new-theme entry, set a name, save. Open reads one object in a short
 * transaction. A saved theme leaves a record named "CYVOTORThemeManager_" plus its id in each
 * object's extension dictionary, which the delete tests inspect.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using TordeLor.ThemeManager;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>The theme manager's jobs, driven through its view model as its palette creates it.</summary>
    public class ThemeManagerTests
    {
        /// <summary>
        /// Set by NewRoadDrawing. xUnit creates a new instance of the class for each test, so these
        /// never carry over between tests.
        /// </summary>
        private ObjectId styleA, styleB, layerA, layerB, road;

        /// <summary>A drawing with one alignment on layer A (red) in style A, plus a style B and a layer B to change to.</summary>
        private Database NewRoadDrawing()
        {
            Database db = Harness.NewDrawing().Database;
            CivilDocument civil = CivilApplication.ActiveDocument;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                styleA = civil.Styles.AlignmentStyles.Add("Design");
                styleB = civil.Styles.AlignmentStyles.Add("Existing");
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                foreach (string name in new[] { "C-ROAD", "C-OLD" })
                {
                    // Both layers start red (ACI 1). That is the colour a saved theme has to bring
                    // back.
                    var layer = new LayerTableRecord { Name = name, Color = Color.FromColorIndex(ColorMethod.ByAci, 1) };
                    layers.Add(layer);
                    tr.AddNewlyCreatedDBObject(layer, true);
                }
                layerA = layers["C-ROAD"];
                layerB = layers["C-OLD"];
                tr.Commit();
            }
            // The alignment is created after the layers are committed, because it needs layer A's
            // id.
            road = Alignment.Create(civil, "Road", ObjectId.Null, layerA, styleA, ObjectId.Null);
            return db;
        }

        private static ThemeManagerViewModel SaveNewTheme(string name)
        {
            var vm = new ThemeManagerViewModel();
            vm.NewThemeClick();
            vm.NewThemeName = name;
            vm.NewTheme();
            return vm;
        }

        private static T Open<T>(Database db, ObjectId id) where T : DBObject
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        [Fact]
        public void SaveTheme_ListsTheThemeAndApplyRestoresStyleLayerAndLayerState()
        {
            Database db = NewRoadDrawing();
            ThemeManagerViewModel vm = SaveNewTheme("Plan");
            Assert.Equal("Theme Plan has been saved", vm.StatusMessage);
            Assert.Equal("Plan", Assert.Single(vm.Themes).ThemeName);
            Assert.Equal("Plan", vm.SelectedTheme.ThemeName);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var alignment = (Alignment)tr.GetObject(road, OpenMode.ForWrite);
                alignment.StyleId = styleB;
                alignment.LayerId = layerB;
                var layer = (LayerTableRecord)tr.GetObject(layerA, OpenMode.ForWrite);
                layer.Color = Color.FromColorIndex(ColorMethod.ByAci, 5);
                layer.IsOff = true;
                // Style, layer, layer colour (now blue, ACI 5) and the layer's on state are all
                // changed, so the apply has to restore each one.
                tr.Commit();
            }

            vm.ApplyTheme();

            Assert.Equal("Theme Plan has been applied", vm.StatusMessage);
            var road2 = Open<Alignment>(db, road);
            Assert.Equal(styleA, road2.StyleId);
            Assert.Equal(layerA, road2.LayerId);
            var layerAfter = Open<LayerTableRecord>(db, layerA);
            Assert.Equal(1, layerAfter.Color.ColorIndex);
            Assert.False(layerAfter.IsOff);
        }
        [Fact]
        public void RenameTheme_KeepsTheThemeUnderItsNewName()
        {
            NewRoadDrawing();
            ThemeManagerViewModel vm = SaveNewTheme("Plan");
            vm.RenameThemeName = "Final";
            vm.RenameTheme();

            Assert.Equal("Theme Plan has been renamed Final", vm.StatusMessage);
            // Saving after the rename reports the new name. A fresh view model below then reads
            // the themes from the drawing and shows the rename was kept.
            vm.SaveTheme();
            Assert.Equal("Theme Final has been updated", vm.StatusMessage);
            Assert.Equal("Final", Assert.Single(new ThemeManagerViewModel().Themes).ThemeName);
        }

        [Fact]
        public void DeleteTheme_RemovesTheThemeAndItsRecordOnEachObject()
        {
            Database db = NewRoadDrawing();
            ThemeManagerViewModel vm = SaveNewTheme("Plan");
            // The key of the record this theme left on the alignment. It must exist before the
            // delete and be gone after it.
            string record = "CYVOTORThemeManager_" + vm.SelectedTheme.ThemeId;
            ObjectId extension = Open<Alignment>(db, road).ExtensionDictionary;
            Assert.True(Open<DBDictionary>(db, extension).Contains(record));

            vm.DeleteTheme();

            Assert.Equal("Theme Plan deleted", vm.StatusMessage);
            Assert.Empty(vm.Themes);
            Assert.False(vm.ThemesExist);
            Assert.False(Open<DBDictionary>(db, extension).Contains(record));
        }

        [Fact]
        public void DeleteTheme_SkipsAnObjectThatHasOnlyAnotherThemesRecord()
        {
            NewRoadDrawing();
            ThemeManagerViewModel vm = SaveNewTheme("Plan");
            // Ramp is created after Plan is saved, so only the Profile theme saved next leaves a
            // record on it. Deleting Plan has to pass over Ramp.
            Alignment.Create(CivilApplication.ActiveDocument, "Ramp", ObjectId.Null, layerA, styleA, ObjectId.Null);
            vm.NewThemeClick();
            vm.NewThemeName = "Profile";
            vm.NewTheme();

            vm.SelectedTheme = System.Linq.Enumerable.First(vm.Themes, t => t.ThemeName == "Plan");
            vm.DeleteTheme();

            Assert.Equal("Theme Plan deleted", vm.StatusMessage);
            Assert.Equal("Profile", Assert.Single(vm.Themes).ThemeName);
        }

        [Fact]
        public void ThemeActions_RefuseWithoutAThemeABlankNameOrATakenName()
        {
            NewRoadDrawing();
            var vm = new ThemeManagerViewModel();
            // A new view model in a drawing with no themes has nothing selected, which is what the
            // refusals below depend on.
            Assert.Null(vm.SelectedTheme);
            vm.ApplyTheme();
            Assert.Equal("Theme does not exist yet, please save it first", vm.StatusMessage);
            vm.DeleteTheme();
            Assert.Equal("Theme does not exist yet, nothing deleted", vm.StatusMessage);
            // With no theme selected, saving is refused as a blank name.
            vm.SaveTheme();
            Assert.Equal("Theme Name can not be blank", vm.StatusMessage);
            vm.NewThemeClick();
            vm.NewTheme();
            Assert.Equal("Theme Name can not be blank", vm.StatusMessage);

            vm.NewThemeName = "Plan";
            vm.NewTheme();
            vm.NewThemeClick();
            vm.NewThemeName = "Profile";
            vm.NewTheme();
            // Profile is selected after its save. Renaming it to the taken name Plan is refused,
            // and both names stay as they were.
            vm.RenameThemeName = "Plan";
            vm.RenameTheme();
            Assert.Equal("Theme name already exists, please choose another name", vm.StatusMessage);
            Assert.Equal(new[] { "Plan", "Profile" }, System.Linq.Enumerable.Select(vm.Themes, t => t.ThemeName));
        }
    }
}
