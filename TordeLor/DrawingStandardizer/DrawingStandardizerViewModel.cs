/*
 * Reads drawings from disk into side databases and standardizes them against a chosen standard
 * drawing. LoadDrawings fills the standard name lists and the source lists with use counts, then
 * auto-maps same-named items. The tabs' selections feed MapSelected and the wildcard mapping, and
 * the four mapping collections can be saved to or replaced from a JSON file. ApplyStandards reads
 * the standard once and, for each source drawing, copies the mapped target records in, reassigns
 * entity layers and styles in one transaction, saves the file over itself and finally reloads.
 * Name lookups ignore case throughout, like the record dictionaries.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Maps the layers, dimension, text and multileader styles of source drawings onto those of a
    /// standard drawing, keeps the mappings as a JSON configuration, and applies them to the source
    /// drawings.
    /// </summary>
    public class DrawingStandardizerViewModel : PaletteViewModel, IDisposable
    {
        /// <summary>
        /// Every name comparison is ordinal and ignores case, like the dictionaries built by
        /// Records and LoadDrawings, so a name found by one lookup is found by the others.
        /// </summary>
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        private string standardDrawingPath;
        private string statusMessage = "Choose the source drawings and the standard drawing";

        #region Properties

        /// <summary>
        /// Full paths, kept unique ignoring case by AddSourceDrawing.
        /// </summary>
        public ObservableCollection<string> SourceDrawings { get; } = new();

        public string StandardDrawingPath
        {
            get => standardDrawingPath;
            set => SetProperty(ref standardDrawingPath, value);
        }

        public string StatusMessage
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        // What the source drawings hold, with the number of objects using each
        public ObservableCollection<LayerInfo> SourceLayers { get; } = new();
        public ObservableCollection<DimStyleInfo> SourceDimStyles { get; } = new();
        public ObservableCollection<TextStyleInfo> SourceTextStyles { get; } = new();
        public ObservableCollection<MLeaderStyleInfo> SourceMLeaderStyles { get; } = new();

        // What the standard drawing holds
        public ObservableCollection<string> StandardLayers { get; } = new();
        public ObservableCollection<string> StandardDimStyles { get; } = new();
        public ObservableCollection<string> StandardTextStyles { get; } = new();
        public ObservableCollection<string> StandardMLeaderStyles { get; } = new();

        // Set by the tabs: the selected source items and the standard item to map them to
        public List<LayerInfo> SelectedSourceLayers { get; set; } = new();
        public List<DimStyleInfo> SelectedSourceDimStyles { get; set; } = new();
        public List<TextStyleInfo> SelectedSourceTextStyles { get; set; } = new();
        public List<MLeaderStyleInfo> SelectedSourceMLeaderStyles { get; set; } = new();
        public string SelectedTargetLayer { get; set; }
        public string SelectedTargetDimStyle { get; set; }
        public string SelectedTargetTextStyle { get; set; }
        public string SelectedTargetMLeaderStyle { get; set; }

        /// <summary>
        /// A layer name pattern with * for any characters, mapped as a whole to the selected target layer.
        /// </summary>
        public string WildcardPattern { get; set; }

        /// <summary>
        /// MapSelected and AutoMatch leave at most one mapping per source name; a loaded
        /// configuration is taken as it is.
        /// </summary>
        public ObservableCollection<LayerMapping> LayerMappings { get; } = new();
        public ObservableCollection<DimStyleMappingData> DimStyleMappings { get; } = new();
        public ObservableCollection<TextStyleMapping> TextStyleMappings { get; } = new();
        public ObservableCollection<MLeaderStyleMapping> MLeaderStyleMappings { get; } = new();

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand around the method.
        /// </summary>
        public RelayCommand BrowseSourceDrawingsCommand => new RelayCommand(this.BrowseSourceDrawings);
        public RelayCommand BrowseStandardDrawingCommand => new RelayCommand(this.BrowseStandardDrawing);
        public RelayCommand LoadDrawingsCommand => new RelayCommand(this.LoadDrawings);
        public RelayCommand MapSelectedLayersCommand => new RelayCommand(this.MapSelectedLayers);
        public RelayCommand AddWildcardLayerMappingCommand => new RelayCommand(this.AddWildcardLayerMapping);
        public RelayCommand MapSelectedDimStylesCommand => new RelayCommand(this.MapSelectedDimStyles);
        public RelayCommand MapSelectedTextStylesCommand => new RelayCommand(this.MapSelectedTextStyles);
        public RelayCommand MapSelectedMLeaderStylesCommand => new RelayCommand(this.MapSelectedMLeaderStyles);
        public RelayCommand<object> RemoveMappingCommand => new RelayCommand<object>(this.RemoveMapping);
        public RelayCommand SaveConfigurationCommand => new RelayCommand(this.BrowseSaveConfiguration);
        public RelayCommand LoadConfigurationCommand => new RelayCommand(this.BrowseLoadConfiguration);
        public RelayCommand ApplyStandardsCommand => new RelayCommand(this.ApplyStandards);

        #endregion

        public override void RefreshPalette()
        {
            // The palette works on drawings read from disk, not on the active drawing.
        }

        #region Drawings

        public void BrowseSourceDrawings()
        {
            // Chosen files are added after any already listed, and duplicates are skipped.
            var dialog = new OpenFileDialog { Title = "Select Source Drawings", Filter = "AutoCAD Drawings (*.dwg)|*.dwg", Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                foreach (string fileName in dialog.FileNames)
                {
                    AddSourceDrawing(fileName);
                }
            }
        }

        public void BrowseStandardDrawing()
        {
            var dialog = new OpenFileDialog { Title = "Select Standard Drawing", Filter = "AutoCAD Drawings (*.dwg)|*.dwg" };
            if (dialog.ShowDialog() == true)
            {
                StandardDrawingPath = dialog.FileName;
            }
        }

        /// <summary>
        /// A path that differs from a listed one only in letter case counts as the same drawing and
        /// is not added.
        /// </summary>
        public void AddSourceDrawing(string path)
        {
            if (!SourceDrawings.Any(d => d.Equals(path, IgnoreCase)))
            {
                SourceDrawings.Add(path);
            }
        }

        /// <summary>
        /// Reads the standard drawing's layers and styles and the source drawings' layers and
        /// styles with their use counts, then maps each source name found in the standard drawing
        /// to it, unless that name is mapped already.
        /// </summary>
        public void LoadDrawings()
        {
            // Without an existing standard path nothing is read and the lists keep their contents;
            // StandardDrawingExists has already set the message.
            if (!StandardDrawingExists())
            {
                return;
            }
            try
            {
                // The standard is read into a side database and only its record names are kept;
                // the transaction is never committed since nothing changes.
                using (Database standard = ReadDrawing(StandardDrawingPath))
                using (Transaction tr = standard.TransactionManager.StartTransaction())
                {
                    Fill(StandardLayers, Records(tr, standard.LayerTableId).Keys);
                    Fill(StandardDimStyles, Records(tr, standard.DimStyleTableId).Keys);
                    Fill(StandardTextStyles, Records(tr, standard.TextStyleTableId).Keys);
                    // Multileader styles live in a dictionary rather than a symbol table; Records
                    // handles both kinds.
                    Fill(StandardMLeaderStyles, Records(tr, standard.MLeaderStyleDictionaryId).Keys);
                }

                // Keyed ignoring case, so a name found in several source drawings becomes one
                // entry whose count is the sum; the first drawing holding it creates the entry
                // and, for layers, supplies its properties.
                var layers = new Dictionary<string, LayerInfo>(StringComparer.OrdinalIgnoreCase);
                var dimStyles = new Dictionary<string, DimStyleInfo>(StringComparer.OrdinalIgnoreCase);
                var textStyles = new Dictionary<string, TextStyleInfo>(StringComparer.OrdinalIgnoreCase);
                var mleaderStyles = new Dictionary<string, MLeaderStyleInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (string path in SourceDrawings)
                {
                    using (Database db = ReadDrawing(path))
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Each layer and style id with the number of objects using it
                        Dictionary<ObjectId, int> uses = Entities(tr, db)
                            .SelectMany(e => new[] { e.LayerId, StyleOf(e) })
                            .GroupBy(id => id)
                            .ToDictionary(g => g.Key, g => g.Count());

                        // Example: three lines on layer A plus one text on A using style S give
                        // uses[A] = 4 and uses[S] = 1. Entities with no style add a Null id, which
                        // matches no record. A layer no object uses still gets an entry, with 0
                        // added.
                        foreach (var record in Records(tr, db.LayerTableId))
                        {
                            if (!layers.TryGetValue(record.Key, out LayerInfo layer))
                            {
                                layers[record.Key] = layer = NewLayerInfo(tr, record.Value);
                            }
                            layer.OccurrenceCount += Uses(uses, record.Value);
                        }
                        // The three style kinds go through the generic Count, which does the same
                        // find-or-create and add as the layer loop above.
                        Count(dimStyles, Records(tr, db.DimStyleTableId), uses, name => new DimStyleInfo { Name = name }, (s, n) => s.OccurrenceCount += n);
                        Count(textStyles, Records(tr, db.TextStyleTableId), uses, name => new TextStyleInfo { Name = name }, (s, n) => s.OccurrenceCount += n);
                        Count(mleaderStyles, Records(tr, db.MLeaderStyleDictionaryId), uses, name => new MLeaderStyleInfo { Name = name }, (s, n) => s.OccurrenceCount += n);
                    }
                }
                // The source lists are replaced only after every drawing has been read, so an
                // exception in any drawing leaves them as they were.
                Fill(SourceLayers, layers.Values);
                Fill(SourceDimStyles, dimStyles.Values);
                Fill(SourceTextStyles, textStyles.Values);
                Fill(SourceMLeaderStyles, mleaderStyles.Values);

                // Auto-matching only adds. A source name that already has a mapping, whether made
                // by hand, loaded or matched earlier, keeps it, so reloading keeps the user's
                // choices. The third constructor argument is the flag that LoadConfiguration fills
                // from IsAutoMatched.
                AutoMatch(layers.Keys, StandardLayers, LayerMappings, m => m.SourceLayerName, (s, t) => new LayerMapping(s, t, true));
                AutoMatch(dimStyles.Keys, StandardDimStyles, DimStyleMappings, m => m.SourceStyleName, NewDimStyleMapping);
                AutoMatch(textStyles.Keys, StandardTextStyles, TextStyleMappings, m => m.SourceStyleName, (s, t) => new TextStyleMapping(s, t, true));
                AutoMatch(mleaderStyles.Keys, StandardMLeaderStyles, MLeaderStyleMappings, m => m.SourceStyleName, (s, t) => new MLeaderStyleMapping(s, t, true));
                // Wildcard counts depend on SourceLayers, so they are recomputed after it is
                // refilled.
                CountWildcardMatches();

                StatusMessage = $"Read {SourceDrawings.Count} source drawing(s): {SourceLayers.Count} layers, "
                    + $"{SourceDimStyles.Count} dim styles, {SourceTextStyles.Count} text styles, {SourceMLeaderStyles.Count} MLeader styles";
            }
            catch (System.Exception ex)
            {
                // Any failure, such as an unreadable file, ends the load here; lists filled before
                // the failure keep their new contents.
                StatusMessage = "Error reading drawings: " + ex.Message;
            }
        }

        #endregion

        #region Mappings

        public void MapSelectedLayers()
        {
            // Does nothing when no target layer is chosen; see MapSelected.
            MapSelected(SelectedSourceLayers.Select(l => l.Name), SelectedTargetLayer, LayerMappings, m => m.SourceLayerName, (s, t) => new LayerMapping(s, t));
        }

        public void AddWildcardLayerMapping()
        {
            if (string.IsNullOrWhiteSpace(WildcardPattern) || SelectedTargetLayer == null)
            {
                StatusMessage = "Type a layer pattern and choose a target layer";
                return;
            }
            // A pattern without * is stored as a plain mapping rather than a wildcard one; either
            // way it replaces any mapping with the same text.
            MapSelected(new[] { WildcardPattern }, SelectedTargetLayer, LayerMappings, m => m.SourceLayerName, (s, t) => new LayerMapping(s, t, false, s.Contains("*")));
            // Refreshes MatchedCount so the new wildcard shows how many loaded source layers it
            // covers.
            CountWildcardMatches();
        }

        public void MapSelectedDimStyles()
        {
            MapSelected(SelectedSourceDimStyles.Select(s => s.Name), SelectedTargetDimStyle, DimStyleMappings, m => m.SourceStyleName, NewDimStyleMapping);
        }

        public void MapSelectedTextStyles()
        {
            MapSelected(SelectedSourceTextStyles.Select(s => s.Name), SelectedTargetTextStyle, TextStyleMappings, m => m.SourceStyleName, (s, t) => new TextStyleMapping(s, t));
        }

        public void MapSelectedMLeaderStyles()
        {
            MapSelected(SelectedSourceMLeaderStyles.Select(s => s.Name), SelectedTargetMLeaderStyle, MLeaderStyleMappings, m => m.SourceStyleName, (s, t) => new MLeaderStyleMapping(s, t));
        }

        /// <summary>
        /// Removes a mapping the user made; auto-matched ones cannot be removed.
        /// </summary>
        public void RemoveMapping(object mapping)
        {
            // A null argument or an object of another type matches no case, so nothing is removed;
            // a layer, text or multileader mapping whose CanBeRemoved is false also stays.
            switch (mapping)
            {
                case LayerMapping m when m.CanBeRemoved: LayerMappings.Remove(m); break;
                case DimStyleMappingData m: DimStyleMappings.Remove(m); break;
                case TextStyleMapping m when m.CanBeRemoved: TextStyleMappings.Remove(m); break;
                case MLeaderStyleMapping m when m.CanBeRemoved: MLeaderStyleMappings.Remove(m); break;
            }
        }

        #endregion

        #region Configuration

        public void BrowseSaveConfiguration()
        {
            var dialog = new SaveFileDialog { Title = "Save Mappings", Filter = "Mapping files (*.json)|*.json" };
            if (dialog.ShowDialog() == true)
            {
                SaveConfiguration(dialog.FileName);
            }
        }

        public void BrowseLoadConfiguration()
        {
            var dialog = new OpenFileDialog { Title = "Load Mappings", Filter = "Mapping files (*.json)|*.json" };
            if (dialog.ShowDialog() == true)
            {
                LoadConfiguration(dialog.FileName);
            }
        }

        public void SaveConfiguration(string path)
        {
            // Layer mappings keep both flags. Text and multileader mappings keep only their two
            // names, and dim style mappings are stored as they are, being of the data type
            // already.
            var config = new StandardizationConfig
            {
                StandardDrawingPath = StandardDrawingPath,
                LayerMappings = LayerMappings.Select(m => new LayerMappingData
                {
                    SourceLayerName = m.SourceLayerName,
                    TargetLayerName = m.TargetLayerName,
                    IsAutoMatched = m.IsAutoMatched,
                    IsWildcard = m.IsWildcard
                }).ToList(),
                DimStyleMappings = DimStyleMappings.ToList(),
                TextStyleMappings = TextStyleMappings.Select(m => new TextStyleMappingData { SourceStyleName = m.SourceStyleName, TargetStyleName = m.TargetStyleName }).ToList(),
                MLeaderStyleMappings = MLeaderStyleMappings.Select(m => new MLeaderStyleMappingData { SourceStyleName = m.SourceStyleName, TargetStyleName = m.TargetStyleName }).ToList()
            };
            // The whole file is overwritten with indented JSON.
            File.WriteAllText(path, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
            StatusMessage = "Mappings saved to " + path;
        }

        /// <summary>
        /// Replaces the standard drawing and every mapping with those of a saved configuration.
        /// </summary>
        public void LoadConfiguration(string path)
        {
            StandardizationConfig config;
            try
            {
                // On a read or parse error the current path and mappings stay untouched.
                config = JsonSerializer.Deserialize<StandardizationConfig>(File.ReadAllText(path));
            }
            catch (System.Exception ex)
            {
                StatusMessage = "Error loading mappings: " + ex.Message;
                return;
            }
            StandardDrawingPath = config.StandardDrawingPath;
            // Every list is replaced, not merged; text and multileader mappings are rebuilt with
            // the two-argument constructor, since their flags were not saved.
            Fill(LayerMappings, config.LayerMappings.Select(m => new LayerMapping(m.SourceLayerName, m.TargetLayerName, m.IsAutoMatched, m.IsWildcard)));
            Fill(DimStyleMappings, config.DimStyleMappings);
            Fill(TextStyleMappings, config.TextStyleMappings.Select(m => new TextStyleMapping(m.SourceStyleName, m.TargetStyleName)));
            Fill(MLeaderStyleMappings, config.MLeaderStyleMappings.Select(m => new MLeaderStyleMapping(m.SourceStyleName, m.TargetStyleName)));
            CountWildcardMatches();
            StatusMessage = "Mappings loaded from " + path;
        }

        #endregion

        #region Apply

        /// <summary>
        /// For each source drawing: copies the target layers and styles in from the standard
        /// drawing (a same-named one takes the standard's definition), moves the objects onto the
        /// mapped layers and styles, and saves the drawing.
        /// </summary>
        public void ApplyStandards()
        {
            // Same guard as LoadDrawings, so nothing is written without a standard drawing.
            if (!StandardDrawingExists())
            {
                return;
            }
            int changed = 0;
            try
            {
                // The standard is read once and reused as the copy source for every drawing.
                using (Database standard = ReadDrawing(StandardDrawingPath))
                {
                    foreach (string path in SourceDrawings)
                    {
                        using (Database db = ReadDrawing(path))
                        {
                            changed += Standardize(standard, db);
                            // Each drawing is saved over its own file right after it is changed,
                            // so if a later drawing fails the loop stops there and the earlier
                            // ones stay saved.
                            db.SaveAs(path, DwgVersion.Current);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                StatusMessage = "Error applying standards: " + ex.Message;
                return;
            }
            // Reloading re-reads the saved files so the counts show the new state; the summary is
            // set afterwards because LoadDrawings writes its own message.
            LoadDrawings();
            StatusMessage = $"Standards applied to {SourceDrawings.Count} drawing(s), {changed} object(s) changed";
        }

        /// <summary>
        /// Returns the number of entities changed, counting an entity once even when both its layer
        /// and its style change.
        /// </summary>
        private int Standardize(Database standard, Database db)
        {
            // The copies must happen before the transaction below, so that Records there finds the
            // target layers and styles just brought in from the standard.
            CopyFromStandard(standard, standard.LayerTableId, db.LayerTableId, LayerMappings.Select(m => m.TargetLayerName));
            CopyFromStandard(standard, standard.DimStyleTableId, db.DimStyleTableId, DimStyleMappings.Select(m => m.TargetStyleName));
            CopyFromStandard(standard, standard.TextStyleTableId, db.TextStyleTableId, TextStyleMappings.Select(m => m.TargetStyleName));
            CopyFromStandard(standard, standard.MLeaderStyleDictionaryId, db.MLeaderStyleDictionaryId, MLeaderStyleMappings.Select(m => m.TargetStyleName));

            int changed = 0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Dictionary<string, ObjectId> layers = Records(tr, db.LayerTableId);
                // Each mapped style id with the id of the style it maps to
                var styleTargets = new Dictionary<ObjectId, ObjectId>();
                // A mapping is kept only when both names exist in this drawing and point to
                // different records; for a repeated source name the later mapping wins. Ids from
                // all three owners share one dictionary, as object ids are unique within a
                // database.
                AddTargets(styleTargets, Records(tr, db.DimStyleTableId), DimStyleMappings.Select(m => (m.SourceStyleName, m.TargetStyleName)));
                AddTargets(styleTargets, Records(tr, db.TextStyleTableId), TextStyleMappings.Select(m => (m.SourceStyleName, m.TargetStyleName)));
                AddTargets(styleTargets, Records(tr, db.MLeaderStyleDictionaryId), MLeaderStyleMappings.Select(m => (m.SourceStyleName, m.TargetStyleName)));

                // The whole list is read before any entity is opened for write.
                foreach (Entity entity in Entities(tr, db).ToList())
                {
                    // An exact mapping wins over a wildcard one
                    LayerMapping layerMapping = LayerMappings.OrderBy(m => m.IsWildcard).FirstOrDefault(m => m.Matches(entity.Layer));
                    ObjectId layerId = ObjectId.Null;
                    // The layer moves only when the target layer exists in this drawing and
                    // differs from the current one; for example, an entity on "Old" mapped to
                    // "WALLS" moves only if WALLS was copied in or was already present.
                    bool moveLayer = layerMapping != null && layers.TryGetValue(layerMapping.TargetLayerName, out layerId) && layerId != entity.LayerId;
                    // Entities with no style give Null, which is never a key, so only users of
                    // mapped styles change.
                    bool changeStyle = styleTargets.TryGetValue(StyleOf(entity), out ObjectId styleId);
                    if (!moveLayer && !changeStyle)
                    {
                        continue;
                    }
                    // Entities came from Entities opened for read, so each one to change is
                    // upgraded to write first.
                    entity.UpgradeOpen();
                    if (moveLayer)
                    {
                        entity.LayerId = layerId;
                    }
                    if (changeStyle)
                    {
                        SetStyle(entity, styleId);
                    }
                    changed++;
                }
                // One commit makes all entity changes of this drawing take effect together before
                // it is saved.
                tr.Commit();
            }
            return changed;
        }

        /// <summary>
        /// Copies the named records of the standard drawing's table or dictionary into the
        /// drawing, replacing same-named ones.
        /// </summary>
        private static void CopyFromStandard(Database standard, ObjectId standardOwnerId, ObjectId ownerId, IEnumerable<string> names)
        {
            // Ids are gathered in a transaction on the standard, which ends before cloning.
            var ids = new ObjectIdCollection();
            using (Transaction tr = standard.TransactionManager.StartTransaction())
            {
                Dictionary<string, ObjectId> records = Records(tr, standardOwnerId);
                // Repeated target names are copied once, and names the standard does not hold are
                // skipped.
                foreach (string name in names.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    if (records.TryGetValue(name, out ObjectId id))
                    {
                        ids.Add(id);
                    }
                }
            }
            if (ids.Count > 0)
            {
                // Replace overwrites same-named records in the drawing with the standard's
                // definitions; with no ids the clone is skipped.
                standard.WblockCloneObjects(ids, ownerId, new IdMapping(), DuplicateRecordCloning.Replace, false);
            }
        }

        private static void AddTargets(Dictionary<ObjectId, ObjectId> targets, Dictionary<string, ObjectId> records, IEnumerable<(string Source, string Target)> mappings)
        {
            foreach (var mapping in mappings)
            {
                if (records.TryGetValue(mapping.Source, out ObjectId from) && records.TryGetValue(mapping.Target, out ObjectId to) && from != to)
                {
                    targets[from] = to;
                }
            }
        }

        #endregion

        #region Helpers

        private bool StandardDrawingExists()
        {
            // An empty path gives a message that ends right after the colon.
            if (string.IsNullOrEmpty(StandardDrawingPath) || !File.Exists(StandardDrawingPath))
            {
                StatusMessage = "Standard drawing not found: " + StandardDrawingPath;
                return false;
            }
            return true;
        }

        private static Database ReadDrawing(string path)
        {
            // A side database with no default objects, not tied to any open document.
            Database db = new Database(false, true);
            db.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, "");
            // CloseInput loads every object and releases the file, which lets ApplyStandards save
            // over the same path while the database is open.
            db.CloseInput(true);
            return db;
        }

        /// <summary>
        /// The records of a symbol table or dictionary by name.
        /// </summary>
        private static Dictionary<string, ObjectId> Records(Transaction tr, ObjectId ownerId)
        {
            // Keys ignore case, so names spelled differently by the user or by other drawings
            // still match.
            var records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
            DBObject owner = tr.GetObject(ownerId, OpenMode.ForRead);
            // Multileader styles are held in a DBDictionary whose entries already carry names,
            // while each symbol table record must be opened to read its Name.
            if (owner is DBDictionary dictionary)
            {
                foreach (DBDictionaryEntry entry in dictionary)
                {
                    records[entry.Key] = entry.Value;
                }
            }
            else
            {
                foreach (ObjectId id in (SymbolTable)owner)
                {
                    records[((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name] = id;
                }
            }
            return records;
        }

        /// <summary>
        /// Every entity of every block, model and paper space included.
        /// </summary>
        private static IEnumerable<Entity> Entities(Transaction tr, Database db)
        {
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId blockId in blocks)
            {
                // This covers block definitions as well as layout blocks, so entities inside block
                // definitions are counted and changed too.
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is Entity entity)
                    {
                        yield return entity;
                    }
                }
            }
        }

        /// <summary>
        /// The dimension, text or multileader style an entity uses, or Null.
        /// </summary>
        private static ObjectId StyleOf(Entity entity) => entity switch
        {
            Dimension d => d.DimensionStyle,
            DBText t => t.TextStyleId,
            MText t => t.TextStyleId,
            MLeader l => l.MLeaderStyle,
            _ => ObjectId.Null
        };

        /// <summary>
        /// Mirrors StyleOf case by case; any other entity type is left as it is.
        /// </summary>
        private static void SetStyle(Entity entity, ObjectId styleId)
        {
            switch (entity)
            {
                case Dimension d: d.DimensionStyle = styleId; break;
                case DBText t: t.TextStyleId = styleId; break;
                case MText t: t.TextStyleId = styleId; break;
                case MLeader l: l.MLeaderStyle = styleId; break;
            }
        }

        private static LayerInfo NewLayerInfo(Transaction tr, ObjectId layerId)
        {
            var layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
            // A null or non-linetype id leaves LineType null.
            var linetype = layer.LinetypeObjectId.IsNull ? null : tr.GetObject(layer.LinetypeObjectId, OpenMode.ForRead) as LinetypeTableRecord;
            return new LayerInfo
            {
                Name = layer.Name,
                Color = layer.Color.ToString(),
                LineWeight = layer.LineWeight.ToString(),
                LineType = linetype?.Name,
                IsLocked = layer.IsLocked,
                IsFrozen = layer.IsFrozen,
                IsOff = layer.IsOff,
                IsPlottable = layer.IsPlottable
            };
        }

        private static int Uses(Dictionary<ObjectId, int> uses, ObjectId id) => uses.TryGetValue(id, out int count) ? count : 0;

        /// <summary>
        /// For each record, creates the info the first time its name is seen, then adds this
        /// drawing's use count; for example, style S used 2 times in one drawing and 3 in another
        /// ends at 5.
        /// </summary>
        private static void Count<T>(Dictionary<string, T> infos, Dictionary<string, ObjectId> records, Dictionary<ObjectId, int> uses, Func<string, T> create, Action<T, int> add)
        {
            foreach (var record in records)
            {
                if (!infos.TryGetValue(record.Key, out T info))
                {
                    infos[record.Key] = info = create(record.Key);
                }
                add(info, Uses(uses, record.Value));
            }
        }

        private static void Fill<T>(ObservableCollection<T> list, IEnumerable<T> items)
        {
            // Clearing and refilling keeps the same collection instance, which the get-only
            // properties and their bindings rely on.
            list.Clear();
            foreach (T item in items.ToList())
            {
                list.Add(item);
            }
        }

        private static DimStyleMappingData NewDimStyleMapping(string source, string target) =>
            new DimStyleMappingData { SourceStyleName = source, TargetStyleName = target };

        /// <summary>
        /// Maps each source name to the target, in place of any mapping it had.
        /// </summary>
        private static void MapSelected<T>(IEnumerable<string> sources, string target, ObservableCollection<T> mappings, Func<T, string> source, Func<string, string, T> create)
        {
            // With no target chosen the call does nothing and leaves the status unchanged.
            if (target == null)
            {
                return;
            }
            foreach (string name in sources.ToList())
            {
                // Existing mappings for the name are removed first, so remapping A from X to Y
                // leaves the single mapping A to Y.
                foreach (T old in mappings.Where(m => name.Equals(source(m), IgnoreCase)).ToList())
                {
                    mappings.Remove(old);
                }
                mappings.Add(create(name, target));
            }
        }

        private static void AutoMatch<T>(IEnumerable<string> sources, IEnumerable<string> standard, ObservableCollection<T> mappings, Func<T, string> source, Func<string, string, T> create)
        {
            foreach (string name in sources)
            {
                // The mapping takes the standard's spelling of the name; for example, source
                // "walls" matched to standard "WALLS" gets target "WALLS".
                string target = standard.FirstOrDefault(s => s.Equals(name, IgnoreCase));
                if (target != null && !mappings.Any(m => name.Equals(source(m), IgnoreCase)))
                {
                    mappings.Add(create(name, target));
                }
            }
        }

        private void CountWildcardMatches()
        {
            // Counts distinct source layer names, not objects: a pattern matching three layers
            // gets 3 whatever their use counts.
            foreach (LayerMapping mapping in LayerMappings.Where(m => m.IsWildcard))
            {
                mapping.MatchedCount = SourceLayers.Count(l => mapping.Matches(l.Name));
            }
        }

        #endregion
    }
}
