using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Binds the top-level XREFs of a drawing into it. An XREF that is inserted nowhere, unloaded
    /// or not found is detached instead. One that fails to bind is tried again, when cleanup is on,
    /// from a purged copy of its file and then, in nuclear mode, from a WBLOCK-rebuilt copy; the
    /// XREF's own file is never changed.
    /// </summary>
    public static class XRefBinder
    {
        /// <summary>
        /// Returns how many XREFs were bound. A failed bind is logged as a warning, or thrown as a
        /// ProcessingException when stopOnError is set.
        /// </summary>
        public static int BindAllXRefs(Database db, bool overlayOnly, bool cleanup, int purgePasses, bool nuclear,
            XRefProcessingState state, string fileName, bool stopOnError, Action<string> log,
            C3Dfixers.Civil3DUnitOverride unitOverride)
        {
            // A drawing read from disk has its XREFs unresolved until they are resolved here.
            db.ResolveXrefs(true, false);
            XrefGraph graph = db.GetHostDwgXrefGraph(false);
            var xrefIds = new List<ObjectId>();
            // Node 0 is the drawing itself; nested XREFs are bound with their parent.
            for (int i = 1; i < graph.NumNodes; i++)
            {
                if (!graph.GetXrefNode(i).IsNested)
                    xrefIds.Add(graph.GetXrefNode(i).BlockTableRecordId);
            }

            int bound = 0;
            foreach (ObjectId xrefId in xrefIds)
            {
                string name, path;
                XrefStatus status;
                int references;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var xref = (BlockTableRecord)tr.GetObject(xrefId, OpenMode.ForRead);
                    if (overlayOnly && !xref.IsFromOverlayReference) continue;
                    name = xref.Name;
                    path = xref.PathName;
                    status = xref.XrefStatus;
                    references = xref.GetBlockReferenceIds(true, false).Count;
                    tr.Commit();
                }

                state.GlobalStats.TotalXRefsFound++;
                if (!state.XRefResults.TryGetValue(name, out XRefResult result))
                {
                    result = new XRefResult { XRefName = name };
                    state.XRefResults[name] = result;
                }
                result.DrawingsFound.Add(fileName);
                result.Message = null;

                if (references == 0 || status != XrefStatus.Resolved)
                {
                    db.DetachXref(xrefId);
                    if (references == 0)
                    {
                        result.Status = BindStatus.Deleted;
                        state.GlobalStats.Deleted++;
                        log?.Invoke($"    [{name}] Deleted: not inserted in the drawing");
                    }
                    else if (status == XrefStatus.Unloaded)
                    {
                        result.Status = BindStatus.Detached;
                        state.GlobalStats.Detached++;
                        log?.Invoke($"    [{name}] Detached: unloaded");
                    }
                    else
                    {
                        result.Status = BindStatus.NotFound;
                        result.Message = $"File not found: {path}";
                        state.GlobalStats.NotFound++;
                        log?.Invoke($"    [{name}] Warning: file not found, detached: {path}");
                    }
                    continue;
                }

                string fullPath = Path.IsPathRooted(path) || string.IsNullOrEmpty(db.Filename)
                    ? path : Path.Combine(Path.GetDirectoryName(db.Filename), path);
                Exception error = TryBind(db, xrefId, null);
                result.Status = BindStatus.Success;
                if (error != null && cleanup)
                {
                    log?.Invoke($"    [{name}] Bind failed ({error.Message}), retrying with a purged copy...");
                    error = TryBind(db, xrefId, () => PurgedCopy(fullPath, purgePasses));
                    result.Status = BindStatus.SuccessAfterCleanup;
                    if (error != null && nuclear)
                    {
                        log?.Invoke($"    [{name}] Bind failed ({error.Message}), retrying with a WBLOCK-rebuilt copy...");
                        error = TryBind(db, xrefId, () => RebuiltCopy(fullPath, unitOverride));
                        result.Status = BindStatus.SuccessAfterNuclearRecovery;
                    }
                }

                if (error == null)
                {
                    bound++;
                    if (result.Status == BindStatus.Success) state.GlobalStats.SuccessfullyBound++;
                    else if (result.Status == BindStatus.SuccessAfterCleanup) state.GlobalStats.CleanedAndBound++;
                    else state.GlobalStats.NuclearRecoveryAndBound++;
                    log?.Invoke($"    [{name}] Bound");
                    continue;
                }

                result.Status = BindStatus.Failed;
                result.Message = error.Message;
                state.GlobalStats.Failed++;
                log?.Invoke($"    [{name}] Warning: failed to bind: {error.Message}");
                if (stopOnError)
                {
                    throw new ProcessingException($"Failed to bind XREF: {name}", error)
                    {
                        Component = "XREF Binding",
                        FailedItem = name,
                        Context = $"Drawing: {fileName}, XREF path: {path}"
                    };
                }
            }
            return bound;
        }

        /// <summary>
        /// Binds the XREF, first pointing it at the file that makeSource writes when one is given.
        /// Returns the error, or null when it is bound.
        /// </summary>
        private static Exception TryBind(Database db, ObjectId xrefId, Func<string> makeSource)
        {
            try
            {
                if (makeSource != null)
                {
                    string source = makeSource();
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        ((BlockTableRecord)tr.GetObject(xrefId, OpenMode.ForWrite)).PathName = source;
                        tr.Commit();
                    }
                    db.ReloadXrefs(new ObjectIdCollection(new[] { xrefId }));
                }
                db.BindXrefs(new ObjectIdCollection(new[] { xrefId }), false);
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// A copy of the XREF's file in the temp folder with its unused blocks, layers, linetypes,
        /// text styles, dimension styles and applications purged, in up to the given passes.
        /// </summary>
        private static string PurgedCopy(string xrefPath, int passes)
        {
            string copyPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dwg");
            using (var xrefDb = new Database(false, true))
            {
                xrefDb.ReadDwgFile(xrefPath, FileOpenMode.OpenForReadAndAllShare, true, "");
                for (int pass = 0; pass < passes; pass++)
                {
                    var ids = new ObjectIdCollection();
                    using (Transaction tr = xrefDb.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId tableId in new[] { xrefDb.BlockTableId, xrefDb.LayerTableId, xrefDb.LinetypeTableId,
                            xrefDb.TextStyleTableId, xrefDb.DimStyleTableId, xrefDb.RegAppTableId })
                        {
                            foreach (ObjectId id in (SymbolTable)tr.GetObject(tableId, OpenMode.ForRead)) ids.Add(id);
                        }
                        xrefDb.Purge(ids);
                        foreach (ObjectId id in ids) tr.GetObject(id, OpenMode.ForWrite).Erase();
                        tr.Commit();
                    }
                    if (ids.Count == 0) break;
                }
                xrefDb.SaveAs(copyPath, DwgVersion.Current);
            }
            return copyPath;
        }

        /// <summary>
        /// A copy of the XREF's file in the temp folder, rebuilt from its model space by
        /// C3Dfixers.WblockCleanDrawing.
        /// </summary>
        private static string RebuiltCopy(string xrefPath, C3Dfixers.Civil3DUnitOverride unitOverride)
        {
            string copyPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dwg");
            File.Copy(xrefPath, copyPath);
            C3Dfixers.WblockCleanResult cleaned = C3Dfixers.WblockCleanDrawing(copyPath, null, unitOverride);
            if (!cleaned.Success) throw new InvalidOperationException(cleaned.ErrorMessage);
            return copyPath;
        }
    }
}
