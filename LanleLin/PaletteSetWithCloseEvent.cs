/*
 * Adds PaletteSetClosed and PaletteSetOpened events to PaletteSet, driven by StateChanged, which
 * each constructor hooks through Init. Show raises PaletteSetOpened at once; Hide records the
 * rolled-up flag and defers to the next application Idle, where PaletteSetClosed is raised only if
 * the set is invisible and was not rolled up.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using System;
using Acad = Autodesk.AutoCAD.ApplicationServices;

namespace LanleLin
{
  public class PaletteSetWithCloseEvent : PaletteSet
  {
    private bool initialized = false;
    private bool idleHandled = false;
    private bool wasRolledUp = false;

    public PaletteSetWithCloseEvent(string showCommand) : base(showCommand)
    {
      Init();
    }

    public PaletteSetWithCloseEvent(string showCommand, Guid guid) : base(showCommand, guid)
    {
      Init();
    }

    public PaletteSetWithCloseEvent(string Name, string showCommand, Guid guid) : base(Name, showCommand, guid)
    {
      Init();
    }

    protected void Init()
    {
      if (!initialized)
      {
        initialized = true;
        this.StateChanged += stateChanged;
      }
    }
    /// <summary>
    /// Event when the palette set is closed
    /// </summary>
    public event EventHandler PaletteSetClosed;

    /// <summary>
    /// Event when the palette set is opened
    /// </summary>
    public event EventHandler PaletteSetOpened;

    private void stateChanged(object sender, PaletteSetStateEventArgs e)
    {
      // idleHandled stops repeated Hide notifications from attaching onIdle more than once before
      // it runs.
      if (!idleHandled &&
          e.NewState == StateEventIndex.Hide)
      {
        idleHandled = true;
        // Captured at Hide time so onIdle can tell a roll-up from a close; a set that was rolled
        // up never raises PaletteSetClosed.
        this.wasRolledUp = this.RolledUp;
        Acad.Application.Idle += onIdle;
      }
      else if (e.NewState == StateEventIndex.Show)
      {
        idleHandled = false;
        Acad.Application.Idle -= onIdle;
        OnPaletteSetOpened();
      }
    }

    private void onIdle(object sender, EventArgs e)
    {
      try
      {
        // Detaches itself first so the check runs once per Hide, and clears idleHandled so the
        // next Hide can schedule it again.
        Acad.Application.Idle -= onIdle;
        idleHandled = false;
        if (!this.Visible &&
            !this.wasRolledUp)
        {
          OnPaletteSetClosed();
        }
      }
      catch (Exception ex)
      {
        Document doc = Acad.Application.DocumentManager.MdiActiveDocument;
        if (doc != null)
        {
          Editor ed = doc.Editor;
          ed.WriteMessage("Error closing palette: " + ex.Message);
        }
      }
    }

    protected virtual void OnPaletteSetClosed()
    {
      if (PaletteSetClosed != null) PaletteSetClosed(this, EventArgs.Empty);
    }

    protected virtual void OnPaletteSetOpened()
    {
      if (PaletteSetOpened != null) PaletteSetOpened(this, EventArgs.Empty);
    }
  }
}
