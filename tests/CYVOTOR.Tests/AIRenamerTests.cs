/*
 * Runs the AI renamer's view model and naming service against a NamingServer that xUnit starts
 * afresh for each test, on a free loopback port. The constructor records three settings under the
 * AIRenamer subsection, points the service address at that server, stores the matching key and
 * removes any convention file path. Dispose stops the server and writes the recorded values back,
 * so each test begins and ends with the same settings. Drawing builds the Civil 3D objects the
 * palette lists. Ticked and Name gather objects and read them back the way the palette and the
 * apply step do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using NamingService;
using TelnoNo.Settings;
using TordeLor.AIRenamer;
using TordeLor.AIRenamer.Services;
using Xunit;
using C3DObjectItem = TordeLor.AIRenamer.Models.RenamerTreeNode;

namespace CYVOTOR.Tests
{
    /// <summary>The AI renamer's jobs, through its view model and naming service, against the local naming-service stand-in.</summary>
    public class AIRenamerTests : IDisposable
    {
        /// <summary>
        /// Key must equal the key given to the server, or every request gets a 400 answer; Sub is
        /// the settings subsection that all three names live under.
        /// </summary>
        private const string Key = "test-key", Sub = "AIRenamer";
        /// <summary>
        /// Every setting a test may overwrite; each is recorded before the test and put back in
        /// Dispose.
        /// </summary>
        private static readonly string[] Settings = { "GeminiApiKey", "NamingConventionFilePath", "GeminiApiUrl" };
        /// <summary>
        /// A value of null marks a setting that was absent before the test, so Dispose deletes it
        /// instead of writing a value.
        /// </summary>
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        /// <summary>
        /// Port 0 lets the listener take a free port; Url then carries the chosen port into the
        /// GeminiApiUrl setting.
        /// </summary>
        private readonly NamingServer server = new NamingServer(Key);

        public AIRenamerTests()
        {
            // A default of null is what lets an absent setting be told apart from a stored empty
            // value.
            foreach (string name in Settings) saved[name] = SettingsManager.LoadSetting(name, null, Sub);
            SettingsManager.SaveSetting("GeminiApiUrl", server.Url, Sub);
            SettingsManager.SaveGeminiApiKey(Key);
            // With no convention file, the only rules the server sees come from the instructions
            // each test passes, and an object with no rule is named {type}-{name}.
            SettingsManager.DeleteSetting("NamingConventionFilePath", Sub);
        }

        public void Dispose()
        {
            // Stopping the listener makes the server's accept loop throw, which ends its thread.
            server.Dispose();
            foreach (var s in saved)
            {
                // Settings that did not exist before the test are removed rather than saved as
                // empty.
                if (s.Value == null) SettingsManager.DeleteSetting(s.Key, Sub);
                else SettingsManager.SaveSetting(s.Key, s.Value, Sub);
            }
        }

        /// <summary>A drawing with a TIN surface, a volume surface, and an alignment with one profile.</summary>
        private static Document Drawing()
        {
            var doc = Harness.NewDrawing();
            var db = doc.Database;
            var civil = CivilDocument.GetCivilDocument(db);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                ObjectId surfaceStyle = civil.Styles.SurfaceStyles.Add("Standard");
                // Only this TIN surface is meant to be listed; it serves as both the base and the
                // comparison surface of the volume surface.
                ObjectId ground = TinSurface.Create("existing ground", surfaceStyle);
                TinVolumeSurface.Create("cut fill", ground, ground, surfaceStyle);
                ObjectId layer = SymbolUtilityServices.GetLayerZeroId(db);
                ObjectId road = Alignment.Create(civil, "road 1", ObjectId.Null, layer, civil.Styles.AlignmentStyles.Add("Standard"), ObjectId.Null);
                Profile.CreateByLayout("road 1 design", road, layer, civil.Styles.ProfileStyles.Add("Standard"), ObjectId.Null);
                tr.Commit();
            }
            return doc;
        }

        /// <summary>The objects the palette lists, with those ticked in the tree sent to the naming service as the palette sends them.</summary>
        private static List<C3DObjectItem> Ticked(AIRenamerViewModel vm) =>
            vm.Surfaces.Where(s => s.IsSelected).Concat(vm.Alignments.Where(a => a.IsSelected)).ToList();

        /// <summary>The name of the object an id string names, read back from the string as the apply step reads it.</summary>
        private static string Name(string objectId) =>
            ((Autodesk.Civil.DatabaseServices.Entity)new ObjectId(new IntPtr(long.Parse(objectId.Trim('(', ')')))).Open(OpenMode.ForRead)).Name;

        [Fact]
        public void Palette_ListsDesignSurfacesAlignmentsAndTheirProfiles()
        {
            Drawing();
            var vm = new AIRenamerViewModel();

            // The volume surface is left out: only design surfaces are listed.
            Assert.Equal(new[] { "existing ground" }, vm.Surfaces.Select(s => s.Name));
            // Profiles share the alignments list and are told apart by ObjectType.
            Assert.Equal(new[] { "Alignment:road 1", "Profile:road 1 design" }, vm.Alignments.Select(a => a.ObjectType + ":" + a.Name));
            // The tree counts shown are ticked/total per group, so nothing is ticked yet.
            Assert.Equal(new[] { "Surfaces (0/1)", "Alignments (0/1)" }, vm.ObjectTree.Select(n => n.DisplayText));
            Assert.Equal("Loaded 1 surfaces, 1 alignments, 1 profiles, and 0 corridors", vm.StatusMessage);
        }

        [Fact]
        public void Generate_NothingTicked_CannotRun_TickingInTheTreeEnablesIt()
        {
            Drawing();
            var vm = new AIRenamerViewModel();
            Assert.False(vm.GenerateSuggestionsCommand.CanExecute(null));

            // ObjectTree[1] is the Alignments group; ticking it ticks the alignment and its
            // profile, so two objects are selected while the group text counts only the one
            // alignment.
            vm.ObjectTree[1].IsSelected = true;

            Assert.True(vm.GenerateSuggestionsCommand.CanExecute(null));
            Assert.Equal(2, vm.TotalSelectedCount);
            Assert.Equal("Alignments (1/1)", vm.ObjectTree[1].DisplayText);
        }

        [Fact]
        public void Generate_SuggestsANameForEachTickedObject_FromItsDataAndTheInstructions()
        {
            var doc = Drawing();
            var vm = new AIRenamerViewModel();
            vm.ObjectTree[0].IsSelected = true;
            vm.ObjectTree[1].Children[0].IsSelected = true;
            // The server takes "Alignments" as the rule for type Alignment because its rule
            // pattern drops a trailing s. Name "road 1" cleans to "road_1", so {NAME} gives
            // RD-ROAD_1. The profile gets road_1_design, PROFILE and counter 01. The surface has
            // no rule and falls back to Surface-existing_ground.
            vm.AdditionalInstructions = "Alignments: RD-{NAME}\nProfile: {name}-{TYPE}{n}";

            var service = new GeminiNamingService(SettingsManager.LoadGeminiApiKey());
            // Result blocks until the HTTP exchange with the local server completes.
            var suggestions = service.GenerateSuggestionsAsync(Ticked(vm), vm.AdditionalInstructions).Result;

            Assert.Equal(new[] { "Surface-existing_ground", "RD-ROAD_1", "road_1_design-PROFILE01" }, suggestions.Select(s => s.ProposedName));
            // The apply step finds each object again from the id and type the answer carries.
            Assert.Equal(new[] { "Surface", "Alignment", "Profile" }, suggestions.Select(s => s.ObjectType));
            // Each ObjectId string is parsed back into a handle and opened, proving it still names
            // the object the suggestion was made for.
            Assert.Equal(suggestions.Select(s => s.CurrentName), suggestions.Select(s => Name(s.ObjectId)));
        }

        [Fact]
        public void StartNewSession_ReloadsTheLists_WithNamesChangedInTheDrawing()
        {
            Drawing();
            var vm = new AIRenamerViewModel();
            // Renaming through the database bypasses the view model, so only a reload can show the
            // new name.
            var surface = (Autodesk.Civil.DatabaseServices.Entity)new ObjectId(new IntPtr(long.Parse(vm.Surfaces[0].ObjectId.Trim('(', ')')))).Open(OpenMode.ForWrite);
            surface.Name = "EG-existing";

            vm.StartNewSessionCommand.Execute(null);

            Assert.Equal(new[] { "EG-existing" }, vm.Surfaces.Select(s => s.Name));
        }

        [Fact]
        public void Settings_KeyIsStoredEncrypted_AndTheConventionFileShapesTheTestCall()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Only the second line has a {token} and becomes a rule; "TestSurface" has no
                // spaces or other characters to clean, so {NAME} yields EG-TESTSURFACE.
                File.WriteAllText(file, "Company rules\nSurface: EG-{NAME}\n");
                SettingsManager.SaveGeminiApiKey(Key);
                SettingsManager.SaveNamingConventionPath(file);

                // The raw stored value differs from the key, while LoadGeminiApiKey returns the
                // key itself.
                Assert.NotEqual(Key, SettingsManager.LoadSetting("GeminiApiKey", "", Sub));
                Assert.Equal(Key, SettingsManager.LoadGeminiApiKey());
                Assert.True(SettingsManager.HasValidNamingConventionFile());
                var test = new List<C3DObjectItem> { new C3DObjectItem { Name = "TestSurface", ObjectId = "TEST123", ObjectType = "Surface", IsSelected = true } };
                var suggestions = new GeminiNamingService(SettingsManager.LoadGeminiApiKey())
                    .GenerateSuggestionsAsync(test, "This is a test connection. Suggest a professional name for this surface.").Result;
                Assert.Equal("EG-TESTSURFACE", suggestions.Single().ProposedName);
            }
            finally
            {
                File.Delete(file);
            }
            // The path setting remains, but the file it names is gone, so the check fails.
            Assert.False(SettingsManager.HasValidNamingConventionFile());
        }

        [Fact]
        public void Errors_NoKeySet_AndAKeyTheServiceRefuses()
        {
            // A key of only spaces counts as no key.
            SettingsManager.SaveGeminiApiKey("   ");
            Assert.False(SettingsManager.HasGeminiApiKey());
            SettingsManager.DeleteGeminiApiKey();
            Assert.False(SettingsManager.HasGeminiApiKey());
            Assert.Throws<ArgumentException>(() => new GeminiNamingService(SettingsManager.LoadGeminiApiKey()));

            var test = new List<C3DObjectItem> { new C3DObjectItem { Name = "EG", ObjectId = "(1)", ObjectType = "Surface" } };
            // The server refuses the wrong key with 400; the faulted task's Wait wraps the
            // service's exception in an AggregateException.
            var error = Assert.Throws<AggregateException>(() => new GeminiNamingService("wrong-key").GenerateSuggestionsAsync(test, "").Wait());
            Assert.Contains("Gemini API error: BadRequest", error.InnerException.Message);
            Assert.Contains("API key not valid", error.InnerException.Message);
        }
    }
}
