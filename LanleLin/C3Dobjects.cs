/*
 * Reads the active Civil 3D drawing and turns its Civil objects, plain AutoCAD entities and style
 * collections into lists that callers can show, filter or match against. Most methods share one
 * pattern: take the active document and its Civil counterpart, gather ObjectIds from a Civil
 * collection or from the current space, open every object with its style and layer for read inside
 * one transaction, copy ids, handles, names and layer state into a snapshot object, then sort the
 * list by Name. The style getters return the opened style objects themselves instead of snapshots.
 * The methods share no fields; GetProfiles is the one that calls another method here,
 * GetAlignments, before opening its own transaction, and GetProfileViews is the one that locks the
 * document and briefly writes to objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using LanleLin;
using Autodesk.AutoCAD.Colors;

namespace LanleLin
{
    /// <summary>
    /// Holds only static methods and no state, so every call starts from whatever drawing is active
    /// at that moment, and two calls made with different drawings active give lists from two
    /// different databases. Snapshot lists copy plain values out of the drawing, while the style
    /// lists hold database objects whose transaction has already ended when the caller receives
    /// them, so any later read of those objects happens outside the transaction that opened them.
    /// </summary>
    public class C3Dobjects
    {
        /// <summary>
        /// Lists every entity in the current space (model or the active layout) that is not a Civil
        /// object, with its layer name, colour and on/off and frozen state. The list is not sorted
        /// and the transaction is ended without a commit, as nothing is changed.
        /// </summary>
        public static List<ACADobjectStatic> GetNonC3DObjects()
        {

            // MdiActiveDocument is the drawing that currently has focus; when no drawing is open
            // it is null and the Database read that follows throws, so every method here needs an
            // open drawing.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Every open below goes through this database's transaction manager, so the ids walked
            // must belong to this same drawing.
            Database db = doc.Database;

            // Starts empty and is returned empty when the current space holds nothing but Civil
            // objects, cogo points and corridor feature lines.
            List<ACADobjectStatic> nonC3Dobjects = new List<ACADobjectStatic>();

            // Every object opened inside belongs to this transaction and is closed when the using
            // block ends, so none of them is kept past the method; only plain values such as ids,
            // handles, names and flags reach the snapshot objects.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                // CurrentSpaceId is model space while the model tab is active and the layout's
                // paper space block otherwise, so entities on other layouts or inside block
                // definitions are never visited; opening the record for read is enough to
                // enumerate the ids of the entities it owns.
                BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;


                // Each id is opened twice in the body, once for the Civil type test and once as an
                // AutoCAD entity; both opens go through the same transaction and neither asks for
                // write access.
                foreach (ObjectId entId in btr)
                {


                    // Civil objects are reported by the other methods, so anything that is a Civil
                    // entity is left out of this plain-drawing list.
                    if (tr.GetObject(entId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Entity CivilEntity)
                    {
                        continue;
                    }


                    // Get the entity
                    Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    // The as-cast gives null for an object that is not an AutoCAD entity, and such
                    // ids are passed over instead of stopping the loop.
                    if (ent == null)
                        continue;

                    // Cogo points and corridor feature lines are dropped as well, so they are
                    // never listed twice.
                    if (ent is CogoPoint)
                        continue;

                    if (ent is AutoCorridorFeatureLine)
                        continue;


                    // Get the layer
                    LayerTableRecord layer = tr.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;

                    // The layer's colour and its on/off and frozen flags are recorded, not the
                    // entity's own colour, so an entity with a colour of its own still shows its
                    // layer's values here; entries keep the order in which the block table record
                    // yields the ids.
                    nonC3Dobjects.Add(new ACADobjectStatic(ent.ObjectId, ent.Handle,
                                                       ent.LayerId, layer.Handle, layer.Name, layer.Color, layer.IsOff,
                                                       layer.IsFrozen));


                }

            }
            return nonC3Dobjects;
        }


        /// <summary>
        /// Lists every legend table in the drawing with its table style and layer. The cast below
        /// throws if an id is not a LegendTable. The result is returned in collection order, not
        /// sorted.
        /// </summary>
        public static List<C3DObjectStatic> GetC3DLegendTables()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The Civil document belongs to the same active drawing and is the source of the
            // legend table ids; it is read once, before the transaction starts.
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<C3DObjectStatic> c3Dobjects = new List<C3DObjectStatic>();

            // The id collection is taken before the transaction opens, and an empty collection
            // simply gives an empty list.
            ObjectIdCollection objIdCol = civdoc.GetLegendTableIds();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId objId in objIdCol)
                {
                    // The using block disposes the table wrapper when each iteration ends, and the
                    // style and layer opened inside it are read before that happens, while the
                    // table is still open.
                    using (LegendTable lt = (LegendTable)tr.GetObject(objId, OpenMode.ForRead))
                    {


                        // The table's StyleId is opened as a Civil TableStyle and the snapshot
                        // takes its id, handle and name from that object, so if this as-cast gave
                        // null the constructor call below would throw NullReferenceException and
                        // end the method.
                        Autodesk.Civil.DatabaseServices.Styles.TableStyle ts = tr.GetObject(lt.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.TableStyle;
                        // LayerId points to a layer table record whose name, colour, on/off and
                        // frozen state are copied; most snapshot methods below repeat this same
                        // layer lookup.
                        LayerTableRecord lr = tr.GetObject(lt.LayerId, OpenMode.ForRead) as LayerTableRecord;


                        // GetType().ToString() stores the full runtime type name, so a subclass of
                        // LegendTable reports its own name rather than the base type; the trailing
                        // false is passed as a constant, as in most snapshots built in this class.
                        C3DObjectStatic c3DObject = new C3DObjectStatic(objId, lt.Handle, lt.GetType().ToString(),
                                                                ts.ObjectId, ts.Handle, ts.Name,
                                                                lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff,
                                                                lr.IsFrozen, false);
                        c3Dobjects.Add(c3DObject);
                    }
                }

            }
            // The list is handed back in the order GetLegendTableIds produced the ids, and the
            // transaction ends without a commit when the using block above closes.
            return c3Dobjects;
        }

        /// <summary>
        /// Returns the surface elevation table styles, sorted by name with ordinal-culture string
        /// comparison through CompareTo.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.TableStyle> GetLegendTableSurfaceElevationStyles()
        {

            // Only the database is needed from the document here, because the style ids come
            // straight from the Civil document's style collections.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // LINQ ToList copies the surface elevation table style collection into a list, and the
            // foreach below treats each element as an ObjectId; an element of any other type would
            // throw InvalidCastException there.
            styleList = CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.TableStyle> til = new List<Autodesk.Civil.DatabaseServices.Styles.TableStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    // The parenthesised cast binds before the as operator, so a non-matching
                    // object throws InvalidCastException at the cast and the trailing as can never
                    // produce null; every item added is therefore a real TableStyle.
                    var tsItem = (Autodesk.Civil.DatabaseServices.Styles.TableStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.TableStyle;

                    // The opened style object itself is stored, not a copy of its values, so the
                    // returned list holds database objects that were opened under this
                    // transaction.
                    til.Add(tsItem);
                }

                // Committing a read-only transaction ends it normally and leaves the drawing as it
                // was; it is also the end of the transaction that the listed styles were opened
                // under.
                tr.Commit();

            }

            // String.CompareTo compares by the current culture, not ordinally: under an English
            // culture the names "a" and "B" sort as "a" then "B", while an ordinal compare would
            // put "B" first. List.Sort is not stable, so styles with equal names may come out in
            // either order, and a null Name would throw NullReferenceException here.
            til.Sort((x, y) => x.Name.CompareTo(y.Name));
            return til;

        }


        /// <summary>
        /// Lists surface contour label groups in the current space with their minor and major
        /// contour label styles. Groups with a null StyleId are skipped.
        /// </summary>
        public static List<SurfaceContourLabelGroupStatic> GetSurfaceLabelContourGroup()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<SurfaceContourLabelGroupStatic> surfCngList = new List<SurfaceContourLabelGroupStatic>();

            // One transaction covers the scan and every style and layer lookup; it is never
            // committed, and leaving the using block rolls it back, which discards nothing because
            // every open here is for read.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Only the current space is scanned, so contour label groups placed on another
                // layout are not reported by this method.
                BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId entId in btr)
                {

                    // The as-cast gives null for plain AutoCAD entities, and the is-test below is
                    // then false, so they fall through.
                    Autodesk.Civil.DatabaseServices.Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;

                    // The pattern test is false both for null and for Civil entities of other
                    // kinds, so only contour label groups enter the block.
                    if (ent is SurfaceContourLabelGroup)
                    {
                        // The group is opened a second time through ent.ObjectId, now typed as
                        // SurfaceContourLabelGroup, which is the type that exposes the minor and
                        // major contour label style ids used below.
                        using (SurfaceContourLabelGroup surfCng = (tr.GetObject(ent.ObjectId, OpenMode.ForRead)
                                                                      as SurfaceContourLabelGroup))
                        {

                            // A continue inside the using block leaves it first, so the group
                            // wrapper is disposed before the loop moves on to the next id.
                            if (surfCng.StyleId == ObjectId.Null)
                                continue;


                            LayerTableRecord lr = tr.GetObject(surfCng.LayerId, OpenMode.ForRead) as LayerTableRecord;

                            // Only StyleId was tested for null; the minor and major style ids are
                            // opened as they are and their handle and name are read for the
                            // snapshot, so each group reaching this point needs both styles set.
                            Autodesk.Civil.DatabaseServices.Styles.LabelStyle mnrStyle = tr.GetObject(surfCng.MinorContourLabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle;
                            Autodesk.Civil.DatabaseServices.Styles.LabelStyle mjrStyle = tr.GetObject(surfCng.MajorContourLabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle;

                            // The style handle passed here is the handle of the group's style,
                            // taken from its StyleId.
                            SurfaceContourLabelGroupStatic surfCngStatic = new SurfaceContourLabelGroupStatic(surfCng.ObjectId, surfCng.Handle,
                                                            surfCng.StyleId, surfCng.StyleId.Handle, surfCng.StyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                            surfCng.MinorContourLabelStyleId, mnrStyle.Handle, mnrStyle.Name,
                                                            surfCng.MajorContourLabelStyleId, mjrStyle.Handle, mjrStyle.Name);
                            // Groups are added in the order the current space yields them, and
                            // this list is not sorted before it is returned, unlike the
                            // name-sorted lists further down.
                            surfCngList.Add(surfCngStatic);

                        } // end of SurfaceContourLabelGroup class


                    } // end of object instance (SurfaceContourLabelGroup)
                }


            } // end of transaction loop

            return surfCngList;

        }

        /// <summary>
        /// Lists every Civil label in the current space with its label style and layer.
        /// </summary>
        public static List<C3DObjectStatic> GetC3DObjectLabels()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<C3DObjectStatic> c3Dobjects = new List<C3DObjectStatic>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {



                // As with the contour groups, only entities in the current space are visited, so
                // labels on another layout are left out of the list.
                BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId entId in btr)
                {

                    // Plain AutoCAD entities come back as null from this as-cast and then fail the
                    // LabelBase test below, so no separate null check is needed.
                    Autodesk.Civil.DatabaseServices.Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;

                    // LabelBase is the common base of the label kinds, so one test admits all of
                    // them; the runtime type name stored in the snapshot is what tells them apart
                    // afterwards.
                    if (ent is LabelBase)
                    {
                        using (LabelBase lab = (tr.GetObject(ent.ObjectId, OpenMode.ForRead) as LabelBase))
                        {

                            // Reading StyleId can throw for some label kinds; such labels are
                            // skipped instead of failing the whole scan.
                            try
                            {
                                // The value read here is discarded; the read only probes whether
                                // StyleId can be reached for this label before anything depends on
                                // it.
                                ObjectId tmpTestStyleId = lab.StyleId;
                            }
                            catch
                            {
                                continue;
                            }


                            // Labels with no style assigned are also skipped, so every returned
                            // entry has a real label style to open.
                            if (lab.StyleId == ObjectId.Null)
                                continue;




                            // The label style is opened only to get its handle; the name stored in
                            // the snapshot comes from lab.StyleName instead of ls.Name.
                            Autodesk.Civil.DatabaseServices.Styles.LabelStyle ls = tr.GetObject(lab.StyleId, OpenMode.ForRead)
                                                                  as Autodesk.Civil.DatabaseServices.Styles.LabelStyle;

                            LayerTableRecord lr = tr.GetObject(lab.LayerId, OpenMode.ForRead) as LayerTableRecord;

                            // The stored style id is the label's own StyleId and the handle comes
                            // from the style object opened from that same id, so both refer to one
                            // style.
                            C3DObjectStatic c3DObjectStatic = new C3DObjectStatic(lab.ObjectId, lab.Handle, lab.GetType().ToString(),
                                                            lab.StyleId, ls.Handle, lab.StyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false);
                            // Labels are listed in current-space order and this method does not
                            // sort them, unlike the alignment and profile methods below.
                            c3Dobjects.Add(c3DObjectStatic);

                        } // end of label class


                    } // end of object instance (label)
                }


            } // end of transaction loop

            return c3Dobjects;
        }

        /// <summary>
        /// Lists every alignment with its style, layer and start and end stations, sorted by name.
        /// When hasProfiles is true, alignments whose snapshot has no profiles are left out.
        /// </summary>
        public static List<AlignmentStatic> GetAlignments(bool hasProfiles = false)
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<AlignmentStatic> aligList = new List<AlignmentStatic>();

            // GetAlignmentIds is read before the transaction starts, and any null id in it is
            // skipped inside the loop rather than opened.
            ObjectIdCollection objIdCol = civdoc.GetAlignmentIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {
                    // Skipping ObjectId.Null before the open means GetObject is only ever asked
                    // for ids that name a real object.
                    if (objId == ObjectId.Null)
                        continue;
                    // The as-cast types the object as an Alignment; every property read below
                    // assumes the id really is one.
                    using (var alig = (tr.GetObject(objId, OpenMode.ForRead) as Alignment))
                    {


                        // Despite its name, styleId holds the opened AlignmentStyle object; only
                        // its Handle is used, while the style id and style name come from the
                        // alignment itself.
                        Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle styleId = tr.GetObject(alig.StyleId, OpenMode.ForRead)
                                                              as Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle;

                        LayerTableRecord lr = tr.GetObject(alig.LayerId, OpenMode.ForRead) as LayerTableRecord;

                        // StartingStation and EndingStation are copied as numbers, so the snapshot
                        // carries the station range without keeping the alignment open.
                        AlignmentStatic aligStatic = new AlignmentStatic(alig.ObjectId, alig.Handle, alig.Name,
                                                        alig.StyleId, styleId.Handle, alig.StyleName,
                                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                        alig.StartingStation, alig.EndingStation);
                        // With the default false every alignment is added; with true, an alignment
                        // whose snapshot reports two profiles is kept and one that reports none is
                        // dropped.
                        if (hasProfiles)
                        {
                            // Profiles is filled by the AlignmentStatic constructor, so this
                            // filter only works if that constructor loads the alignment's
                            // profiles.
                            if (aligStatic.Profiles.Count > 0)
                                aligList.Add(aligStatic);
                        }

                        else
                            aligList.Add(aligStatic);

                    }


                }
                // Nothing was opened for write, so committing only ends the transaction normally
                // once all snapshots are built.
                tr.Commit();

            }
            // Sorting runs after the transaction on the copied names, so it opens nothing;
            // alignments with equal names have no fixed relative order because List.Sort is not
            // stable.
            aligList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return aligList;

        }

        /// <summary>
        /// Returns every alignment style in the drawing, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle> GetAlignmentStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // The alignment style collection is turned into a list of ObjectIds before any
            // transaction exists, and only those ids are opened below.
            styleList = CivilApplication.ActiveDocument.Styles.AlignmentStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle> als = new List<Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    // As in the other style getters, the direct cast runs before the as and throws
                    // on a mismatch, so a null entry cannot reach the list.
                    var alsItem = (Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.AlignmentStyle;

                    als.Add(alsItem);
                }

                tr.Commit();

            }

            // Sorted by Name with the same current-culture comparison as the other getters, after
            // the transaction has ended.
            als.Sort((x, y) => x.Name.CompareTo(y.Name));
            return als;

        }

        /// <summary>
        /// Returns every alignment label set style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle> GetAlignmentLabelSetStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // LabelSetStyles groups the label set collections by object type; only the alignment
            // label set collection is read here.
            styleList = CivilApplication.ActiveDocument.Styles.LabelSetStyles.AlignmentLabelSetStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle> alss = new List<Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    // Each id is opened for read and cast to AlignmentLabelSetStyle; a mismatch
                    // throws before the list is touched.
                    var alssItem = (Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle)
                                   tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.AlignmentLabelSetStyle;

                    alss.Add(alssItem);
                }

                tr.Commit();

            }

            // Same name sort as the other style getters, so an empty collection simply returns an
            // empty list.
            alss.Sort((x, y) => x.Name.CompareTo(y.Name));
            return alss;

        }

        /// <summary>
        /// Lists each assembly with the link codes and point codes of the subassemblies attached to
        /// it, its code set style handle and its location, sorted by name.
        /// </summary>
        public static List<AssemblyStatic> GetAssemblies()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<AssemblyStatic> assemblyStatics = new List<AssemblyStatic>();

            // Both collections are read before the transaction, and the subassembly ids are walked
            // again for every assembly: with 3 assemblies and 40 subassemblies the inner body runs
            // 120 times.
            var assembliesIdCol = civdoc.AssemblyCollection;
            var subassembliesIdCol = civdoc.SubassemblyCollection;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId asmIds in assembliesIdCol)
                {
                    if (asmIds == ObjectId.Null)
                        continue;
                    // The assembly is opened as a Civil Assembly, and its ObjectId is what each
                    // subassembly's AssemblyId is compared with below.
                    using (var asmDoc = (tr.GetObject(asmIds, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Assembly))
                    {


                        // Both code lists start empty for each assembly, so an assembly with no
                        // matching subassemblies is still listed, with empty target and input
                        // lists.
                        var targetList = new List<string>();
                        var inputList = new List<string>();

                        // Every subassembly in the drawing is checked against each assembly, so
                        // the cost grows as assemblies times subassemblies; only those whose
                        // AssemblyId matches are used.
                        foreach (ObjectId subAsmIds in subassembliesIdCol)
                        {
                            if (subAsmIds == ObjectId.Null)
                                continue;

                            // Each subassembly is opened and disposed once per assembly, including
                            // those that belong to other assemblies, because ownership is only
                            // known after AssemblyId is read.
                            using (var subAsmDoc = (tr.GetObject(subAsmIds, OpenMode.ForRead) as Subassembly))
                            {

                                // ObjectId equality decides ownership, so a subassembly's codes
                                // are added only to the assembly its AssemblyId names.
                                if (subAsmDoc.AssemblyId == asmDoc.ObjectId)
                                {
                                    // Link codes are appended link by link in the order the
                                    // collection yields them; a link carrying two codes adds two
                                    // entries.
                                    foreach (var link in subAsmDoc.Links)
                                    {
                                        foreach (var code in link.Codes)
                                        {
                                            // Link codes are collected as targets and point codes
                                            // as inputs. Duplicates are kept, so a code used by
                                            // two links appears twice.
                                            targetList.Add(code);
                                        }
                                    }

                                    // Point codes are gathered the same way into the input list,
                                    // after all link codes of this subassembly have been added.
                                    foreach (var point in subAsmDoc.Points)
                                    {
                                        foreach (var code in point.Codes)
                                        {
                                            inputList.Add(code);
                                        }
                                    }
                                }
                            }

                        }
                        // The assembly style is opened only for its handle; the id and name in the
                        // snapshot come from the assembly itself.
                        Autodesk.Civil.DatabaseServices.Styles.AssemblyStyle styleId = tr.GetObject(asmDoc.StyleId, OpenMode.ForRead)
                                                              as Autodesk.Civil.DatabaseServices.Styles.AssemblyStyle;

                        LayerTableRecord lr = tr.GetObject(asmDoc.LayerId, OpenMode.ForRead) as LayerTableRecord;


                        // CodeSetStyleId is opened for its handle, which is passed on as a string;
                        // Handle.ToString gives the handle in hexadecimal form.
                        Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle codeSetStyle = tr.GetObject(asmDoc.CodeSetStyleId, OpenMode.ForRead)
                                                                    as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;

                        // Location is taken straight from the assembly, and the two code lists are
                        // handed over as they were built, duplicates included.
                        AssemblyStatic asmStatic = new AssemblyStatic(asmDoc.ObjectId, asmDoc.Handle, asmDoc.Name,
                                                        asmDoc.StyleId, styleId.Handle, asmDoc.StyleName,
                                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                        targetList, inputList, codeSetStyle.Handle.ToString(), asmDoc.Location);
                        assemblyStatics.Add(asmStatic);

                    }
                }

                tr.Commit();

            }

            // Assemblies are sorted by name only after the transaction is committed, so the
            // collection order plays no part in the result.
            assemblyStatics.Sort((x, y) => x.Name.CompareTo(y.Name));
            return assemblyStatics;



        }



        /// <summary>
        /// Lists each corridor with its style, layer, rebuild-automatic flag and code set style
        /// handle, sorted by name.
        /// </summary>
        public static List<CorridorStatic> GetCorridors()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<CorridorStatic> corridorStatics = new List<CorridorStatic>();

            // CorridorCollection supplies the corridor ids before the transaction starts; each
            // corridor is opened once, with no inner loop.
            var corridorsIdCol = civdoc.CorridorCollection;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId corridorIds in corridorsIdCol)
                {
                    if (corridorIds == ObjectId.Null)
                        continue;
                    // The as-cast types the object as a Corridor; its style, layer and code set
                    // style are all reached from it inside this block.
                    using (var cdoc = (tr.GetObject(corridorIds, OpenMode.ForRead) as Corridor))
                    {

                        Autodesk.Civil.DatabaseServices.Styles.CorridorStyle styleId = tr.GetObject(cdoc.StyleId, OpenMode.ForRead)
                                                              as Autodesk.Civil.DatabaseServices.Styles.CorridorStyle;

                        LayerTableRecord lr = tr.GetObject(cdoc.LayerId, OpenMode.ForRead) as LayerTableRecord;


                        // As in the assembly snapshot, the code set style is kept only as its
                        // handle in string form.
                        Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle codeSetStyle = tr.GetObject(cdoc.CodeSetStyleId, OpenMode.ForRead)
                                                                    as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;

                        // RebuildAutomatic is copied as it stands when read, so the snapshot does
                        // not follow later changes made in the drawing.
                        CorridorStatic corStatic = new CorridorStatic(cdoc.ObjectId, cdoc.Handle, cdoc.Name,
                                                        cdoc.StyleId, styleId.Handle, cdoc.StyleName,
                                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                        cdoc.RebuildAutomatic, codeSetStyle.Handle.ToString());
                        corridorStatics.Add(corStatic);

                    }
                }

                tr.Commit();

            }

            corridorStatics.Sort((x, y) => x.Name.CompareTo(y.Name));
            return corridorStatics;



        }

        /// <summary>
        /// Lists each intersection with its style and layer, sorted by name.
        /// </summary>
        public static List<IntersectionStatic> GetIntersections()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            // The list is named corridorStatics but holds IntersectionStatic entries built from
            // the intersection ids below.
            List<IntersectionStatic> corridorStatics = new List<IntersectionStatic>();

            // GetIntersectionIds is read once, and null ids in it are skipped inside the loop
            // before any open.
            ObjectIdCollection objIdCol = civdoc.GetIntersectionIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {
                    if (objId == ObjectId.Null)
                        continue;
                    using (var aIDoc = (tr.GetObject(objId, OpenMode.ForRead) as Intersection))
                    {


                        Autodesk.Civil.DatabaseServices.Styles.IntersectionStyle styleId = tr.GetObject(aIDoc.StyleId, OpenMode.ForRead)
                                                              as Autodesk.Civil.DatabaseServices.Styles.IntersectionStyle;

                        LayerTableRecord lr = tr.GetObject(aIDoc.LayerId, OpenMode.ForRead) as LayerTableRecord;

                        // The intersection snapshot carries only identity, style and layer data;
                        // the style object is opened for its handle alone.
                        IntersectionStatic coStatic = new IntersectionStatic(aIDoc.ObjectId, aIDoc.Handle, aIDoc.Name,
                                                        aIDoc.StyleId, styleId.Handle, aIDoc.StyleName,
                                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false);
                        corridorStatics.Add(coStatic);

                    }
                }

                tr.Commit();

            }

            corridorStatics.Sort((x, y) => x.Name.CompareTo(y.Name));
            return corridorStatics;



        }

        /// <summary>
        /// Lists the profiles of one alignment, sorted by name. The id must refer to an Alignment,
        /// or the GetProfileIds call fails.
        /// </summary>
        public static List<ProfileStatic> GetProfilesForAlignment(ObjectId selectedAlignment)
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<ProfileStatic> profiles = new List<ProfileStatic>();



            // One transaction opens the alignment, each of its profiles and their styles and
            // layers, and is committed once all of them are read.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Only this one alignment is opened, and every snapshot below is tagged with its
                // id and name.
                using (var alig = (tr.GetObject(selectedAlignment, OpenMode.ForRead) as Alignment))
                {

                    // GetProfileIds yields the profiles attached to the alignment whatever their
                    // type; null ids in it are skipped.
                    var profIdCol = alig.GetProfileIds();
                    foreach (ObjectId profId in profIdCol)
                    {
                        if (profId == ObjectId.Null)
                            continue;

                        using (var prof = tr.GetObject(profId, OpenMode.ForRead) as Profile)
                        {

                            // Not every profile has a data source, and reading DataSourceId can
                            // throw; in that case ObjectId.Null is stored.
                            ObjectId dataSource = ObjectId.Null;
                            try
                            {
                                dataSource = prof.DataSourceId;

                            }
                            catch
                            {
                                dataSource = ObjectId.Null;
                            }


                            // The profile style is opened only for its handle; the style id and
                            // name are read from the profile.
                            Autodesk.Civil.DatabaseServices.Styles.ProfileStyle styleId = tr.GetObject(prof.StyleId, OpenMode.ForRead)
                                                                  as Autodesk.Civil.DatabaseServices.Styles.ProfileStyle;

                            LayerTableRecord lr = tr.GetObject(prof.LayerId, OpenMode.ForRead) as LayerTableRecord;


                            // ProfileType and the data source id are copied as read, with
                            // ObjectId.Null kept when reading DataSourceId failed.
                            ProfileStatic profStatic = new ProfileStatic(prof.ObjectId, prof.Handle, prof.Name,
                                                            prof.StyleId, styleId.Handle, prof.StyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                            alig.ObjectId, alig.Name, prof.ProfileType, dataSource);
                            profiles.Add(profStatic);

                        }

                    }
                }


                tr.Commit();

            }
            // The sort is by profile name only, so the order does not follow the alignment's own
            // profile order.
            profiles.Sort((x, y) => x.Name.CompareTo(y.Name));
            return profiles;



        }

        /// <summary>
        /// Lists the profiles of every alignment that GetAlignments returns, tagged with their
        /// alignment, in one name-sorted list. Same-named profiles on different alignments can
        /// appear next to each other.
        /// </summary>
        public static List<ProfileStatic> GetProfiles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            // Called with the default false, GetAlignments returns every alignment, already
            // name-sorted, with its own transaction finished; only the stored ObjectIds are used
            // here.
            List<AlignmentStatic> aligList = GetAlignments();

            List<ProfileStatic> profiles = new List<ProfileStatic>();



            // GetAlignments has already committed its own transaction, so the alignments are
            // opened again here by ObjectId.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Alignments are visited in name order, but the final sort by profile name
                // regroups the profiles, so that order does not survive.
                foreach (AlignmentStatic aligStatic in aligList)
                {
                    if (aligStatic.ObjectId == ObjectId.Null)
                        continue;
                    using (var alig = (tr.GetObject(aligStatic.ObjectId, OpenMode.ForRead) as Alignment))
                    {

                        // The profile ids come from the alignment opened in this transaction, not
                        // from the snapshot, so profiles added after GetAlignments ran are still
                        // seen.
                        var profIdCol = alig.GetProfileIds();
                        foreach (ObjectId profId in profIdCol)
                        {
                            if (profId == ObjectId.Null)
                                continue;

                            using (var prof = tr.GetObject(profId, OpenMode.ForRead) as Profile)
                            {

                                ObjectId dataSource = ObjectId.Null;
                                try
                                {
                                    // The same guarded read as in GetProfilesForAlignment; a
                                    // failure leaves ObjectId.Null in place and the profile is
                                    // still listed.
                                    dataSource = prof.DataSourceId;

                                }
                                catch
                                {
                                    dataSource = ObjectId.Null;
                                }


                                Autodesk.Civil.DatabaseServices.Styles.ProfileStyle styleId = tr.GetObject(prof.StyleId, OpenMode.ForRead)
                                                                      as Autodesk.Civil.DatabaseServices.Styles.ProfileStyle;

                                LayerTableRecord lr = tr.GetObject(prof.LayerId, OpenMode.ForRead) as LayerTableRecord;


                                // Each profile carries its alignment's id and name, which is how
                                // callers tell apart profiles that share a name on different
                                // alignments.
                                ProfileStatic profStatic = new ProfileStatic(prof.ObjectId, prof.Handle, prof.Name,
                                                                prof.StyleId, styleId.Handle, prof.StyleName,
                                                                lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                                alig.ObjectId, alig.Name, prof.ProfileType, dataSource);
                                profiles.Add(profStatic);

                            }

                        }
                    }


                }

                tr.Commit();

            }
            // Profiles from all alignments end up in one name-ordered list; equal names have no
            // fixed relative order.
            profiles.Sort((x, y) => x.Name.CompareTo(y.Name));
            return profiles;

        }

        /// <summary>
        /// Returns every profile style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileStyle> GetProfileStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            styleList = CivilApplication.ActiveDocument.Styles.ProfileStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.ProfileStyle> profs = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var profsItem = (Autodesk.Civil.DatabaseServices.Styles.ProfileStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileStyle;

                    profs.Add(profsItem);
                }

                tr.Commit();

            }

            profs.Sort((x, y) => x.Name.CompareTo(y.Name));
            return profs;

        }

        /// <summary>
        /// Returns every profile label set style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle> GetProfileLabelSetStyleStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            styleList = CivilApplication.ActiveDocument.Styles.LabelSetStyles.ProfileLabelSetStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle> profs = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var profsItem = (Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle;

                    profs.Add(profsItem);
                }

                tr.Commit();

            }

            profs.Sort((x, y) => x.Name.CompareTo(y.Name));
            return profs;

        }

        /// <summary>
        /// Lists every profile view reached through the alignments, with its location, extents,
        /// vertical exaggeration and elevation range, sorted by name.
        /// </summary>
        public static List<ProfileViewStatic> GetProfileViews()
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;
            // The editor is used only to print errors on the command line, so failures here are
            // reported instead of thrown to the caller.
            Editor ed = doc.Editor;

            List<ProfileViewStatic> profileViews = new List<ProfileViewStatic>();

            ObjectIdCollection objIdColAll = new ObjectIdCollection();

            // Profile views are found through their alignments, so only views returned by an
            // alignment's GetProfileViewIds are listed.
            ObjectIdCollection objIdCol = civdoc.GetAlignmentIds();

            // The document lock is needed because the loop below may open profile views for write;
            // it is released after the try/catch so a failed read still unlocks the document.
            DocumentLock docLock = doc.LockDocument();

            try
            {
                // The transaction is committed only when the loop finishes; if the outer catch
                // runs, it is disposed without commit and rolled back, which also undoes any
                // elevation-mode toggle left half done.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in objIdCol)
                    {
                        if (objId == ObjectId.Null)
                            continue;
                        using (var alig = (tr.GetObject(objId, OpenMode.ForRead) as Alignment))
                        {

                            // The view ids come from this alignment, and each snapshot below is
                            // tagged with the alignment's id and name.
                            ObjectIdCollection objIdColPviews = alig.GetProfileViewIds();

                            foreach (ObjectId item in objIdColPviews)
                            {

                                // Opened for read first; the view is upgraded to write only in the
                                // automatic elevation case below.
                                using (var pView = (tr.GetObject(item, OpenMode.ForRead) as ProfileView))
                                {


                                    // styleId holds the ProfileViewStyle object; besides its
                                    // handle, its GraphStyle supplies the vertical exaggeration
                                    // stored in the snapshot.
                                    var styleId = (tr.GetObject(pView.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle);

                                    LayerTableRecord lr = tr.GetObject(pView.LayerId, OpenMode.ForRead) as LayerTableRecord;

                                    double elevMin = pView.ElevationMin;
                                    double elevMax = pView.ElevationMax;

                                    // Reading the elevation range while the mode is Automatic is
                                    // the case the toggle below works around; for user-specified
                                    // views the values read just above are used as they are.
                                    if (pView.ElevationRangeMode == Autodesk.Civil.DatabaseServices.ElevationRangeType.Automatic)
                                    {
                                        //apparently need to get into write mode to projproc
                                        //fix is to toggle the elevationMode

                                        try
                                        {
                                            // Changing ElevationRangeMode needs write access, so
                                            // the view is upgraded here; the value is put back and
                                            // the object downgraded before the snapshot is built,
                                            // leaving the drawing as it was found.
                                            pView.UpgradeOpen();
                                            // Switching to UserSpecified is what makes
                                            // ElevationMin and ElevationMax report the range in
                                            // use; the two reads that follow depend on this order.
                                            pView.ElevationRangeMode = Autodesk.Civil.DatabaseServices.ElevationRangeType.UserSpecified;

                                            elevMin = pView.ElevationMin;
                                            elevMax = pView.ElevationMax;


                                            // Restoring Automatic must come before DowngradeOpen,
                                            // because the property can only be set while the
                                            // object is open for write.
                                            pView.ElevationRangeMode = Autodesk.Civil.DatabaseServices.ElevationRangeType.Automatic;


                                            // Back in read mode, the view is used only for reading
                                            // when the snapshot is built.
                                            pView.DowngradeOpen();
                                        }

                                        catch (System.Exception err)
                                        {
                                            // A failure here is only reported; elevMin and elevMax
                                            // keep the values read before the toggle, so the view
                                            // is still listed.
                                            ed.WriteMessage("\nError: " + err.Message);
                                        }
                                    }


                                    // Location and GeometricExtents are copied with the view, and
                                    // the elevation pair is whichever values the branch above
                                    // settled on.
                                    ProfileViewStatic pViewStatic = new ProfileViewStatic(pView.ObjectId, pView.Handle, pView.Name,
                                        pView.StyleId, styleId.Handle, pView.StyleName,
                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                        alig.ObjectId, alig.Name, pView.Location, pView.GeometricExtents,
                                        styleId.GraphStyle.VerticalExaggeration, elevMin, elevMax);


                                    profileViews.Add(pViewStatic);

                                }
                            }
                        }
                    }

                    // Committing keeps the drawing as it was, because every mode change made above
                    // was restored before this point.
                    tr.Commit();

                }
            }
            catch (System.Exception ex)
            {

                // Any failure inside the transaction ends the whole scan; views gathered before
                // the failure are still sorted and returned.
                ed.WriteMessage("\nError extrating profile views: " + ex.Message);
            }

            // Disposing the lock outside a finally means an exception thrown by the catch itself
            // would leave the document locked; keep this call after the catch block.
            docLock.Dispose();

            profileViews.Sort((x, y) => x.Name.CompareTo(y.Name));
            return profileViews;



        }

        /// <summary>
        /// Returns every profile view style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle> GetProfileViewStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // ProfileViewStyles is turned into a list of ids before the transaction, and each id
            // is opened for read inside it.
            styleList = CivilApplication.ActiveDocument.Styles.ProfileViewStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle> pviewStyles = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var pviewStylesItem = (Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle;

                    pviewStyles.Add(pviewStylesItem);
                }

                tr.Commit();

            }

            // Same current-culture name sort as the other style getters.
            pviewStyles.Sort((x, y) => x.Name.CompareTo(y.Name));
            return pviewStyles;

        }

        /// <summary>
        /// Returns every profile view band set style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle> GetProfileViewBandSetStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // The band set style collection is read the same way, as ids first and opened objects
            // second.
            styleList = CivilApplication.ActiveDocument.Styles.ProfileViewBandSetStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle> pviewbandSetStyles = new List<Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var pviewbandSetStylesItem = (Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewBandSetStyle;

                    pviewbandSetStyles.Add(pviewbandSetStylesItem);
                }

                tr.Commit();

            }

            // Sorted by name after the commit; the list holds the band set style objects
            // themselves.
            pviewbandSetStyles.Sort((x, y) => x.Name.CompareTo(y.Name));
            return pviewbandSetStyles;

        }

        /// <summary>
        /// Lists the surfaces with their style, layer and auto-rebuild and volume flags, sorted by
        /// name. Volume surfaces are left out when includeVolumeSurface is false.
        /// </summary>
        public static List<SurfaceStatic> GetSurfaces(bool includeVolumeSurface = true)
        {



            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<SurfaceStatic> surfaceList = new List<SurfaceStatic>();

            // GetSurfaceIds returns ids for every surface kind, volume surfaces included; the flag
            // tested below decides whether those stay.
            ObjectIdCollection objIdCol = civdoc.GetSurfaceIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {

                    if (objId == ObjectId.Null)
                        continue;

                    // Opened as the base Surface type, so any kind of surface can be read through
                    // one path.
                    using (var surf = (tr.GetObject(objId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface))
                    {
                        // The continue leaves the using block first; with the default true no
                        // surface is dropped, and with false a volume surface is skipped before
                        // its style is opened.
                        if (surf.IsVolumeSurface && !includeVolumeSurface)
                            continue;

                        Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle styleId = tr.GetObject(surf.StyleId, OpenMode.ForRead)
                                                              as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle;

                        LayerTableRecord lr = tr.GetObject(surf.LayerId, OpenMode.ForRead) as LayerTableRecord;

                        // AutoRebuild and IsVolumeSurface are stored so callers can filter or show
                        // them without opening the surface again.
                        SurfaceStatic surfStatic = new SurfaceStatic(surf.ObjectId, surf.Handle, surf.Name,
                                                        surf.StyleId, styleId.Handle, surf.StyleName,
                                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                        surf.AutoRebuild, surf.IsVolumeSurface);
                        surfaceList.Add(surfStatic);

                    }
                }

                tr.Commit();

            }

            // Surfaces are sorted by name after the commit, so volume and other surfaces mix in
            // one ordered list.
            surfaceList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return surfaceList;

        }

        /// <summary>
        /// Returns every surface style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle> GetSurfaceStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // SurfaceStyles is read as a list of ids before the transaction, the same way as the
            // other style getters.
            styleList = CivilApplication.ActiveDocument.Styles.SurfaceStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle> svs = new List<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var svsItem = (Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle;

                    svs.Add(svsItem);
                }

                tr.Commit();

            }

            // Same current-culture name sort; styles with equal names keep no fixed order.
            svs.Sort((x, y) => x.Name.CompareTo(y.Name));
            return svs;

        }

        /// <summary>
        /// Lists every cogo point with its number, raw description, point style and label style,
        /// sorted by point name.
        /// </summary>
        public static List<CogoPointStatic> GetCogoPoints()
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<CogoPointStatic> pointList = new List<CogoPointStatic>();

            // GetAllPointIds returns every cogo point in the drawing, and the loop opens one
            // point, up to two styles and one layer for each of them.
            ObjectIdCollection objIdCol = civdoc.GetAllPointIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {
                    if (objId == ObjectId.Null)
                        continue;
                    // The as-cast types the object as a CogoPoint; its style, label style and
                    // layer ids are all read from it.
                    using (var cgdPoint = (tr.GetObject(objId, OpenMode.ForRead) as CogoPoint))
                    {

                        //pstyle may be null
                        ObjectId ptStyle = ObjectId.Null;
                        Handle ptStyleHandle = new Handle();
                        string ptStyleName = "";
                        // A point with no style gets a null id, a default handle and an empty
                        // name, so callers must accept an empty style.
                        if (cgdPoint.StyleId != ObjectId.Null)
                        {
                            // The style is opened as a PointStyle, and its id, handle and name are
                            // copied at once so nothing refers to the style object after the
                            // transaction.
                            var st = (tr.GetObject(cgdPoint.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PointStyle);
                            ptStyle = st.ObjectId;
                            ptStyleHandle = st.Handle;
                            ptStyleName = st.Name;

                        }


                        ObjectId ptLabelId = ObjectId.Null;
                        Handle ptLabelHandle = new Handle();
                        string ptLabelName = "";
                        // The label style uses the same fallback: a null id, a default handle and
                        // an empty name when none is set.
                        if (cgdPoint.LabelStyleId != ObjectId.Null)
                        {
                            // The label style is opened as a LabelStyle and copied the same way,
                            // with its id, handle and name taken from the opened object.
                            var st = (tr.GetObject(cgdPoint.LabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle);
                            ptLabelId = st.ObjectId;
                            ptLabelHandle = st.Handle;
                            ptLabelName = st.Name;

                        }


                        LayerTableRecord lr = tr.GetObject(cgdPoint.LayerId, OpenMode.ForRead) as LayerTableRecord;

                        // PointName becomes the snapshot's Name and is what the list is sorted by;
                        // PointNumber and RawDescription are copied alongside it.
                        CogoPointStatic cogoPointStatic = new CogoPointStatic(cgdPoint.ObjectId, cgdPoint.Handle, cgdPoint.PointName,
                                                            ptStyle, ptStyleHandle, ptStyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                            cgdPoint.PointNumber, cgdPoint.RawDescription,
                                                            ptLabelId, ptLabelHandle, ptLabelName);
                        pointList.Add(cogoPointStatic);

                    }
                }
                tr.Commit();

            }

            // Sorting by point name and not by number, so points numbered 2 and 10 with names "P2"
            // and "P10" sort as "P10" before "P2".
            pointList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return pointList;



        }

        /// <summary>
        /// Lists the point groups with their point and label styles, sorted by name. No layer data
        /// is passed for groups.
        /// </summary>
        public static List<CogoPointGroupStatic> GetCogoPointGroups()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<CogoPointGroupStatic> ptgrpList = new List<CogoPointGroupStatic>();

            // PointGroups is enumerated directly as ObjectIds inside the transaction; null ids are
            // skipped.
            PointGroupCollection ptgrpCol = civdoc.PointGroups;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in ptgrpCol)
                {
                    if (objId == ObjectId.Null)
                        continue;
                    // The variable named cgdPoint holds a PointGroup here, opened for read.
                    using (var cgdPoint = (tr.GetObject(objId, OpenMode.ForRead) as PointGroup))
                    {

                        //pstyle may be null
                        ObjectId ptStyle = ObjectId.Null;
                        Handle ptStyleHandle = new Handle();
                        string ptStyleName = "";
                        // A group's PointStyleId may be null; the same null-id fallback used for
                        // single points applies.
                        if (cgdPoint.PointStyleId != ObjectId.Null)
                        {
                            var st = (tr.GetObject(cgdPoint.PointStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PointStyle);
                            ptStyle = st.ObjectId;
                            ptStyleHandle = st.Handle;
                            ptStyleName = st.Name;

                        }


                        ObjectId ptLabelId = ObjectId.Null;
                        Handle ptLabelHandle = new Handle();
                        string ptLabelName = "";
                        // The group's label style is resolved with the same check, so a group
                        // without one keeps a null id and an empty name.
                        if (cgdPoint.PointLabelStyleId != ObjectId.Null)
                        {
                            var st = (tr.GetObject(cgdPoint.PointLabelStyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.LabelStyle);
                            ptLabelId = st.ObjectId;
                            ptLabelHandle = st.Handle;
                            ptLabelName = st.Name;

                        }


                        // The group snapshot gets no layer data; its name, point style, label
                        // style and the constant false are all it carries.
                        CogoPointGroupStatic cogoPointGroupStatic = new CogoPointGroupStatic(cgdPoint.ObjectId, cgdPoint.Handle, cgdPoint.Name,
                                                            ptStyle, ptStyleHandle, ptStyleName,
                                                            false, ptLabelId, ptLabelHandle, ptLabelName);
                        ptgrpList.Add(cogoPointGroupStatic);

                    }
                }
                tr.Commit();

            }

            ptgrpList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return ptgrpList;



        }

        /// <summary>
        /// Lists the point tables with their table style and layer, in collection order and not
        /// sorted. The direct cast throws if an id is not a PointTable.
        /// </summary>
        public static List<CogoPointTableStatic> GetCogoPointTables()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<CogoPointTableStatic> c3Dobjects = new List<CogoPointTableStatic>();

            // GetPointTableIds supplies the ids before the transaction starts, and an empty
            // collection gives an empty list.
            ObjectIdCollection objIdCol = civdoc.GetPointTableIds();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId objId in objIdCol)
                {
                    // The direct cast to PointTable makes the open throw InvalidCastException for
                    // any other object, which ends the method with the transaction rolled back.
                    using (Autodesk.Civil.DatabaseServices.PointTable lt = (Autodesk.Civil.DatabaseServices.PointTable)tr.GetObject(objId, OpenMode.ForRead))
                    {


                        Autodesk.Civil.DatabaseServices.Styles.TableStyle ts = tr.GetObject(lt.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.TableStyle;
                        LayerTableRecord lr = tr.GetObject(lt.LayerId, OpenMode.ForRead) as LayerTableRecord;


                        // The runtime type name is stored as the kind, as in the legend table
                        // snapshot, and the list is returned without a commit or a sort.
                        CogoPointTableStatic c3DObject = new CogoPointTableStatic(objId, lt.Handle, lt.GetType().ToString(),
                                                                ts.ObjectId, ts.Handle, ts.Name,
                                                                lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff,
                                                                lr.IsFrozen, false);
                        c3Dobjects.Add(c3DObject);
                    }
                }

            }
            return c3Dobjects;
        }

        /// <summary>
        /// Returns every corridor style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle> GetCorridorStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // CorridorStyles is read as a list of ids before the transaction, like every other
            // style getter here.
            styleList = CivilApplication.ActiveDocument.Styles.CorridorStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle> css = new List<Autodesk.Civil.DatabaseServices.Styles.CorridorStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var cssItem = (Autodesk.Civil.DatabaseServices.Styles.CorridorStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CorridorStyle;

                    css.Add(cssItem);
                }

                tr.Commit();

            }

            // Same current-culture name sort as the other style getters.
            css.Sort((x, y) => x.Name.CompareTo(y.Name));
            return css;

        }

        /// <summary>
        /// Returns every code set style, sorted by name.
        /// </summary>
        public static List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle> GetCodeSetStyles()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            IList styleList = new System.Collections.ArrayList();
            // CodeSetStyles is read the same way; the objects returned are the ones whose handles
            // the assembly and corridor snapshots store as strings.
            styleList = CivilApplication.ActiveDocument.Styles.CodeSetStyles.ToList();

            List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle> cs = new List<Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId item in styleList)
                {
                    var csItem = (Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle)
                                  tr.GetObject(item, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.CodeSetStyle;

                    cs.Add(csItem);
                }

                tr.Commit();

            }

            // Sorted by name after the commit; an empty collection gives an empty list.
            cs.Sort((x, y) => x.Name.CompareTo(y.Name));
            return cs;

        }

        /// <summary>
        /// Lists the pipes of every pipe network, tagged with the network id and name, in one
        /// name-sorted list.
        /// </summary>
        public static List<PipeStatic> GetPipes()
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<PipeStatic> pipeList = new List<PipeStatic>();

            // Pipes are reached through their networks, so the ids read here are network ids and
            // the pipes are gathered network by network.
            ObjectIdCollection objIdCol = civdoc.GetPipeNetworkIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {

                    // The network is opened without a using block and stays open until the
                    // transaction ends; its id and name are copied into every pipe snapshot.
                    Network ntwk = tr.GetObject(objId, OpenMode.ForRead) as Network;
                    // GetPipeIds lists the pipes of this network only; null ids in it are skipped
                    // below.
                    ObjectIdCollection conduitIds = ntwk.GetPipeIds();

                    foreach (ObjectId conduitId in conduitIds)

                    {
                        if (conduitId == ObjectId.Null)
                            continue;
                        using (var pipe = (tr.GetObject(conduitId, OpenMode.ForRead) as Pipe))
                        {



                            Autodesk.Civil.DatabaseServices.Styles.PipeStyle styleId = tr.GetObject(pipe.StyleId,
                                                                                OpenMode.ForRead)
                                                                  as Autodesk.Civil.DatabaseServices.Styles.PipeStyle;



                            LayerTableRecord lr = tr.GetObject(pipe.LayerId,
                                                               OpenMode.ForRead) as LayerTableRecord;



                            // Each pipe carries its network's id and name, so pipes can be grouped
                            // by network after the name sort mixes them.
                            PipeStatic pipeStatic = new PipeStatic(pipe.ObjectId, pipe.Handle, pipe.Name,
                                                            pipe.StyleId, styleId.Handle, pipe.StyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name,
                                                            lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                            ntwk.ObjectId, ntwk.Name);
                            pipeList.Add(pipeStatic);




                        }




                    }

                }
                tr.Commit();

            }

            // Sorting by pipe name mixes pipes from all networks; two networks each holding a pipe
            // with the same name give two neighbouring entries told apart by network id and name.
            pipeList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return pipeList;



        }

        /// <summary>
        /// Lists the structures of every pipe network, tagged with their network, in one
        /// name-sorted list.
        /// </summary>
        public static List<StructureStatic> GetStructures()
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<StructureStatic> structureList = new List<StructureStatic>();

            ObjectIdCollection objIdCol = civdoc.GetPipeNetworkIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in objIdCol)
                {

                    Network ntwk = tr.GetObject(objId, OpenMode.ForRead) as Network;
                    // GetStructureIds lists the structures of this network only, walked the same
                    // way as the pipes.
                    ObjectIdCollection structIds = ntwk.GetStructureIds();

                    foreach (ObjectId structId in structIds)

                    {
                        if (structId == ObjectId.Null)
                            continue;
                        using (var structure = (tr.GetObject(structId, OpenMode.ForRead) as Structure))
                        {



                            Autodesk.Civil.DatabaseServices.Styles.StructureStyle styleId = tr.GetObject(structure.StyleId,
                                                                                OpenMode.ForRead)
                                                                  as Autodesk.Civil.DatabaseServices.Styles.StructureStyle;



                            LayerTableRecord lr = tr.GetObject(structure.LayerId,
                                                               OpenMode.ForRead) as LayerTableRecord;



                            // Each structure carries its network's id and name, exactly as the
                            // pipe snapshot does.
                            StructureStatic structureStatic = new StructureStatic(structure.ObjectId, structure.Handle, structure.Name,
                                                            structure.StyleId, styleId.Handle, structure.StyleName,
                                                            lr.ObjectId, lr.Handle, lr.Name,
                                                            lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                            ntwk.ObjectId, ntwk.Name);
                            structureList.Add(structureStatic);




                        }




                    }

                }
                tr.Commit();

            }

            // Structures from all networks end up in one name-sorted list.
            structureList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return structureList;



        }

        /// <summary>
        /// Lists every sample line reached through alignments and their sample line groups, tagged
        /// with both, sorted by name.
        /// </summary>
        public static List<SampleLineStatic> GetSampleLines()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<SampleLineStatic> sampleLines = new List<SampleLineStatic>();

            ObjectIdCollection objIdColAll = new ObjectIdCollection();

            ObjectIdCollection alinIds = civdoc.GetAlignmentIds();



            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alinId in alinIds)
                {
                    if (alinId == ObjectId.Null)
                        continue;
                    using (var alig = (tr.GetObject(alinId, OpenMode.ForRead) as Alignment))
                    {

                        // Sample line groups belong to an alignment, so the walk goes alignment,
                        // then group, then sample line, with null ids skipped at each level.
                        ObjectIdCollection objIdColSampLineGroups = alig.GetSampleLineGroupIds();

                        foreach (ObjectId sampleLineGroupId in objIdColSampLineGroups)
                        {
                            if (sampleLineGroupId == ObjectId.Null)
                                continue;
                            using (var sampleLineGroup = (tr.GetObject(sampleLineGroupId, OpenMode.ForRead) as SampleLineGroup))
                            {

                                // GetSampleLineIds lists only the sample lines of this group.
                                ObjectIdCollection objIdSampLines = sampleLineGroup.GetSampleLineIds();

                                foreach (ObjectId item in objIdSampLines)
                                {
                                    if (item == ObjectId.Null)
                                        continue;
                                    using (var sampleLine = (tr.GetObject(item, OpenMode.ForRead) as SampleLine))
                                    {

                                        var styleId = (tr.GetObject(sampleLine.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SampleLineStyle);

                                        LayerTableRecord lr = tr.GetObject(sampleLine.LayerId, OpenMode.ForRead) as LayerTableRecord;

                                        // Each snapshot carries its alignment and group ids and
                                        // names, so same-named sample lines from different groups
                                        // stay distinguishable after the name sort.
                                        SampleLineStatic sampleLineStatic = new SampleLineStatic(sampleLine.ObjectId, sampleLine.Handle, sampleLine.Name,
                                            sampleLine.StyleId, styleId.Handle, sampleLine.StyleName,
                                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                            alig.ObjectId, alig.Name, sampleLineGroup.ObjectId, sampleLineGroup.Name);


                                        sampleLines.Add(sampleLineStatic);

                                    }

                                }
                            }
                        }
                    }
                }

                tr.Commit();

            }

            sampleLines.Sort((x, y) => x.Name.CompareTo(y.Name));
            return sampleLines;



        }


        /// <summary>
        /// Lists every section view reached through each sample line group's section view groups,
        /// with the sample line it belongs to, sorted by name.
        /// </summary>
        public static List<SectionViewStatic> GetSectionViews()
        {

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<SectionViewStatic> sectionviews = new List<SectionViewStatic>();

            ObjectIdCollection objIdColAll = new ObjectIdCollection();

            ObjectIdCollection alinIds = civdoc.GetAlignmentIds();



            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alinId in alinIds)
                {
                    if (alinId == ObjectId.Null)
                        continue;
                    using (var alig = (tr.GetObject(alinId, OpenMode.ForRead) as Alignment))
                    {

                        ObjectIdCollection objIdColSampLineGroups = alig.GetSampleLineGroupIds();

                        foreach (ObjectId sampleLineGroupId in objIdColSampLineGroups)
                        {
                            if (sampleLineGroupId == ObjectId.Null)
                                continue;
                            using (var sampleLineGroup = (tr.GetObject(sampleLineGroupId, OpenMode.ForRead) as SampleLineGroup))
                            {

                                // Section views are reached through the group's section view
                                // groups rather than through the sample lines themselves.
                                SectionViewGroupCollection objIdColSViewGrps = sampleLineGroup.SectionViewGroups;

                                // SectionViewGroupCollection is walked with an explicit
                                // enumerator; each group gives its own section view ids.
                                var sViewGrputColEnum = objIdColSViewGrps.GetEnumerator();
                                while (sViewGrputColEnum.MoveNext())
                                {
                                    // Current is the section view group at this position, and its
                                    // GetSectionViewIds gives the views placed in that group.
                                    ObjectIdCollection svIds = sViewGrputColEnum.Current.GetSectionViewIds();
                                    foreach (ObjectId item in svIds)
                                    {
                                        if (item == ObjectId.Null)
                                            continue;
                                        using (var sView = (tr.GetObject(item, OpenMode.ForRead) as SectionView))
                                        {

                                            var styleId = (tr.GetObject(sView.StyleId, OpenMode.ForRead)
                                                            as Autodesk.Civil.DatabaseServices.Styles.SectionViewStyle);

                                            LayerTableRecord lr = tr.GetObject(sView.LayerId, OpenMode.ForRead) as LayerTableRecord;

                                            // SampleLineId is taken from the view itself, while
                                            // the alignment's id and name come from the outer
                                            // loop.
                                            SectionViewStatic sectionViewStatic = new SectionViewStatic(sView.ObjectId, sView.Handle, sView.Name,
                                                sView.StyleId, styleId.Handle, sView.StyleName,
                                                lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                alig.ObjectId, alig.Name, sView.SampleLineId);

                                            sectionviews.Add(sectionViewStatic);

                                        }

                                    }
                                }
                            }
                        }
                    }
                }



                tr.Commit();

            }

            // Views from all alignments and groups are sorted together by view name.
            sectionviews.Sort((x, y) => x.Name.CompareTo(y.Name));
            return sectionviews;



        }



        /// <summary>
        /// Lists every section under each sample line, tagged with its alignment and sample line,
        /// sorted by name.
        /// </summary>
        public static List<SectionStatic> GetSections()
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<SectionStatic> sections = new List<SectionStatic>();

            ObjectIdCollection objIdColAll = new ObjectIdCollection();

            ObjectIdCollection alinIds = civdoc.GetAlignmentIds();



            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alinId in alinIds)
                {
                    if (alinId == ObjectId.Null)
                        continue;
                    using (var alig = (tr.GetObject(alinId, OpenMode.ForRead) as Alignment))
                    {

                        ObjectIdCollection objIdColSampLineGroups = alig.GetSampleLineGroupIds();

                        foreach (ObjectId sampleLineGroupId in objIdColSampLineGroups)
                        {
                            if (sampleLineGroupId == ObjectId.Null)
                                continue;
                            using (var sampleLineGroup = (tr.GetObject(sampleLineGroupId, OpenMode.ForRead) as SampleLineGroup))
                            {

                                ObjectIdCollection objIdSampLines = sampleLineGroup.GetSampleLineIds();

                                foreach (ObjectId item in objIdSampLines)
                                {
                                    if (item == ObjectId.Null)
                                        continue;
                                    using (var sampleLine = (tr.GetObject(item, OpenMode.ForRead) as SampleLine))
                                    {
                                        // GetSectionIds gives the ids of the sections held by this
                                        // sample line; null ids are skipped before any open.
                                        ObjectIdCollection objIdSections = sampleLine.GetSectionIds();

                                        foreach (ObjectId objId in objIdSections)
                                        {
                                            if (objId == ObjectId.Null)
                                                continue;
                                            // Opened as the Civil Section type, which exposes the
                                            // SourceType tested next.
                                            using (var section = (tr.GetObject(objId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Section))
                                            {

                                                // Only surface, corridor and surface-projection
                                                // sections are kept, as the note below says; any
                                                // other source type is skipped before its style is
                                                // opened.
                                                if (section.SourceType != SectionSourceType.TinSurface &&
                                                    section.SourceType != SectionSourceType.Corridor &&
                                                    section.SourceType != SectionSourceType.SurfaceProjection)
                                                {
                                                    //other source types throw on the style lookup, so they are filtered out
                                                    continue;
                                                }

                                                var styleId = (tr.GetObject(section.StyleId, OpenMode.ForRead)
                                                                as Autodesk.Civil.DatabaseServices.Styles.SectionStyle);

                                                LayerTableRecord lr = tr.GetObject(section.LayerId, OpenMode.ForRead) as LayerTableRecord;



                                                // Sections carry their alignment and sample line ids
                                                // and names, but not their sample line group.
                                                SectionStatic sectionStatic = new SectionStatic(section.ObjectId, section.Handle, section.Name,
                                                    section.StyleId, styleId.Handle, section.StyleName,
                                                    lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                    alig.ObjectId, alig.Name, sampleLine.ObjectId, sampleLine.Name);

                                                sections.Add(sectionStatic);

                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                tr.Commit();

            }

            // Sections from every sample line are sorted together by section name after the
            // commit.
            sections.Sort((x, y) => x.Name.CompareTo(y.Name));
            return sections;



        }

        /// <summary>
        /// Lists the feature lines that belong to no site and, when getSiteFeatureslines is true,
        /// those in every site as well. The result is sorted by name, and siteless lines carry a
        /// null site id and name.
        /// </summary>
        public static List<FeatureLineStatic> GetFeatureLines(bool getSiteFeatureslines = true)
        {


            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<FeatureLineStatic> FeatureLines = new List<FeatureLineStatic>();


            // Siteless feature lines are gathered first and site feature lines are appended
            // afterwards, and the final sort mixes both.
            ObjectIdCollection fLinesNoSite = civdoc.GetSitelessFeatureLineIds();


            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in fLinesNoSite)
                {
                    if (objId == ObjectId.Null)
                        continue;
                    // The as-cast types the object as a FeatureLine before the corridor test
                    // below.
                    using (var fl = (tr.GetObject(objId, OpenMode.ForRead) as FeatureLine))
                    {
                        // Corridor-generated feature lines are left out, as in GetNonC3DObjects.
                        if (fl is AutoCorridorFeatureLine)
                            continue;

                        var styleId = (tr.GetObject(fl.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle);

                        LayerTableRecord lr = tr.GetObject(fl.LayerId, OpenMode.ForRead) as LayerTableRecord;

                        FeatureLineStatic FeatureLineStatic = new FeatureLineStatic(fl.ObjectId, fl.Handle, fl.Name,
                            fl.StyleId, styleId.Handle, fl.StyleName,
                            lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                            ObjectId.Null, null);


                        FeatureLines.Add(FeatureLineStatic);



                    }

                }

                // The site walk runs inside the same transaction as the siteless pass, so one
                // commit covers both.
                if (getSiteFeatureslines == true)
                {
                    //site fl's

                    ObjectIdCollection siteIds = civdoc.GetSiteIds();

                    foreach (ObjectId siteId in siteIds)
                    {
                        if (siteId == ObjectId.Null)
                            continue;
                        using (Site site = (tr.GetObject(siteId, OpenMode.ForRead) as Site))
                        {
                            // GetFeatureLineIds lists the feature lines of this site only, and
                            // each one is opened for read below.
                            ObjectIdCollection fLinesSites = site.GetFeatureLineIds();

                            foreach (ObjectId fLineId in fLinesSites)
                            {
                                if (fLineId == ObjectId.Null)
                                    continue;
                                using (FeatureLine fLine = tr.GetObject(fLineId, OpenMode.ForRead) as FeatureLine)
                                {

                                    var styleId = (tr.GetObject(fLine.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle);

                                    LayerTableRecord lr = tr.GetObject(fLine.LayerId, OpenMode.ForRead) as LayerTableRecord;

                                    // Each site feature line records its site's id and name, and
                                    // the name sort then interleaves lines from all sites.
                                    FeatureLineStatic FeatureLineStatic = new FeatureLineStatic(fLine.ObjectId, fLine.Handle, fLine.Name,
                                        fLine.StyleId, styleId.Handle, fLine.StyleName,
                                        lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                        site.ObjectId, site.Name);


                                    FeatureLines.Add(FeatureLineStatic);

                                }
                            }

                        }
                    }
                }


                tr.Commit();

            }

            // Siteless and site feature lines are ordered together by name.
            FeatureLines.Sort((x, y) => x.Name.CompareTo(y.Name));
            return FeatureLines;



        }


        /// <summary>
        /// Lists the parcels of every site, tagged with their site, in one name-sorted list.
        /// </summary>
        public static List<ParcelStatic> GetParcels()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Database db = doc.Database;

            List<ParcelStatic> parcelList = new List<ParcelStatic>();

            // Parcels belong to sites, so site ids are the starting point and each site's parcels
            // are gathered in turn.
            ObjectIdCollection siteIds = civdoc.GetSiteIds();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                foreach (ObjectId siteId in siteIds)
                {
                    if (siteId == ObjectId.Null)
                        continue;
                    using (Site site = (tr.GetObject(siteId, OpenMode.ForRead) as Site))
                    {
                        // GetParcelIds lists the parcels of this site only; null ids in it are
                        // skipped.
                        ObjectIdCollection parcels = site.GetParcelIds();

                        foreach (ObjectId parcelId in parcels)
                        {
                            if (parcelId == ObjectId.Null)
                                continue;
                            using (Parcel parcel = (tr.GetObject(parcelId, OpenMode.ForRead) as Parcel))
                            {

                                Autodesk.Civil.DatabaseServices.Styles.ParcelStyle styleId = tr.GetObject(parcel.StyleId, OpenMode.ForRead)
                                                                      as Autodesk.Civil.DatabaseServices.Styles.ParcelStyle;

                                LayerTableRecord lr = tr.GetObject(parcel.LayerId, OpenMode.ForRead) as LayerTableRecord;

                                // Each parcel carries its site's id and name, which keeps
                                // same-named parcels from different sites apart.
                                ParcelStatic parcelStatic = new ParcelStatic(parcel.ObjectId, parcel.Handle, parcel.Name,
                                                                parcel.StyleId, styleId.Handle, parcel.StyleName,
                                                                lr.ObjectId, lr.Handle, lr.Name, lr.Color, lr.IsOff, lr.IsFrozen, false,
                                                                site.ObjectId, site.Name);
                                parcelList.Add(parcelStatic);

                            }
                        }

                    }
                }

                tr.Commit();

            }

            // Parcels from every site are sorted together by name after the commit.
            parcelList.Sort((x, y) => x.Name.CompareTo(y.Name));
            return parcelList;



        }



    }

}
