/*
 * Replaces field markers in text-bearing entities with plain text, so the drawing no longer holds
 * live fields. It opens every block table record in one transaction and checks each entity for the
 * "%<" marker. Depending on the entity type, it writes back the displayed text, converts the
 * fields in place, rebuilds an MLeader's MText or clears a dimension override. Each conversion is
 * tried on its own and silently skipped if it fails. The method returns how many entities or
 * attributes it changed.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Converts all field codes to their display values
    /// Prevents errors like: Field 'kLastModTime' has no value to update
    /// </summary>
    public class FieldConverter
    {
        public static int ConvertAllFields(Database db, Action<string> logger = null)
        {
            int convertedCount = 0;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                // The block table holds model space, paper space and named block definitions, so
                // each of them is scanned, not only what is placed in the drawing.
                foreach (ObjectId btrId in bt)
                {
                    var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);

                    foreach (ObjectId entId in btr)
                    {
                        // Objects that are not entities come back null from the as cast and fall
                        // through every type test below.
                        var ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;

                        // Check MText field
                        if (ent is MText mtext)
                        {
                            // This is a plain substring test: any text containing "%<" is treated
                            // as holding a field.
                            if (mtext.Contents.Contains("%<"))
                            {
                                try
                                {
                                    // Objects are opened for read and upgraded only when a marker
                                    // is found, so entities without markers are never opened for
                                    // write.
                                    mtext.UpgradeOpen();
                                    // Text is the content with formatting codes removed. Writing
                                    // it back to Contents keeps the displayed words but drops
                                    // inline MText formatting such as fonts or colours.
                                    var text = mtext.Text;
                                    mtext.Contents = text;
                                    convertedCount++;
                                }
                                catch { }
                            }
                        }
                        // Check DBText field
                        else if (ent is DBText dbtext)
                        {
                            if (dbtext.TextString.Contains("%<"))
                            {
                                try
                                {
                                    dbtext.UpgradeOpen();
                                    // DBText keeps the string with field markers, so each field
                                    // is replaced by its displayed value.
                                    dbtext.ConvertFieldToText();
                                    convertedCount++;
                                }
                                catch { }
                            }
                        }
                        // Check MLeader field
                        else if (ent is MLeader mleader)
                        {
                            if (mleader.ContentType == ContentType.MTextContent)
                            {
                                var contents = mleader.MText;
                                if (contents != null && contents.Contents.Contains("%<"))
                                {
                                    try
                                    {
                                        mleader.UpgradeOpen();
                                        var text = contents.Text;

                                        // Only the text, height and attachment are carried over to
                                        // the replacement MText; its other settings come from the
                                        // database defaults.
                                        var newContents = new MText();
                                        newContents.SetDatabaseDefaults(mleader.Database);
                                        newContents.Contents = text;
                                        newContents.TextHeight = contents.TextHeight;
                                        newContents.Attachment = contents.Attachment;

                                        mleader.MText = newContents;
                                        newContents.Dispose();
                                        convertedCount++;
                                    }
                                    catch { }
                                }
                            }
                        }
                        // Check Dimension field (most critical)
                        else if (ent is Dimension dim)
                        {
                            // Clear override text to break all bindings
                            if (!string.IsNullOrEmpty(dim.DimensionText) && dim.DimensionText.Contains("%<"))
                            {
                                try
                                {
                                    // Any other text in the override is lost along with the field,
                                    // and the dimension then shows its measured value.
                                    dim.UpgradeOpen();
                                    // Set to empty to clear all field bindings
                                    dim.DimensionText = "";
                                    convertedCount++;
                                }
                                catch { }
                            }
                        }
                        // Check Block Attributes (BLOCK INSERTS!)
                        else if (ent is BlockReference br)
                        {
                            // Check all attributes
                            foreach (ObjectId attId in br.AttributeCollection)
                            {
                                // Each attribute reference is opened and checked on its own, and
                                // each converted attribute counts once, so an insert with three
                                // field attributes adds three.
                                var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);

                                if (att.TextString.Contains("%<"))
                                {
                                    try
                                    {
                                        att.UpgradeOpen();

                                        // Get and convert the text
                                        var text = att.TextString;

                                        // Handle MText attributes (most common)
                                        if (att.IsMTextAttribute)
                                        {
                                            // For multiline attributes, the displayed MText string
                                            // is used.
                                            var mtextAttribute = att.MTextAttribute;
                                            if (mtextAttribute != null)
                                            {
                                                // If MTextAttribute is null, the original
                                                // TextString, field markers included, is written
                                                // back unchanged and still counted.
                                                text = mtextAttribute.Text;
                                            }

                                            // Set the plain text back
                                            att.TextString = text;
                                        }
                                        else
                                        {
                                            // Convert field codes to their displayed values as plain text
                                            att.ConvertFieldToText();
                                        }

                                        convertedCount++;
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                // There is one commit, at the end. An exception outside the per-entity try blocks,
                // such as a failed cast when opening an attribute, leaves the transaction
                // uncommitted and discards every change made so far.
                tr.Commit();
            }

            return convertedCount;
        }
    }
}
