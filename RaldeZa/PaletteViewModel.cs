using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using Autodesk.AutoCAD.ApplicationServices;



/// <summary>
///     Base view model class for palettes that
///     raises events and implements the INotifyPropertyChanged interface.
///     This class tracks whether a document is active and whether the active document has changed,
///     then calls abstract methods to override
/// </summary>
public abstract class PaletteViewModel : ObservableObject
{
    private bool activeDocument;
    public bool ActiveDocument { get { return activeDocument; } set { activeDocument = value; } }
    private string lastDocActivated;
    public string LastDocActivated { get { return lastDocActivated; } set { lastDocActivated = value; } }


    //method to activate palette on restart
    public abstract void RefreshPalette();


    /// <summary>
    /// Overrides should call the base so the handler is removed.
    /// </summary>
    public virtual void OnBeforeDispose()
    {
        RemoveDocCollectionEvent();
    }

    public void Dispose()
    {
        OnBeforeDispose();
        GC.SuppressFinalize(this); // Suppress finalization to prevent the destructor from being called
    }


    // Provide an implementation destructor to release unmanaged resources, if any.
    ~PaletteViewModel()
    {
        Dispose();
    }

    public PaletteViewModel()
    {
        AddDocCollectionEvent();
        // Runs the derived override before the derived constructor body, so overrides must not
        // rely on fields that constructor sets.
        RefreshPalette();
    }


    private void AddDocCollectionEvent()
    {


        // Records the current drawing so a later activation of that same drawing does not trigger
        // a refresh.
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        if (doc != null)
        {
            ActiveDocument = true;
            LastDocActivated = doc.Name;
        }
        else
        {
            ActiveDocument = false;
            LastDocActivated = string.Empty;
        }
        // The document manager keeps this instance referenced until Dispose removes the handler.
        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocCollectionActions;
    }

    private void DocCollectionActions(object sender, DocumentCollectionEventArgs e)
    {
        if (e.Document == null)
        {
            ActiveDocument = false;
            return;
        }


        // Refreshes only on a switch to a differently named drawing; reactivating the same drawing
        // does nothing.
        if (LastDocActivated != e.Document.Name)
        {
            ActiveDocument = true;
            LastDocActivated = e.Document.Name;
            RefreshPalette();
        }
    }




    public virtual void ClosePalette(string commandName)
    {
        Document du = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Editor ed = du?.Editor;


        try
        {
            if (du != null)
            {
                // The trailing newline acts as Enter. The command is queued for the active
                // drawing, activating it, and is not echoed.
                du.SendStringToExecute(commandName + "\n", true, false, false);
            }
        }

        catch (System.Exception ex)
        {
            ed.WriteMessage("Error closing palette: " + ex.Message);
        }
    }



    private void RemoveDocCollectionEvent()
    {
        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocCollectionActions;
    }

}
