/*
 * Helpers find or create a named DBDictionary in the active drawing's Named Objects Dictionary,
 * either at top level or one level down. Each call runs its own transaction. The try block adds a
 * missing entry when that is allowed, and the finally block reads the tree again, looks the name
 * up and commits, so the result reflects whatever the try block managed to add. AutoCAD runtime
 * errors are reported to the user rather than thrown, while other exceptions still pass out after
 * the finally block commits. SetXdataBoolean uses the same find-or-create step for its dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using ApplicationAcad = Autodesk.AutoCAD.ApplicationServices.Core.Application;


public class C3Dxdata
{
    /// <summary>
    /// Returns the named top-level dictionary opened for read. The result is null when the
    /// dictionary is absent and createIfNotExist is false, or when creating it failed.
    /// </summary>
    public static DBDictionary GetXdataDictionary(string dictionaryName, bool createIfNotExist = true)
    {
        Document doc = ApplicationAcad.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;

        DBDictionary resultDictionary = null;
        Editor editor = doc.Editor;

        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
            try
            {
                // Open the Named Objects Dictionary
                DBDictionary nod = (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                // Check if the dictionary exists
                if (!nod.Contains(dictionaryName))
                {
                    if (createIfNotExist)
                    {
                        // Create and add the new dictionary
                        nod.UpgradeOpen();
                        // The NOD was opened for read, so UpgradeOpen is needed before SetAt. The
                        // new dictionary is added to its owner first and then registered with the
                        // transaction, so both are kept on commit.
                        DBDictionary newDictionary = new DBDictionary();
                        nod.SetAt(dictionaryName, newDictionary);
                        transaction.AddNewlyCreatedDBObject(newDictionary, true);
                    }
                }

                
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime errors are caught here. The message has no leading newline,
                // so it is appended to whatever text is already on the command line.
                editor.WriteMessage("Error accessing dictionary: " + ex.Message);
            }
            finally
            {
                // Get the dictionary through the parent dictionary
                DBDictionary nod = (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // This runs even after a failure; the name is checked first, so a missing dictionary
                // with createIfNotExist false gives a null result.
                if (nod.Contains(dictionaryName))
                {
                    resultDictionary = (DBDictionary)transaction.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead);
                }

                // The commit runs even after a caught error, so a dictionary added before the
                // error is still kept.
                transaction.Commit();
            }

            return resultDictionary;
        }
    }

    /// <summary>
    /// Returns the sub-dictionary held under the named top-level dictionary, opened for read. The
    /// parent is never created, so when it is missing the result is null whatever createIfNotExist
    /// says.
    /// </summary>
    public static DBDictionary GetSubXdataDictionary(string parentDictionaryName, string subDictionaryName, bool createIfNotExist = true)
    {
        Document doc = ApplicationAcad.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;
        DBDictionary resultSubDictionary = null;
        Editor editor = doc.Editor;

        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
            try
            {
                // Open the Named Objects Dictionary
                DBDictionary nod = (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                // Check if the parent dictionary exists
                if (nod.Contains(parentDictionaryName))
                {
                    // The parent is opened for read and upgraded only when a sub-dictionary has to
                    // be added to it.
                    DBDictionary parentDictionary = (DBDictionary)transaction.GetObject(nod.GetAt(parentDictionaryName), OpenMode.ForRead);

                    // Check if the sub-dictionary exists within the parent dictionary
                    if (!parentDictionary.Contains(subDictionaryName))
                    {
                        if (createIfNotExist)
                        {
                            // Create and add the new sub-dictionary
                            parentDictionary.UpgradeOpen();
                            DBDictionary subDictionary = new DBDictionary();
                            parentDictionary.SetAt(subDictionaryName, subDictionary);
                            transaction.AddNewlyCreatedDBObject(subDictionary, true);
                        }
                    }
                }
                else
                {
                    // Parent dictionary does not exist, display informational message
                    editor.WriteMessage("Parent dictionary '" + parentDictionaryName + "' does not exist.");
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                editor.WriteMessage("Error accessing sub-dictionary: " + ex.Message);
            }
            finally
            {
                // Try to access the sub-dictionary, regardless of creation result
                DBDictionary nod = (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // The lookup is repeated so that a newly added sub-dictionary and one that already
                // existed are found the same way. A missing parent or a missing sub-dictionary
                // leaves the result null.
                if (nod.Contains(parentDictionaryName))
                {
                    DBDictionary parentDictionary = (DBDictionary)transaction.GetObject(nod.GetAt(parentDictionaryName), OpenMode.ForRead);
                    if (parentDictionary.Contains(subDictionaryName))
                    {
                        resultSubDictionary = (DBDictionary)transaction.GetObject(parentDictionary.GetAt(subDictionaryName), OpenMode.ForRead);
                    }
                }

                transaction.Commit();
            }

            return resultSubDictionary;
        }
    }

    /// <summary>
    /// Finds the named top-level dictionary inside one transaction, creating it when it is absent.
    /// </summary>
    public static void SetXdataBoolean(string dictionaryName, string xdataKey, bool value)
    {
        Database db = ApplicationAcad.DocumentManager.MdiActiveDocument.Database;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            try
            {
                // Access the Named Objects Dictionary
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                // Access or create the target dictionary within NOD
                DBDictionary dictionary;
                if (nod.Contains(dictionaryName))
                {
                    // An existing dictionary is opened for write. A missing one is made with the
                    // same upgrade, SetAt and register steps as in GetXdataDictionary.
                    dictionary = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryName), OpenMode.ForWrite);
                }
                else
                {
                    dictionary = new DBDictionary();
                    nod.UpgradeOpen();
                    nod.SetAt(dictionaryName, dictionary);
                    tr.AddNewlyCreatedDBObject(dictionary, true);
                }

                // Build the boolean value
                ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.Bool, value));
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Errors here show a modal alert dialog instead of a command-line message.
                ApplicationAcad.ShowAlertDialog($"Error setting Xdata: {ex.Message}");
            }
            finally
            {
                // The commit sits in finally, so a dictionary created before an error is still
                // kept.
                tr.Commit();
            }
        }
    }
}
