/*
 * Two AutoCAD commands for text entities in the active document. RemoveMTextFormatting asks for a
 * filtered selection, then in one transaction strips inline formatting from each plain MText and
 * from the MText held by each multileader, commits once and regenerates the display.
 * CopyTextToAnotherText picks one source entity, then loops asking for destinations. For each pick
 * it opens its own transaction, re-reads the source string, writes it into the destination and
 * commits, until the user presses Enter or cancels.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;

namespace TordeLor
{
    class TextTools : Tools
    {
        public void RemoveMTextFormatting()
        {

            // Get the active document.
            Autodesk.AutoCAD.ApplicationServices.Document acDocMgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Get the document database.
            Autodesk.AutoCAD.DatabaseServices.Database db = acDocMgr.Database;

            // Get the current editor.
            Editor acEditor = acDocMgr.Editor;

            // The -4 "<OR" and "OR>" pair brackets the type tests, so an entity passes when its
            // type name matches any one of them; without the brackets every test would have to
            // match at once.
            SelectionFilter filter = new SelectionFilter(
                new Autodesk.AutoCAD.DatabaseServices.TypedValue[] {
                // DXF 0 values for MText, MULTILEADER and DBTEXT.
                new Autodesk.AutoCAD.DatabaseServices.TypedValue(-4, "<OR"),
                new Autodesk.AutoCAD.DatabaseServices.TypedValue(0,"MTEXT"),
                new Autodesk.AutoCAD.DatabaseServices.TypedValue(0,"MULTILEADER"),
                new Autodesk.AutoCAD.DatabaseServices.TypedValue(0,"DBTEXT"),
                new Autodesk.AutoCAD.DatabaseServices.TypedValue(-4, "OR>")
            });



            // Get selection from the user.
            Autodesk.AutoCAD.EditorInput.PromptSelectionResult prSelRes = acEditor.GetSelection(filter);
            // Any status other than OK, such as a cancel, ends the command before a transaction
            // starts, so nothing is changed or regenerated.
            if (prSelRes.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;
            Autodesk.AutoCAD.EditorInput.SelectionSet myselectionSet = prSelRes.Value;


            // One transaction covers the whole selection; entities are opened ForWrite, and the
            // edits become permanent only at the Commit after the loop.
            using (Autodesk.AutoCAD.DatabaseServices.Transaction myTransaction = db.TransactionManager.StartTransaction())
            {
                foreach (Autodesk.AutoCAD.EditorInput.SelectedObject selectedObject in myselectionSet)
                {


                    // The as-cast yields null for an object that is not an Entity, and that object
                    // is skipped.
                    Autodesk.AutoCAD.DatabaseServices.Entity myEntity = myTransaction.GetObject(selectedObject.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (myEntity != null)
                    {
                        // Exact type comparison: only objects whose runtime type is MText or
                        // MLeader itself take a branch, and any other type falls through the loop
                        // unchanged.
                        if (myEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.MText))
                        {
                            Autodesk.AutoCAD.DatabaseServices.MText text = myEntity as Autodesk.AutoCAD.DatabaseServices.MText;
                            if (text == null)
                            {
                                // Returning here leaves the using block without Commit, so the
                                // transaction is aborted on disposal, edits already made to
                                // earlier entities in this selection are dropped, and Regen is not
                                // run.
                                return;
                            }

                            Autodesk.AutoCAD.DatabaseServices.TextEditor editor = Autodesk.AutoCAD.DatabaseServices.TextEditor.CreateTextEditor(text);

                            if (editor == null)
                            {
                                // Same early exit as above, with the same loss of earlier edits in
                                // this pass.
                                return;
                            }

                            // Selecting the whole text first makes RemoveAllFormatting act on
                            // every character instead of an empty selection; ExitSave then writes
                            // the cleaned contents back into the MText object.
                            editor.SelectAll();
                            editor.Selection.RemoveAllFormatting();
                            editor.Close(Autodesk.AutoCAD.DatabaseServices.TextEditor.ExitStatus.ExitSave);

                        }
                        else if (myEntity.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.MLeader))
                        {
                            //MLEADER
                            Autodesk.AutoCAD.DatabaseServices.MLeader leader = myEntity as Autodesk.AutoCAD.DatabaseServices.MLeader;
                            Autodesk.AutoCAD.DatabaseServices.MText ml1 = leader.MText;
                            // A leader whose content is a block or none has no MText to clean.
                            if (ml1 == null) continue;

                            // The leader's text gets the same select-all, strip and save sequence
                            // as plain MText.
                            Autodesk.AutoCAD.DatabaseServices.TextEditor editor = Autodesk.AutoCAD.DatabaseServices.TextEditor.CreateTextEditor(ml1);
                            if (editor == null)
                            {
                                // As with plain MText, this exit aborts the whole transaction.
                                return;
                            }

                            editor.SelectAll();
                            editor.Selection.RemoveAllFormatting();
                            editor.Close(Autodesk.AutoCAD.DatabaseServices.TextEditor.ExitStatus.ExitSave);
                            // Assigning the edited object back through the MText setter is what
                            // hands the stripped contents to the leader.
                            leader.MText = ml1;

                        }

                    }
                }


                //// Commit transaction and updates in the database.
                myTransaction.Commit();
            }


            // Regen redraws the view so the stripped formatting shows at once; it runs only after
            // a committed pass.
            acEditor.Regen();
        }

        public void CopyTextToAnotherText()
        {
            Autodesk.AutoCAD.ApplicationServices.Document acDocMgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor acEditor = acDocMgr.Editor;

                // The source prompt accepts only DBText, MText and MLeader, with exact type
                // matching through the true argument; AutoCAD requires the reject message to be
                // set before AddAllowedClass is called.
                Autodesk.AutoCAD.EditorInput.PromptEntityOptions promptSourceOptions = new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nSelect source text: ");
                promptSourceOptions.SetRejectMessage("\nInvalid selection. Please select a Text object.");
                promptSourceOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.DBText), true);
                promptSourceOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.MText), true);
                promptSourceOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.MLeader), true);

                Autodesk.AutoCAD.EditorInput.PromptEntityResult promptSourceResult = acEditor.GetEntity(promptSourceOptions);
                 // Only the source pick sits outside the loop, so one source feeds any number of
                 // destinations.
                 if (promptSourceResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;

            // Each pass handles one destination; Enter, Escape or any other non-OK result at the
            // prompt leaves the loop.
            while (true)
            {
                Autodesk.AutoCAD.EditorInput.PromptEntityOptions promptDestinationOptions = new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nSelect destination text (or press Enter to exit): ");
                promptDestinationOptions.SetRejectMessage("\nInvalid selection. Please select a Text object.");
                promptDestinationOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.DBText), true);
                promptDestinationOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.MText), true);
                promptDestinationOptions.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.MLeader), true);

                Autodesk.AutoCAD.EditorInput.PromptEntityResult promptDestinationResult = acEditor.GetEntity(promptDestinationOptions);
                if (promptDestinationResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) break;

                // A fresh transaction per destination commits each copy on its own, so a later
                // cancel does not undo earlier copies.
                using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = acDocMgr.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity? sourceEntity = null;
                    // The source is reopened ForRead in every pass, so each copy takes whatever
                    // the entity holds at that moment.
                    sourceEntity = transaction.GetObject(promptSourceResult.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    // A null here, or for the destination below, breaks out of the loop, and the
                    // using block disposes the transaction without Commit.
                    if (sourceEntity == null) break;

                    // Stays empty when the source is a leader without MText, and the destination
                    // is then set to an empty string.
                    string TextContent = "";

                    Autodesk.AutoCAD.DatabaseServices.DBText? sourceDBText = sourceEntity as Autodesk.AutoCAD.DatabaseServices.DBText;
                    if (sourceDBText != null)
                    {
                        TextContent = sourceDBText.TextString;
                    }
                    else
                    {
                        Autodesk.AutoCAD.DatabaseServices.MText? sourceMText = sourceEntity as Autodesk.AutoCAD.DatabaseServices.MText;
                        if (sourceMText != null)
                        {
                            // Contents is the raw MText string including its formatting codes, so
                            // those codes travel verbatim into whichever destination type receives
                            // them.
                            TextContent = sourceMText.Contents;
                        }
                        else
                        {
                            Autodesk.AutoCAD.DatabaseServices.MLeader? sourceLeader = sourceEntity as Autodesk.AutoCAD.DatabaseServices.MLeader;
                            if (sourceLeader != null)
                            {
                                Autodesk.AutoCAD.DatabaseServices.MText? sourceMTextFromLeader = sourceLeader.MText;
                                if (sourceMTextFromLeader != null)
                                {
                                    TextContent = sourceMTextFromLeader.Contents;
                                }
                            }
                        }
                    }

                    Autodesk.AutoCAD.DatabaseServices.Entity? destinationEntity = transaction.GetObject(promptDestinationResult.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (destinationEntity == null) break;

                    // The destination is matched in the same order as the source (DBText, MText,
                    // then leader), and only the first matching type is written.
                    Autodesk.AutoCAD.DatabaseServices.DBText? destinationDBText = destinationEntity as Autodesk.AutoCAD.DatabaseServices.DBText;
                    if (destinationDBText != null)
                    {
                        destinationDBText.TextString = TextContent;
                    }
                    else
                    {
                        Autodesk.AutoCAD.DatabaseServices.MText? destinationMText = destinationEntity as Autodesk.AutoCAD.DatabaseServices.MText;
                        if (destinationMText != null)
                        {
                            destinationMText.Contents = TextContent;
                        }
                        else
                        {
                            Autodesk.AutoCAD.DatabaseServices.MLeader? destinationLeader = destinationEntity as Autodesk.AutoCAD.DatabaseServices.MLeader;
                            if (destinationLeader != null)
                            {
                                Autodesk.AutoCAD.DatabaseServices.MText? destinationMTextFromLeader = destinationLeader.MText;
                                if (destinationMTextFromLeader != null)
                                {
                                    destinationMTextFromLeader.Contents = TextContent;
                                    // The changed MText is set back on the leader, as in
                                    // RemoveMTextFormatting.
                                    destinationLeader.MText = destinationMTextFromLeader;
                                }
                            }
                        }
                    }

                    transaction.Commit();
                }

                // Printed once per pass, after each committed destination.
                acEditor.WriteMessage("\nText copied successfully.");
            }
        }
    }

}
