/*
 * Reads the active drawing into lists for callers: plain AutoCAD entities, Civil objects with
 * their style and usually their layer, and Civil style collections. Each public static method
 * fetches the active document and its Civil document and starts its own transaction. It walks one
 * id source (the current space block record, a Civil document id collection or a style
 * collection), opens each object and its style and layer for read, and copies ids, handles, names
 * and layer state into a record. The style methods return the opened style objects themselves
 * rather than records, and most methods sort their result by Name before returning it. No state is
 * shared between calls: GetProfiles is the one method that calls another, taking its alignments
 * from GetAlignments, and GetProfileViews alone locks the document and briefly opens objects for
 * write.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.ApplicationServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using TableStyle = Autodesk.Civil.DatabaseServices.Styles.TableStyle;


/// <summary>
/// Holds only static methods and caches nothing, so each call rereads whatever drawing is active at
/// that moment. The ObjectIds placed in the records belong to the open drawing session, while the
/// handles stay the same when the drawing is saved and reopened.
/// </summary>
public class C3Dobjects
{
    /// <summary>
    /// Reads every entity in the current space, not only model space, and returns one entry per
    /// non-Civil entity. The list is in drawing order and is not sorted.
    /// </summary>
    public static List<ACADobjectStatic> GetNonC3DObjects()
    {
        // MdiActiveDocument is null when no drawing is active, and the property read on the next
        // line then throws. The caller gets that exception, not an empty list.
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        List<ACADobjectStatic> acadObjectsList = new List<ACADobjectStatic>();

        // The transaction is never committed. Disposing it ends the read-only session, and nothing
        // is written.
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            // CurrentSpaceId is model space while the model tab is active, and the layout's paper
            // space block otherwise. Which entities appear therefore depends on the tab in view
            // when this runs.
            BlockTableRecord msRecord = trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;

            // Enumerating the block record yields the id of each object it owns in stored order,
            // and the result list keeps that order.
            foreach (ObjectId id in msRecord)
            {
                // Any object that casts to a Civil entity is skipped here, so only plain AutoCAD
                // entities in the current space reach the list below.
                Autodesk.AutoCAD.DatabaseServices.DBObject obj = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                // A non-null result means the object is a Civil object, which this list leaves
                // out. Civil objects are gathered by the typed methods further down.
                if (obj != null) { continue; }
                // The same id is opened again, now as a plain AutoCAD entity. An object that is
                // not an entity gives null and is dropped by the next check.
                Autodesk.AutoCAD.DatabaseServices.Entity acadEnt = trans.GetObject(id, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                if (acadEnt == null) { continue; }
                // Cogo points and corridor feature lines are also excluded by type, so neither can
                // reach the list, whatever the Civil cast above returned.
                if (acadEnt is CogoPoint) { continue; }
                if (acadEnt is AutoCorridorFeatureLine) { continue; }
                // The layer record supplies the name, colour and on/frozen state copied into each
                // entry, so the entry shows the layer as it is when this runs.
                LayerTableRecord layerRec = trans.GetObject(acadEnt.LayerId, OpenMode.ForRead) as LayerTableRecord;
                // The record takes the entity's own id and handle and the layer's id, handle,
                // name, colour and state. No style is read for plain entities here.
                ACADobjectStatic objData = new ACADobjectStatic(acadEnt.ObjectId, acadEnt.Handle, acadEnt.LayerId, layerRec.Handle, layerRec.Name, layerRec.Color, layerRec.IsOff,
                layerRec.IsFrozen);
                acadObjectsList.Add(objData);
            }
        }

        // The list is empty, not null, when the current space holds no plain entities.
        return acadObjectsList;
    }
    /// <summary>
    /// Returns one entry per legend table in drawing order. The list is not sorted.
    /// </summary>
    public static List<C3DObjectStatic> GetC3DLegendTables()
    {
        // The Civil document gives the Civil 3D view of the same active drawing. The legend table
        // ids come from it, not from a block record walk.
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

        Database db = doc.Database;
        List<C3DObjectStatic> legendTableDataList = new List<C3DObjectStatic>();
        // The id list is fetched before the transaction starts. It holds ids only, and the tables
        // are opened one by one inside the loop.
        ObjectIdCollection tableIDs = civilDoc.GetLegendTableIds();

        // No Commit follows, so disposing the transaction aborts it. Every object is opened for
        // read, so aborting leaves the drawing unchanged.
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {

            foreach (ObjectId id in tableIDs)
            {
                // The direct cast throws if an id from the legend table list is not a LegendTable.
                // The "as" casts used elsewhere would give null instead.
                using (LegendTable table = (LegendTable)trans.GetObject(id, OpenMode.ForRead))
                {
                    // The style is reached through the table's StyleId. The record stores
                    // style.ObjectId, which is that same id once the cast succeeds.
                    TableStyle style = trans.GetObject(table.StyleId, OpenMode.ForRead) as TableStyle;
                    LayerTableRecord layer = trans.GetObject(table.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // The type name comes from the runtime type, so each row records the concrete
                    // table class.
                    C3DObjectStatic legendTableData = new C3DObjectStatic(id, table.Handle, table.GetType().ToString(), style.ObjectId, style.Handle,
                      style.Name, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false);
                    // Entries are added in the order the legend table ids were returned.
                    legendTableDataList.Add(legendTableData);
                }
            }


        }
        // The list is empty when the drawing holds no legend tables.
        return legendTableDataList;
    }
    /// <summary>
    /// Returns every surface elevation table style, sorted by name. The style objects were opened
    /// in a transaction that has already ended when the list is returned.
    /// </summary>
    public static List<TableStyle> GetLegendTableSurfaceElevationStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // ToList from System.Linq turns the style collection into a list in collection order. The
        // foreach below casts each item to ObjectId as it goes.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList();
        List<TableStyle> styleList = new List<TableStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                TableStyle style = trans.GetObject(id, OpenMode.ForRead) as TableStyle;
                // The opened style object itself goes into the list, not a copied record, so
                // callers read its properties directly.
                styleList.Add(style);
            }
            // A commit on this read-only transaction writes nothing. It ends the transaction, and
            // the sort below runs after that.
            trans.Commit();
        }
        // Sorting uses string.CompareTo, which is culture-sensitive and case-aware, and throws if
        // any name is null.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Only contour label groups in the current space are listed. Groups with no style are skipped.
    /// </summary>
    public static List<SurfaceContourLabelGroupStatic> GetSurfaceLabelContourGroup()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<SurfaceContourLabelGroupStatic> surfaceContourGroupData = new List<SurfaceContourLabelGroupStatic>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            // As in the entity scan above, only the current space is walked, so groups in other
            // layouts or inside block definitions are not seen.
            BlockTableRecord msRecord = trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId id in msRecord)
            {
                // Opening each object as a Civil entity lets the type test below pick out contour
                // label groups among all objects in the space.
                Autodesk.Civil.DatabaseServices.Entity acadEnt = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                // The "as" cast above yields null for non-Civil objects, and the type test is
                // false for null, so plain AutoCAD entities fall through silently.
                if (acadEnt is SurfaceContourLabelGroup)
                {
                    // The group is opened again by its own id. The using disposes this wrapper
                    // when each pass ends, including passes cut short by the continue below.
                    using (SurfaceContourLabelGroup group = trans.GetObject(acadEnt.ObjectId, OpenMode.ForRead) as SurfaceContourLabelGroup)
                    {
                        // A group without a style is skipped entirely. Its style-dependent fields
                        // below could not be filled.
                        if (group.StyleId == ObjectId.Null) { continue; }
                        // The layer record supplies the name, colour and on/frozen state copied
                        // into the entry.
                        LayerTableRecord layerRec = trans.GetObject(group.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // The minor and major label style ids are opened as LabelGroup. If either
                        // cast fails, the Handle and Name reads below throw.
                        LabelGroup labelMinor = trans.GetObject(group.MinorContourLabelStyleId, OpenMode.ForRead) as LabelGroup;
                        LabelGroup labelMajor = trans.GetObject(group.MajorContourLabelStyleId, OpenMode.ForRead) as LabelGroup;
                        // The group style's handle comes from the id itself (StyleId.Handle), so
                        // the group style is never opened. The minor and major entries take their
                        // ids from the group and their handle and name from the objects opened
                        // above.
                        SurfaceContourLabelGroupStatic groupData = new SurfaceContourLabelGroupStatic(group.ObjectId, group.Handle, group.StyleId, group.StyleId.Handle, group.StyleName, layerRec.ObjectId, layerRec.Handle, layerRec.Name, layerRec.Color, layerRec.IsOff, layerRec.IsFrozen, false,
                    group.MinorContourLabelStyleId, labelMinor.Handle, labelMinor.Name, group.MajorContourLabelStyleId, labelMajor.Handle, labelMajor.Name);
                        // Entries keep drawing order, and this list is not sorted.
                        surfaceContourGroupData.Add(groupData);
                    }
                }
            }
        }
        return surfaceContourGroupData;
    }
    /// <summary>
    /// Lists every Civil label in the current space together with its style and layer. Labels whose
    /// style cannot be read are left out.
    /// </summary>
    public static List<C3DObjectStatic> GetC3DObjectLabels()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<C3DObjectStatic> entityData = new List<C3DObjectStatic>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            BlockTableRecord msRecord = trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId id in msRecord)
            {
                // The Civil cast yields null for plain AutoCAD objects. The LabelBase test below
                // is false for null, so only Civil labels go further.
                Autodesk.Civil.DatabaseServices.Entity acadEnt = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                // LabelBase matches every label class derived from it, so this one test covers all
                // label kinds in the current space.
                if (acadEnt is LabelBase)
                {
                    // The label is reopened as LabelBase so its style properties can be read. The
                    // using disposes it when its pass ends.
                    using (LabelBase label = trans.GetObject(acadEnt.ObjectId, OpenMode.ForRead) as LabelBase)
                    {
                        // Reading StyleId can throw for some label types, so the property is
                        // probed first. Such labels are skipped rather than ending the whole scan.
                        try { ObjectId test = label.StyleId; } catch { continue; }
                        // Labels with a null style id are skipped, since the style lookup below
                        // needs a real object.
                        if (label.StyleId == ObjectId.Null) { continue; }
                        // The style is opened only to supply its handle. The style name in the
                        // record comes from label.StyleName.
                        LabelStyle style = trans.GetObject(label.StyleId, OpenMode.ForRead) as LabelStyle;
                        LayerTableRecord layerRec = trans.GetObject(label.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // GetType().ToString() gives the full namespace-qualified class name, so
                        // label kinds can be told apart within one mixed list.
                        C3DObjectStatic c3dData = new C3DObjectStatic(label.ObjectId, label.Handle, label.GetType().ToString(), label.StyleId, style.Handle, label.StyleName, layerRec.ObjectId, layerRec.Handle,
                    layerRec.Name, layerRec.Color, layerRec.IsOff, layerRec.IsFrozen, false);
                        entityData.Add(c3dData);
                    }
                }
            }
        }
        // Labels keep drawing order, and this list is not sorted.
        return entityData;
    }
    /// <summary>
    /// When hasProfiles is true, alignments whose data object reports no profiles are dropped. The
    /// result is sorted by name.
    /// </summary>
    public static List<AlignmentStatic> GetAlignments(bool hasProfiles = false)
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<AlignmentStatic> alignmentList = new List<AlignmentStatic>();
        // Alignment ids come from the Civil document, not from a current-space walk, so this list
        // does not depend on the tab in view.
        ObjectIdCollection ids = civilDoc.GetAlignmentIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                // Null ids are skipped, because opening one would throw.
                if (id == ObjectId.Null) { continue; }
                // Each alignment is opened for read and disposed when its pass ends.
                using (Alignment align = trans.GetObject(id, OpenMode.ForRead) as Alignment)
                {
                    // The style is opened only for its handle. The style name in the record comes
                    // from align.StyleName.
                    AlignmentStyle style = trans.GetObject(align.StyleId, OpenMode.ForRead) as AlignmentStyle;
                    LayerTableRecord layer = trans.GetObject(align.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // Besides the identity, style and layer fields, the record holds
                    // StartingStation and EndingStation exactly as the alignment reports them.
                    AlignmentStatic alignData = new AlignmentStatic(align.ObjectId, align.Handle, align.Name, align.StyleId, style.Handle, align.StyleName, layer.ObjectId, layer.Handle,
                    layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false, align.StartingStation, align.EndingStation);

                    // The filter runs after the entry is built, so styles and layers are still
                    // opened for every alignment, including those dropped.
                    if (hasProfiles)
                    {
                        // The continue sits inside the using block, so the alignment is still
                        // disposed before the next id.
                        if (alignData.Profiles.Count <= 0) { continue; }
                        // This line is reached only when the record reports at least one profile.
                        alignmentList.Add(alignData);
                    }
                    else
                    {
                        // With hasProfiles false, each opened alignment is added without any
                        // check.
                        alignmentList.Add(alignData);
                    }


                }
            }
            // The commit ends the read. The sort below works only on the records, which hold
            // copied values.
            trans.Commit();
        }
        // Names are compared as text, not as numbers: "Align 10" sorts before "Align 2" because
        // '1' comes before '2'. List.Sort is not stable, so alignments with equal names may come
        // out in any order.
        alignmentList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return alignmentList;
    }
    /// <summary>
    /// Returns all alignment styles sorted by name.
    /// </summary>
    public static List<AlignmentStyle> GetAlignmentStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // This follows the same pattern as the elevation table styles: the ids are listed in
        // collection order and then opened one by one.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.AlignmentStyles.ToList();
        List<AlignmentStyle> styleList = new List<AlignmentStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                AlignmentStyle style = trans.GetObject(id, OpenMode.ForRead) as AlignmentStyle;
                // The result of the "as" cast is added directly, so the list holds the database
                // objects themselves.
                styleList.Add(style);
            }
            trans.Commit();
        }
        // The sort runs after the commit, on the returned style objects, ordering them by Name as
        // text.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns all alignment label set styles sorted by name.
    /// </summary>
    public static List<AlignmentLabelSetStyle> GetAlignmentLabelSetStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // Only alignment label set styles are listed here, read from the label set style
        // collection in collection order.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.LabelSetStyles.AlignmentLabelSetStyles.ToList();
        List<AlignmentLabelSetStyle> styleList = new List<AlignmentLabelSetStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each id is opened for read and its style object is added as it is.
                AlignmentLabelSetStyle style = trans.GetObject(id, OpenMode.ForRead) as AlignmentLabelSetStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // The styles are sorted by name after the transaction has been committed.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Builds one entry per assembly, holding the link codes and point codes of every subassembly
    /// attached to it.
    /// </summary>
    public static List<AssemblyStatic> GetAssemblies()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<AssemblyStatic> assemblyList = new List<AssemblyStatic>();
        // The Civil document's assembly collection is enumerated for its ids. Null ids are skipped
        // below before anything is opened.
        AssemblyCollection ids = civilDoc.AssemblyCollection;
        // The subassembly collection is read once here and then enumerated again for each assembly
        // in the outer loop.
        SubassemblyCollection subIds = civilDoc.SubassemblyCollection;
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // The assembly stays open for the whole inner scan, because its ObjectId is
                // compared against each subassembly.
                using (Autodesk.Civil.DatabaseServices.Assembly asm = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Assembly)
                {
                    // New lists are made for each assembly, so codes never carry over from one
                    // assembly to the next. An assembly with no matching subassemblies gets two
                    // empty lists.
                    List<string> links = new List<string>();
                    List<string> points = new List<string>();
                    // The whole subassembly collection is scanned for each assembly. The cost
                    // grows as assemblies times subassemblies, and each subassembly is reopened on
                    // every pass.
                    foreach (ObjectId subId in subIds)
                    {
                        if (subId == ObjectId.Null) { continue; }
                        using (Autodesk.Civil.DatabaseServices.Subassembly sub = trans.GetObject(subId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Subassembly)
                        {
                            // Only subassemblies whose AssemblyId matches this assembly add codes.
                            // Repeated codes are kept, so a code shared by two links appears
                            // twice.
                            if (sub.AssemblyId == asm.ObjectId)
                            {
                                // Codes are appended in subassembly order, then link order, then
                                // code order. For example, subassembly A with link codes Top and
                                // Datum, followed by subassembly B with link code Top, gives the
                                // list Top, Datum, Top.
                                foreach (Autodesk.Civil.DatabaseServices.Link link in sub.Links) { foreach (string code in link.Codes) { links.Add(code); } }
                                // Point codes are gathered the same way into their own list, so
                                // link codes and point codes never mix.
                                foreach (Autodesk.Civil.DatabaseServices.Point shape in sub.Points) { foreach (string code in shape.Codes) { points.Add(code); } }
                            }
                        }
                    }
                    // The style, layer and code set are opened only after the subassembly scan.
                    // Only their handles, names and layer state go into the record.
                    Autodesk.Civil.DatabaseServices.Styles.AssemblyStyle style = trans.GetObject(asm.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.AssemblyStyle;
                    LayerTableRecord layer = trans.GetObject(asm.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // The code set style is opened so its handle can be taken. The record keeps
                    // the handle's text form.
                    Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle codeSet = trans.GetObject(asm.CodeSetStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;
                    // The code set is stored as its handle text, not as an ObjectId.
                    AssemblyStatic assemblyData = new AssemblyStatic(asm.ObjectId, asm.Handle, asm.Name, asm.StyleId, style.Handle, asm.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                    layer.IsFrozen, false, links, points, codeSet.Handle.ToString(), asm.Location);
                    // The record also takes the assembly's Location as read from the object.
                    assemblyList.Add(assemblyData);
                }
            }
            trans.Commit();
        }
        // Sorting happens after the transaction has ended and works on the records alone.
        assemblyList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return assemblyList;
    }
    /// <summary>
    /// Returns corridors sorted by name, each with its automatic-rebuild flag and code set handle.
    /// </summary>
    public static List<CorridorStatic> GetCorridors()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<CorridorStatic> corridorList = new List<CorridorStatic>();
        // The corridor collection is enumerated for its ObjectIds, in the same way as the assembly
        // collection.
        Autodesk.Civil.DatabaseServices.CorridorCollection ids = civilDoc.CorridorCollection;
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // Each corridor is opened for read and disposed by the using when its pass ends.
                using (Corridor corr = trans.GetObject(id, OpenMode.ForRead) as Corridor)
                {
                    Autodesk.Civil.DatabaseServices.Styles.CorridorStyle style = trans.GetObject(corr.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CorridorStyle;
                    LayerTableRecord layer = trans.GetObject(corr.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // As with assemblies, the code set is opened only for its handle, which is
                    // stored as text.
                    Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle codeSet = trans.GetObject(corr.CodeSetStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;
                    // RebuildAutomatic is copied as a plain flag, so the record shows the rebuild
                    // setting at read time and does not follow later changes.
                    CorridorStatic corrData = new CorridorStatic(corr.ObjectId, corr.Handle, corr.Name, corr.StyleId, style.Handle, corr.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                    layer.IsFrozen, false, corr.RebuildAutomatic, codeSet.Handle.ToString());
                    corridorList.Add(corrData);
                }
            }
            trans.Commit();
        }
        // Corridors are sorted by name once the transaction has been committed.
        corridorList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return corridorList;
    }
    /// <summary>
    /// Returns intersections sorted by name.
    /// </summary>
    public static List<IntersectionStatic> GetIntersections()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<IntersectionStatic> entityData = new List<IntersectionStatic>();
        // Intersection ids come from the Civil document. Null ids are skipped before opening.
        ObjectIdCollection ids = civilDoc.GetIntersectionIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // The variable named line holds an Intersection. The using disposes it when its
                // pass ends.
                using (Autodesk.Civil.DatabaseServices.Intersection line = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Intersection)
                {
                    // The intersection style is opened only so its handle can be stored.
                    Autodesk.Civil.DatabaseServices.Styles.IntersectionStyle style = trans.GetObject(line.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.IntersectionStyle;
                    LayerTableRecord layer = trans.GetObject(line.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // The record carries identity, style and layer fields only, with no values
                    // that are specific to intersections.
                    IntersectionStatic interData = new IntersectionStatic(line.ObjectId, line.Handle, line.Name, line.StyleId, style.Handle, line.StyleName, layer.ObjectId, layer.Handle,
                    layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false);
                    entityData.Add(interData);
                }
            }
            trans.Commit();
        }
        // Intersections are sorted by name, using the same text ordering as the other lists.
        entityData.Sort((x, y) => x.Name.CompareTo(y.Name));
        return entityData;
    }
    /// <summary>
    /// Lists the profiles of one alignment, sorted by name. The id must refer to an alignment,
    /// otherwise the cast gives null and GetProfileIds throws.
    /// </summary>
    public static List<ProfileStatic> GetProfilesForAlignment(ObjectId selectedAlignment)
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<ProfileStatic> profileList = new List<ProfileStatic>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            // The caller's id is opened as an Alignment. That one alignment stays open while all
            // its profiles are read.
            using (Alignment align = trans.GetObject(selectedAlignment, OpenMode.ForRead) as Alignment)
            {
                // GetProfileIds lists the alignment's profiles. Null ids are skipped before they
                // are opened.
                foreach (ObjectId id in align.GetProfileIds())
                {
                    if (id == ObjectId.Null) { continue; }
                    using (Profile profile = trans.GetObject(id, OpenMode.ForRead) as Profile)
                    {
                        // The value starts as ObjectId.Null, so both the normal read and the catch
                        // below leave a defined value.
                        ObjectId profileData = ObjectId.Null;

                        // Some profiles throw when DataSourceId is read. Those entries fall back
                        // to ObjectId.Null, so callers must treat Null as having no data source.
                        try { profileData = profile.DataSourceId; } catch { profileData = ObjectId.Null; }
                        // The profile style is opened only for its handle. The name comes from
                        // profile.StyleName.
                        ProfileStyle style = trans.GetObject(profile.StyleId, OpenMode.ForRead) as ProfileStyle;
                        LayerTableRecord layer = trans.GetObject(profile.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // Each record names its parent alignment by id and name and stores
                        // ProfileType, so profiles of different kinds stay distinguishable after
                        // sorting.
                        ProfileStatic profileStatic = new ProfileStatic(profile.ObjectId, profile.Handle, profile.Name, profile.StyleId, style.Handle, profile.StyleName, layer.ObjectId, layer.Handle,
                        layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, profile.ProfileType, profileData);
                        profileList.Add(profileStatic);
                    }
                }
            }
            // The commit ends the read. The records hold copied values and need no open objects
            // after this.
            trans.Commit();
        }
        // Profiles are sorted by their own name only. The alignment id kept in each record leads
        // back to the source alignment.
        profileList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return profileList;
    }
    /// <summary>
    /// Walks every alignment returned by GetAlignments, which opens and commits its own transaction
    /// first. The profiles are then sorted by name across all alignments.
    /// </summary>
    public static List<ProfileStatic> GetProfiles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        // GetAlignments runs with its default, so hasProfiles is false and every alignment with a
        // non-null id is returned. Each record's ObjectId is used to reopen the alignment below.
        List<AlignmentStatic> alignments = GetAlignments();
        List<ProfileStatic> profileList = new List<ProfileStatic>();

        // This second transaction starts only after GetAlignments has committed its own, so the
        // two never overlap.
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (AlignmentStatic alignData in alignments)
            {
                // Any record whose id is ObjectId.Null is skipped before it is opened.
                if (alignData.ObjectId == ObjectId.Null) { continue; }
                // The alignment is reopened by id because the records from GetAlignments hold
                // copied values, not open objects.
                using (Alignment align = trans.GetObject(alignData.ObjectId, OpenMode.ForRead) as Alignment)
                {
                    foreach (ObjectId id in align.GetProfileIds())
                    {
                        if (id == ObjectId.Null) { continue; }
                        using (Profile profile = trans.GetObject(id, OpenMode.ForRead) as Profile)
                        {
                            ObjectId profileData = ObjectId.Null;

                            // Same fallback as for a single alignment: an unreadable data source
                            // is recorded as ObjectId.Null.
                            try { profileData = profile.DataSourceId; } catch { profileData = ObjectId.Null; }
                            ProfileStyle style = trans.GetObject(profile.StyleId, OpenMode.ForRead) as ProfileStyle;
                            LayerTableRecord layer = trans.GetObject(profile.LayerId, OpenMode.ForRead) as LayerTableRecord;
                            // Each record is built the same way as in GetProfilesForAlignment, so
                            // both methods give records of the same shape.
                            ProfileStatic profileStatic = new ProfileStatic(profile.ObjectId, profile.Handle, profile.Name, profile.StyleId, style.Handle, profile.StyleName, layer.ObjectId, layer.Handle,
                            layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, profile.ProfileType, profileData);
                            profileList.Add(profileStatic);
                        }
                    }
                }
            }
            trans.Commit();
        }
        // Profiles are sorted across all alignments. Two alignments that each have a profile named
        // "Existing Ground" put both entries side by side, told apart by the alignment name in
        // each record.
        profileList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return profileList;
    }
    /// <summary>
    /// Returns all profile styles sorted by name.
    /// </summary>
    public static List<ProfileStyle> GetProfileStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The profile style ids are listed in collection order and then opened one by one inside
        // the transaction.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileStyles.ToList();
        List<ProfileStyle> styleList = new List<ProfileStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each opened profile style is added as the database object itself.
                ProfileStyle style = trans.GetObject(id, OpenMode.ForRead) as ProfileStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Profile styles are ordered by Name once the commit is done.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns all profile label set styles sorted by name.
    /// </summary>
    public static List<ProfileLabelSetStyle> GetProfileLabelSetStyleStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The profile label set styles come from the label set style collection, listed in
        // collection order.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.LabelSetStyles.ProfileLabelSetStyles.ToList();
        List<ProfileLabelSetStyle> styleList = new List<ProfileLabelSetStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each id is opened for read and its style object is kept as it is.
                ProfileLabelSetStyle style = trans.GetObject(id, OpenMode.ForRead) as ProfileLabelSetStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // The styles are sorted by name after the transaction has ended.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Lists profile views under every alignment with their elevation range. Automatic ranges are
    /// resolved by briefly switching modes, so the document is locked.
    /// </summary>
    public static List<ProfileViewStatic> GetProfileViews()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        List<ProfileViewStatic> profileViewList = new List<ProfileViewStatic>();
        ObjectIdCollection profileViewIds = new ObjectIdCollection();
        // Profile views are reached through alignments, so a view is listed once for each
        // alignment that reports it.
        ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();

        // The lock is needed because UpgradeOpen below opens the view for write. Without it, a
        // call from outside the command context would fail.
        Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = doc.LockDocument();
        // An exception that is not caught inside ends up here. The transaction is then disposed
        // without Commit, so its changes are undone, and the entries gathered so far are still
        // sorted and returned.
        try
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alignId in alignmentIds)
                {
                    if (alignId == ObjectId.Null) { continue; }
                    // The alignment is opened only to supply its view ids, and its id and name for
                    // each record.
                    using (Alignment align = trans.GetObject(alignId, OpenMode.ForRead) as Alignment)
                    {
                        foreach (ObjectId id in align.GetProfileViewIds())
                        {
                            // Each view is opened for read first. Write access is taken only in
                            // the automatic-range branch.
                            using (ProfileView profileView = trans.GetObject(id, OpenMode.ForRead) as ProfileView)
                            {
                                // The style is used twice: for its handle, and for the vertical
                                // exaggeration of its graph style.
                                Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle style = trans.GetObject(profileView.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle;
                                LayerTableRecord layer = trans.GetObject(profileView.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                // These are the stored values. For an automatic range they are
                                // replaced below by the values read after switching to
                                // user-specified.
                                double min = profileView.ElevationMin, max = profileView.ElevationMax;
                                // In automatic mode the stored min and max may not match the
                                // displayed range. Switching to user-specified exposes the range
                                // in effect, and the mode is then switched back.
                                if (profileView.ElevationRangeMode == ElevationRangeType.Automatic)
                                {
                                    // If the mode switch fails, the message is written and min and
                                    // max keep what they held at that moment, either the stored
                                    // values or the values read after the switch.
                                    try
                                    {
                                        // The view is opened for write only for the mode switch.
                                        // DowngradeOpen returns it to read so the rest of the loop
                                        // matches the other views.
                                        profileView.UpgradeOpen();
                                        // Once user-specified mode is set, ElevationMin and
                                        // ElevationMax report the range in effect, so they are
                                        // read between this line and the restore.
                                        profileView.ElevationRangeMode = ElevationRangeType.UserSpecified;
                                        min = profileView.ElevationMin;
                                        max = profileView.ElevationMax;
                                        // Automatic mode is restored while the view is still open
                                        // for write. By then min and max already hold the values
                                        // read in user-specified mode.
                                        profileView.ElevationRangeMode = ElevationRangeType.Automatic;
                                        profileView.DowngradeOpen();
                                    }
                                    catch (System.Exception ex) { ed.WriteMessage("\nError: " + ex.Message); }
                                }
                                // The record combines the identity, style and layer fields with
                                // the parent alignment, the view's Location and GeometricExtents,
                                // the style's vertical exaggeration and the resolved min and max.
                                ProfileViewStatic profileViewInfo = new ProfileViewStatic(profileView.ObjectId, profileView.Handle, profileView.Name, profileView.StyleId, style.Handle, profileView.StyleName, layer.ObjectId, layer.Handle,
                                layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, profileView.Location, profileView.GeometricExtents, style.GraphStyle.VerticalExaggeration, min, max);
                                profileViewList.Add(profileViewInfo);
                            }
                        }
                    }
                }
                // The commit keeps the mode round-trip. Because the mode was restored before the
                // commit, the net change to each view is none.
                trans.Commit();
            }
        }
        catch (System.Exception ex) { ed.WriteMessage("\nError extrating profile views: " + ex.Message); }
        // The lock is released after the catch, so it is freed on both the success and the error
        // path.
        docLock.Dispose();
        // The sort runs after the lock has been released, on records that hold copied values only.
        profileViewList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return profileViewList;

    }
    /// <summary>
    /// Returns all profile view styles sorted by name.
    /// </summary>
    public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle> GetProfileViewStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The profile view style ids are listed in collection order, and each is opened inside the
        // transaction.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileViewStyles.ToList();
        List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle> styleList = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each style is cast with "as" and added as the database object.
                Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle style = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Profile view styles are sorted by name after the commit.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns all profile view band set styles sorted by name.
    /// </summary>
    public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle> GetProfileViewBandSetStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The band set style ids are taken from the Civil document's style collection in
        // collection order.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileViewBandSetStyles.ToList();
        List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle> styleList = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each opened band set style is added to the list directly.
                Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle style = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Band set styles are ordered by Name once the transaction has ended.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns surfaces sorted by name. Volume surfaces are included unless includeVolumeSurface is
    /// false.
    /// </summary>
    public static List<SurfaceStatic> GetSurfaces(bool includeVolumeSurface = true)
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<SurfaceStatic> surfaceList = new List<SurfaceStatic>();
        // Surface ids come from the Civil document. Null ids are skipped before opening.
        ObjectIdCollection ids = civilDoc.GetSurfaceIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // Each surface is opened for read and disposed when its pass ends, including when
                // the volume test skips it.
                using (Surface surf = trans.GetObject(id, OpenMode.ForRead) as Surface)
                {
                    // The volume test runs after opening, so each surface is read before it is
                    // filtered.
                    if (surf.IsVolumeSurface && !includeVolumeSurface) { continue; }
                    // The surface style is opened only for its handle. The name comes from
                    // surf.StyleName.
                    Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle style = trans.GetObject(surf.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle;
                    LayerTableRecord layer = trans.GetObject(surf.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // AutoRebuild and IsVolumeSurface are copied as flags. With
                    // includeVolumeSurface true, the copied volume flag is how a volume surface
                    // can still be recognised in the list.
                    SurfaceStatic surfaceData = new SurfaceStatic(surf.ObjectId, surf.Handle, surf.Name, surf.StyleId, style.Handle, surf.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                    layer.IsFrozen, false, surf.AutoRebuild, surf.IsVolumeSurface);
                    surfaceList.Add(surfaceData);
                }
            }
            trans.Commit();
        }
        // For example, surfaces EG, FG and a volume surface VOL give EG, FG when
        // includeVolumeSurface is false, and EG, FG, VOL with the default true.
        surfaceList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return surfaceList;
    }
    /// <summary>
    /// Returns all surface styles sorted by name.
    /// </summary>
    public static List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle> GetSurfaceStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The surface style ids are listed in collection order and opened one by one.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.SurfaceStyles.ToList();
        List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle> styleList = new List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each surface style is added as the database object itself.
                Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle style = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Surface styles are sorted by name after the commit.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns every point with its coordinates, raw description, station and label style, sorted
    /// by name.
    /// </summary>
    public static List<CogoPointStatic> GetCogoPoints()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<CogoPointStatic> pointList = new List<CogoPointStatic>();
        // Point ids come from the Civil document, not from a current-space walk.
        ObjectIdCollection ids = civilDoc.GetCogoPointIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // Each point is opened for read and disposed at the end of its pass.
                using (CogoPoint point = trans.GetObject(id, OpenMode.ForRead) as CogoPoint)
                {
                    // Two styles are read for each point: the point style here and the point label
                    // style below.
                    Autodesk.Civil.DatabaseServices.Styles.PointStyle style = trans.GetObject(point.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PointStyle;
                    LayerTableRecord layer = trans.GetObject(point.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // The label style is reached through PointLabelStyleId and supplies the handle
                    // and name for the record.
                    Autodesk.Civil.DatabaseServices.Styles.LabelStyle labelStyle = trans.GetObject(point.PointLabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle;
                    // PointNumber and RawDescription are copied exactly as the point holds them.
                    CogoPointStatic pointData = new CogoPointStatic(point.ObjectId, point.Handle, point.Name, point.StyleId, style.Handle, point.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                    layer.IsFrozen, false, point.PointNumber, point.RawDescription, point.PointLabelStyleId, labelStyle.Handle, labelStyle.Name);
                    pointList.Add(pointData);
                }
            }
            trans.Commit();
        }
        // Points are sorted by name, not by number, and names compare as text: points named "10"
        // and "2" come out with "10" first.
        pointList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return pointList;
    }
    /// <summary>
    /// Point groups carry no layer, so the entry holds only identity, style and point numbers.
    /// </summary>
    public static List<CogoPointGroupStatic> GetCogoPointGroups()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<CogoPointGroupStatic> pointList = new List<CogoPointGroupStatic>();
        // The group ids come from the Civil document's point group collection.
        ObjectIdCollection ids = civilDoc.CogoPointGroups.GetPointGroupIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {

                // Ids here are not checked for Null, unlike the other collections in this class.
                using (Autodesk.Civil.DatabaseServices.PointGroup point = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PointGroup)
                {
                    // The point group style is opened only for its handle. The name comes from
                    // point.StyleName.
                    Autodesk.Civil.DatabaseServices.Styles.PointGroupStyle style = trans.GetObject(point.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PointGroupStyle;

                    // The group's point label style supplies a handle and a name, as it does for
                    // single points.
                    Autodesk.Civil.DatabaseServices.Styles.LabelStyle labelStyle = trans.GetObject(point.PointLabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle;
                    // The record has no layer fields. It holds the identity, the style and the
                    // label style fields only.
                    CogoPointGroupStatic pointData = new CogoPointGroupStatic(point.ObjectId, point.Handle, point.Name, point.StyleId, style.Handle, point.StyleName, false, point.PointLabelStyleId, labelStyle.Handle, labelStyle.Name);
                    pointList.Add(pointData);
                }
            }
            trans.Commit();
        }
        // Point groups are sorted by name after the commit.
        pointList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return pointList;
    }

    /// <summary>
    /// Returns point tables in drawing order. The list is not sorted, and the transaction is left
    /// uncommitted as it is read-only.
    /// </summary>
    public static List<CogoPointTableStatic> GetCogoPointTables()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Autodesk.Civil.ApplicationServices.CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

        Database db = doc.Database;
        List<CogoPointTableStatic> pointTableDataList = new List<CogoPointTableStatic>();
        // Point table ids come from the Civil document and are opened one at a time below.
        ObjectIdCollection tableIDs = civilDoc.GetPointTableIds();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {

            foreach (ObjectId id in tableIDs)
            {
                // An exception from the direct cast leaves the method at once, and the transaction
                // is disposed on the way out.
                using (PointTable table = (PointTable)trans.GetObject(id, OpenMode.ForRead))
                {
                    // The style is opened, and its own ObjectId, handle and name are stored, as
                    // for legend tables.
                    Autodesk.Civil.DatabaseServices.Styles.TableStyle style = trans.GetObject(table.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.TableStyle;
                    LayerTableRecord layer = trans.GetObject(table.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // The runtime type name records the concrete table class. The id stored is the
                    // loop id taken from the Civil document's list.
                    CogoPointTableStatic pointTableData = new CogoPointTableStatic(id, table.Handle, table.GetType().ToString(), style.ObjectId, style.Handle,
                      style.Name, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false);
                    pointTableDataList.Add(pointTableData);
                }
            }


        }
        // Tables keep the order of the id list.
        return pointTableDataList;
    }
    /// <summary>
    /// Returns all corridor styles sorted by name.
    /// </summary>
    public static List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle> GetCorridorStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The corridor style ids are listed in collection order and opened one by one inside the
        // transaction.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.CorridorStyles.ToList();
        List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle> styleList = new List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each corridor style is cast with "as" and added directly.
                Autodesk.Civil.DatabaseServices.Styles.CorridorStyle style = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CorridorStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Corridor styles are sorted by name after the commit.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }
    /// <summary>
    /// Returns all code set styles sorted by name.
    /// </summary>
    public static List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle> GetCodeSetStyles()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        Database db = doc.Database;
        System.Collections.IList idCollection = new System.Collections.ArrayList();
        // The code set style ids are read from the Civil document's style collection in collection
        // order.
        idCollection = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.CodeSetStyles.ToList();
        List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle> styleList = new List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle>();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in idCollection)
            {
                // Each opened code set style is added as the database object itself.
                Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle style = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;
                styleList.Add(style);
            }
            trans.Commit();
        }
        // Code set styles are ordered by Name once the transaction has ended.
        styleList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return styleList;
    }

    /// <summary>
    /// Walks every pipe network and records each pipe with its network id and name, sorted by pipe
    /// name across all networks.
    /// </summary>
    public static List<PipeStatic> GetPipes()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<PipeStatic> pipeList = new List<PipeStatic>();
        // Pipes are reached through their networks, so only pipes that belong to a network are
        // listed.
        ObjectIdCollection networkIds = civilDoc.GetPipeNetworkIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId netId in networkIds)
            {
                // Network ids are not null-checked. A null cast result makes GetPipeIds throw.
                Autodesk.Civil.DatabaseServices.Network network = trans.GetObject(netId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                // The network is not in a using block. It stays open until the transaction ends,
                // while its pipe ids are walked.
                foreach (ObjectId id in network.GetPipeIds())
                {
                    if (id == ObjectId.Null) { continue; }
                    // Each pipe is opened for read and disposed at the end of its pass.
                    using (Autodesk.Civil.DatabaseServices.Pipe pipe = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe)
                    {
                        // The pipe style is opened only for its handle. The name comes from
                        // pipe.StyleName.
                        Autodesk.Civil.DatabaseServices.Styles.PipeStyle style = trans.GetObject(pipe.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PipeStyle;
                        LayerTableRecord layer = trans.GetObject(pipe.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // The network's id and name are copied into each pipe record, so the
                        // source network is kept after sorting.
                        PipeStatic pipeData = new PipeStatic(pipe.ObjectId, pipe.Handle, pipe.Name, pipe.StyleId, style.Handle, pipe.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                        layer.IsFrozen, false, network.ObjectId, network.Name);
                        pipeList.Add(pipeData);
                    }
                }
            }
            trans.Commit();
        }
        // Pipes are sorted by name across networks. Two pipes with the same name in different
        // networks sit together and are told apart by the network name.
        pipeList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return pipeList;
    }
    /// <summary>
    /// Walks every pipe network and records each structure with its network, sorted by structure
    /// name across all networks.
    /// </summary>
    public static List<StructureStatic> GetStructures()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<StructureStatic> structList = new List<StructureStatic>();
        // Structures are reached through the same network id list as pipes, so only structures in
        // a network appear.
        ObjectIdCollection networkIds = civilDoc.GetPipeNetworkIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId netId in networkIds)
            {
                Autodesk.Civil.DatabaseServices.Network network = trans.GetObject(netId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                // As with pipes, the network object stays open for the rest of the transaction
                // while its structure ids are walked.
                foreach (ObjectId id in network.GetStructureIds())
                {
                    if (id == ObjectId.Null) { continue; }
                    // Each structure is opened for read and disposed at the end of its pass.
                    using (Autodesk.Civil.DatabaseServices.Structure structure = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure)
                    {
                        // The structure style is opened only for its handle. The name comes from
                        // structure.StyleName.
                        Autodesk.Civil.DatabaseServices.Styles.StructureStyle style = trans.GetObject(structure.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.StructureStyle;
                        LayerTableRecord layer = trans.GetObject(structure.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // Each record keeps the network's id and name beside the structure's own
                        // fields.
                        StructureStatic structData = new StructureStatic(structure.ObjectId, structure.Handle, structure.Name, structure.StyleId, style.Handle, structure.StyleName, layer.ObjectId, layer.Handle, layer.Name,
                        layer.Color, layer.IsOff, layer.IsFrozen, false, network.ObjectId, network.Name);
                        structList.Add(structData);
                    }
                }
            }
            trans.Commit();
        }
        // Structures are sorted by name after the commit, with equal names from different networks
        // side by side.
        structList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return structList;
    }
    /// <summary>
    /// Walks alignments, then sample line groups, then sample lines. Each entry records its
    /// alignment and group. The list is sorted by line name, so lines with equal names from
    /// different groups sit together.
    /// </summary>
    public static List<SampleLineStatic> GetSampleLines()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        List<SampleLineStatic> sampleLineList = new List<SampleLineStatic>();
        ObjectIdCollection sampleLineIds = new ObjectIdCollection();
        // Sample lines are reached through alignments and their sample line groups.
        ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId alignId in alignmentIds)
            {
                if (alignId == ObjectId.Null) { continue; }
                // The alignment stays open through both inner loops, because its id and name go
                // into each record.
                using (Alignment align = trans.GetObject(alignId, OpenMode.ForRead) as Alignment)
                {
                    // Each alignment lists its sample line groups. Null ids are skipped.
                    foreach (ObjectId sampleLineGroupId in align.GetSampleLineGroupIds())
                    {
                        if (sampleLineGroupId == ObjectId.Null) { continue; }
                        // The group stays open while its lines are read, because its id and name
                        // go into each record.
                        using (Autodesk.Civil.DatabaseServices.SampleLineGroup sampleLineGroup = trans.GetObject(sampleLineGroupId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLineGroup)
                        {
                            // GetSampleLineIds gives the lines of this group. Null ids are skipped
                            // before opening.
                            foreach (ObjectId id in sampleLineGroup.GetSampleLineIds())
                            {
                                if (id == ObjectId.Null) { continue; }
                                using (Autodesk.Civil.DatabaseServices.SampleLine line = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLine)
                                {
                                    // The sample line style is opened only for its handle. The
                                    // name comes from line.StyleName.
                                    Autodesk.Civil.DatabaseServices.Styles.SampleLineStyle style = trans.GetObject(line.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SampleLineStyle;
                                    LayerTableRecord layer = trans.GetObject(line.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                    // Each record names both its alignment and its sample line
                                    // group, which tells apart lines with equal names.
                                    SampleLineStatic sampleLineData = new SampleLineStatic(line.ObjectId, line.Handle, line.Name, line.StyleId, style.Handle, line.StyleName, layer.ObjectId, layer.Handle, layer.Name,
                                    layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, sampleLineGroup.ObjectId, sampleLineGroup.Name);
                                    sampleLineList.Add(sampleLineData);
                                }
                            }
                        }
                    }
                }
            }
            trans.Commit();
        }
        // The sort runs on the records after the commit, so no objects need to be open.
        sampleLineList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return sampleLineList;
    }
    /// <summary>
    /// Walks alignments, sample line groups and section view groups, recording each section view
    /// with its alignment and sample line id, sorted by name.
    /// </summary>
    public static List<SectionViewStatic> GetSectionViews()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        List<SectionViewStatic> sampleLineList = new List<SectionViewStatic>();
        ObjectIdCollection sampleLineIds = new ObjectIdCollection();
        // Section views are reached through alignments, then sample line groups, then section view
        // groups.
        ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId alignId in alignmentIds)
            {
                if (alignId == ObjectId.Null) { continue; }
                using (Alignment align = trans.GetObject(alignId, OpenMode.ForRead) as Alignment)
                {
                    // Each alignment lists its sample line groups. Null ids are skipped before
                    // opening.
                    foreach (ObjectId sampleLineGroupId in align.GetSampleLineGroupIds())
                    {
                        if (sampleLineGroupId == ObjectId.Null) { continue; }
                        using (Autodesk.Civil.DatabaseServices.SampleLineGroup sampleLineGroup = trans.GetObject(sampleLineGroupId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLineGroup)
                        {
                            // SectionViewGroups is walked through its enumerator directly. Each
                            // group yields the ids of its section views.
                            System.Collections.Generic.IEnumerator<SectionViewGroup> iteratorSectionView = sampleLineGroup.SectionViewGroups.GetEnumerator();
                            // Each MoveNext advances to the next section view group of this sample
                            // line group. The loop ends when none remain.
                            while (iteratorSectionView.MoveNext())
                            {
                                // Null section view ids are skipped before opening.
                                foreach (ObjectId id in iteratorSectionView.Current.GetSectionViewIds())
                                {
                                    if (id == ObjectId.Null) { continue; }
                                    // The variable named line holds a SectionView. The using
                                    // disposes it when its pass ends.
                                    using (Autodesk.Civil.DatabaseServices.SectionView line = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SectionView)
                                    {
                                        // The section view style is opened only for its handle.
                                        // The name comes from line.StyleName.
                                        Autodesk.Civil.DatabaseServices.Styles.SectionViewStyle style = trans.GetObject(line.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SectionViewStyle;
                                        LayerTableRecord layer = trans.GetObject(line.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                        // The record keeps the alignment id and name and the
                                        // view's SampleLineId. The sample line group is not
                                        // stored.
                                        SectionViewStatic sampleLineData = new SectionViewStatic(line.ObjectId, line.Handle, line.Name, line.StyleId, style.Handle, line.StyleName, layer.ObjectId, layer.Handle, layer.Name,
                                        layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, line.SampleLineId);
                                        sampleLineList.Add(sampleLineData);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            trans.Commit();
        }
        // Section views are sorted by name after the commit.
        sampleLineList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return sampleLineList;
    }
    /// <summary>
    /// Walks alignments, sample line groups and sample lines down to their sections, keeping only
    /// some source types. The result is sorted by section name.
    /// </summary>
    public static List<SectionStatic> GetSections()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        List<SectionStatic> sectionList = new List<SectionStatic>();
        ObjectIdCollection sampleLineIds = new ObjectIdCollection();
        ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();

        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId alignId in alignmentIds)
            {
                if (alignId == ObjectId.Null) { continue; }
                using (Alignment align = trans.GetObject(alignId, OpenMode.ForRead) as Alignment)
                {
                    // The walk goes from alignment to sample line group to sample line to section,
                    // skipping null ids at each level.
                    foreach (ObjectId sampleLineGroupId in align.GetSampleLineGroupIds())
                    {
                        if (sampleLineGroupId == ObjectId.Null) { continue; }
                        using (Autodesk.Civil.DatabaseServices.SampleLineGroup sampleLineGroup = trans.GetObject(sampleLineGroupId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLineGroup)
                        {
                            // Each sample line of the group is opened so its section ids, and its
                            // id and name, can be read.
                            foreach (ObjectId sampleLinedId in sampleLineGroup.GetSampleLineIds())
                            {
                                if (sampleLinedId == ObjectId.Null) { continue; }
                                using (Autodesk.Civil.DatabaseServices.SampleLine sampleLine = trans.GetObject(sampleLinedId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SampleLine)
                                {
                                    // GetSectionIds gives the sections cut at this sample line.
                                    foreach (ObjectId id in sampleLine.GetSectionIds())
                                    {
                                        if (id == ObjectId.Null) { continue; }
                                        // Each section is opened for read. Its source type decides
                                        // below whether it is listed.
                                        using (Autodesk.Civil.DatabaseServices.Section section = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Section)
                                        {
                                            // Only sections with source type Both, Undefined or
                                            // Surface are listed. All other source types are
                                            // dropped.
                                            if (section.SourceType == SectionSourceType.Both || section.SourceType == SectionSourceType.Undefined || section.SourceType == SectionSourceType.Surface)
                                            {
                                                // The section style is opened only for its handle.
                                                // The name comes from section.StyleName.
                                                Autodesk.Civil.DatabaseServices.Styles.SectionStyle style = trans.GetObject(section.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SectionStyle;
                                                LayerTableRecord layer = trans.GetObject(section.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                                // The record names its alignment and its sample
                                                // line, both by id and by name.
                                                SectionStatic sectionData = new SectionStatic(section.ObjectId, section.Handle, section.Name, section.StyleId, style.Handle, section.StyleName, layer.ObjectId,
                                                layer.Handle, layer.Name, layer.Color, layer.IsOff, layer.IsFrozen, false, align.ObjectId, align.Name, sampleLine.ObjectId, sampleLine.Name);
                                                sectionList.Add(sectionData);


                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            trans.Commit();
        }
        // Sections are sorted by name after the commit.
        sectionList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return sectionList;
    }
    /// <summary>
    /// Collects siteless feature lines first, then, if getSiteFeatureslines is true, the feature
    /// lines in every site. The combined list is sorted by name.
    /// </summary>
    public static List<FeatureLineStatic> GetFeatureLines(bool getSiteFeatureslines = true)
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<FeatureLineStatic> entityData = new List<FeatureLineStatic>();
        // Siteless feature lines come first, from the Civil document's own list.
        ObjectIdCollection ids = civilDoc.GetSitelessFeatureLineIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                if (id == ObjectId.Null) { continue; }
                // Each siteless feature line is opened for read and disposed when its pass ends.
                using (Autodesk.Civil.DatabaseServices.FeatureLine line = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine)
                {
                    // Corridor feature lines are skipped in this siteless pass. The site pass
                    // below has no such test.
                    if (line is AutoCorridorFeatureLine) { continue; }
                    Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle style = trans.GetObject(line.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle;
                    LayerTableRecord layer = trans.GetObject(line.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // Siteless entries carry a null site id and a null site name, which callers
                    // must allow for.
                    FeatureLineStatic lineData = new FeatureLineStatic(line.ObjectId, line.Handle, line.Name, line.StyleId, style.Handle, line.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                    layer.IsFrozen, false, ObjectId.Null, null);
                    entityData.Add(lineData);
                }
            }
            // With the flag false, the result holds siteless feature lines only.
            if (getSiteFeatureslines)
            {
                // Site ids are fetched inside the running transaction, after the siteless pass has
                // finished.
                foreach (ObjectId siteId in civilDoc.GetSiteIds())
                {
                    if (siteId == ObjectId.Null) { continue; }
                    // Each site stays open while its feature lines are read, because its id and
                    // name go into each record.
                    using (Autodesk.Civil.DatabaseServices.Site site = trans.GetObject(siteId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Site)
                    {
                        // GetFeatureLineIds gives the feature lines that belong to this site. Null
                        // ids are skipped.
                        foreach (ObjectId id in site.GetFeatureLineIds())
                        {
                            if (id == ObjectId.Null) { continue; }
                            // Each site feature line is opened for read and disposed at the end of
                            // its pass.
                            using (Autodesk.Civil.DatabaseServices.FeatureLine line = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine)
                            {
                                Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle style = trans.GetObject(line.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle;
                                LayerTableRecord layer = trans.GetObject(line.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                // Site entries carry the site's id and name, where siteless
                                // entries carry ObjectId.Null and null.
                                FeatureLineStatic lineData = new FeatureLineStatic(line.ObjectId, line.Handle, line.Name, line.StyleId, style.Handle, line.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                                layer.IsFrozen, false, site.ObjectId, site.Name);
                                entityData.Add(lineData);
                            }
                        }
                    }
                }
            }

            // One commit covers both passes.
            trans.Commit();
        }
        // The sort merges both passes. A siteless line named "FL 1" and a site line named "FL 1"
        // end up side by side, told apart by their site fields.
        entityData.Sort((x, y) => x.Name.CompareTo(y.Name));
        return entityData;
    }

    /// <summary>
    /// Walks every site and records each parcel with its site, sorted by parcel name across sites.
    /// </summary>
    public static List<ParcelStatic> GetParcels()
    {
        Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        Database db = doc.Database;
        List<ParcelStatic> parcelList = new List<ParcelStatic>();
        // Parcels are reached only through sites, so each parcel record names the site that holds
        // it.
        ObjectIdCollection siteIds = civilDoc.GetSiteIds();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId siteId in siteIds)
            {
                if (siteId == ObjectId.Null) { continue; }
                // Each site stays open while its parcels are read.
                using (Autodesk.Civil.DatabaseServices.Site site = trans.GetObject(siteId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Site)
                {
                    // GetParcelIds gives this site's parcels. Null ids are skipped before opening.
                    foreach (ObjectId id in site.GetParcelIds())
                    {
                        if (id == ObjectId.Null) { continue; }
                        // Each parcel is opened for read and disposed at the end of its pass.
                        using (Autodesk.Civil.DatabaseServices.Parcel parcel = trans.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Parcel)
                        {
                            // The parcel style is opened only for its handle. The name comes from
                            // parcel.StyleName.
                            Autodesk.Civil.DatabaseServices.Styles.ParcelStyle style = trans.GetObject(parcel.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ParcelStyle;
                            LayerTableRecord layer = trans.GetObject(parcel.LayerId, OpenMode.ForRead) as LayerTableRecord;
                            // The record copies the site's id and name beside the parcel's own
                            // fields.
                            ParcelStatic parcelData = new ParcelStatic(parcel.ObjectId, parcel.Handle, parcel.Name, parcel.StyleId, style.Handle, parcel.StyleName, layer.ObjectId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                            layer.IsFrozen, false, site.ObjectId, site.Name);
                            parcelList.Add(parcelData);
                        }
                    }
                }
            }
            trans.Commit();
        }
        // Parcels are sorted by name across sites after the commit, so parcels with equal names in
        // different sites sit together.
        parcelList.Sort((x, y) => x.Name.CompareTo(y.Name));
        return parcelList;
    }
}
