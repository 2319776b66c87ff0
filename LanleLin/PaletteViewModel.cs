/*
 * Base for palette view models that keep a palette in step with the active AutoCAD drawing. The
 * constructor records the active drawing's name, subscribes to the document manager's
 * DocumentActivated event and calls the derived RefreshPalette. Each time a different drawing is
 * activated, the handler stores its name and refreshes again. Dispose, or the finalizer,
 * unsubscribes through the overridable OnBeforeDispose.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using System;

using CommunityToolkit.Mvvm.ComponentModel;


namespace LanleLin;
public abstract class PaletteViewModel : ObservableObject
{

    bool activeDocument;
    /// <summary>
    /// Name of the drawing last seen, compared on each activation so re-activating the same drawing
    /// skips a refresh.
    /// </summary>
    string? lastDocActivated;
    #region Abstracts --------------------------------------------------------------------
    //commands here that DO NOT involve WPF UI elements, WPF UI calls are only allowed on the main thread
    public abstract void RefreshPalette();
    #endregion

    #region Palette items  ---------------------------------------------------------------
    public bool ActiveDocument
    {
        get { return activeDocument; }
        set 
        {
            activeDocument = value;
        }
    }
    public string? LastDocActivated
    {
        get { return lastDocActivated; }
        set { lastDocActivated= value; }
    }
    #endregion
    #region Dispose 
    /// <summary>
    /// Overrides should call the base so the DocumentActivated handler is removed.
    /// </summary>
    public virtual void OnBeforeDispose()
    {
        RemoveDocCollectionEvent();
    }

    public void Dispose()
    {
        OnBeforeDispose();
        // After an explicit Dispose the finalizer no longer runs a second unsubscribe.
        GC.SuppressFinalize(this);
    }

    ~PaletteViewModel()
    {
        Dispose();
    }
    #endregion
    #region Constructor --------------------------------------------------------------------
    public PaletteViewModel()
    {
        AddDocCollectionEvent();
        RefreshPalette();
    }
    void AddDocCollectionEvent()
    {
        ActiveDocument = true;
        // Seeding the name here makes the first activation of the already open drawing a no-op.
        LastDocActivated = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
        
        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocCollectionActions;
    }
    void DocCollectionActions(object sender, DocumentCollectionEventArgs e)
    {
        if (e.Document == null)
        {
           // The stored name is kept, so returning to the same drawing later does not refresh.
           ActiveDocument = false;
        }
        else
        {
            // Example: switching from A to B refreshes, and activating B again does nothing.
            if (LastDocActivated != e.Document.Name)
            {
                ActiveDocument = true;
                LastDocActivated = e.Document.Name;
                RefreshPalette();
            }
        }
    }
    #endregion
    #region interactions to AutoCAD
    public virtual void ClosePalette(string commandName)
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Editor? ed = doc?.Editor;
        try
        {
            if (doc != null)
            {
                // The trailing newline submits the command like pressing Enter; echo is off.
                doc.SendStringToExecute($"{commandName}\n", true, false, false);
            }
        }
        catch (System.Exception ex)
        {
            ed?.WriteMessage("Error closing palette: " + ex.Message);
        }
    }

    #endregion

    #region Remove events
    void RemoveDocCollectionEvent()
    {
        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocCollectionActions;
    }

    #endregion
}
