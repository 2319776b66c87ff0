// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Windows): palette sets keep their state (name,
// size, visibility, added visuals) and show nothing; context menus are kept so their items can be clicked.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 16,
        ShowTabForSingle = 64, UsePaletteNameAsTitleForSingle = 128, PauseAutoRollupForChildModalDialog = 1024, SingleRowDock = 4096,
        NoTitleBar = 32768, SingleColDock = 8192
    }

    public enum StateEventIndex { Show = 0, Hide = 1, ThemeChange = 2, FocusGiven = 3, SizeChange = 4, ShowTitleBarIcon = 5 }

    [Flags] public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }

    public class PaletteSetStateEventArgs : EventArgs
    {
        public StateEventIndex NewState { get; }
        public PaletteSetStateEventArgs(StateEventIndex state) { NewState = state; }
    }

    public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);

    public class Palette
    {
        public string Name { get; set; }
        public object Content { get; internal set; }
    }

    public class PaletteSet : IDisposable
    {
        private bool visible;
        public PaletteSet(string showCommand) : this(showCommand, showCommand, Guid.Empty) { }
        public PaletteSet(string showCommand, Guid guid) : this(showCommand, showCommand, guid) { }
        public PaletteSet(string name, string showCommand, Guid guid) { Name = name; ShowCommand = showCommand; Id = guid; }

        public string Name { get; set; }
        public string ShowCommand { get; }
        public Guid Id { get; }
        public PaletteSetStyles Style { get; set; }
        public Size Size { get; set; } = new Size(300, 400);
        public Size MinimumSize { get; set; }
        public DockSides Dock { get; set; }
        public DockSides DockEnabled { get; set; }
        public bool KeepFocus { get; set; }
        public bool RolledUp { get; set; }
        public bool AutoRollUp { get; set; }
        public double Opacity { get; set; } = 100;
        public string Text { get; set; }
        public Icon Icon { get; set; }
        public bool IsDisposed { get; private set; }
        public List<Palette> Palettes { get; } = new List<Palette>();
        public int Count => Palettes.Count;
        public Palette this[int index] => Palettes[index];
        private Point location;

        public event PaletteSetStateEventHandler StateChanged;
        public event EventHandler Load;
        public event EventHandler SizeChanged;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                StateChanged?.Invoke(this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
            }
        }

        /// <summary>
        /// The scroll flag is ignored in this stub; AutoCAD uses it to decide whether the palette's
        /// content scrolls.
        /// </summary>
        public Palette AddVisual(string name, System.Windows.Media.Visual control) => AddVisual(name, control, true);
        public Palette AddVisual(string name, System.Windows.Media.Visual control, bool bAutoScroll)
        {
            var p = new Palette { Name = name, Content = control };
            Palettes.Add(p);
            return p;
        }
        public Palette Add(string name, System.Windows.Forms.Control control)
        {
            var p = new Palette { Name = name, Content = control };
            Palettes.Add(p);
            return p;
        }
        /// <summary>
        /// Both overloads are empty here; in AutoCAD they make the given palette the active tab of
        /// the set.
        /// </summary>
        public void Activate(int index) { }
        public void Activate(Palette palette) { }
        public Point GetLocation() => location;
        public void SetLocation(Point point) => location = point;
        public Size GetSize() => Size;
        public void SetSize(Size size) => Size = size;
        public void CopyTo(Palette[] array, int index) => Palettes.CopyTo(array, index);
        public void Close() => Visible = false;
        public virtual void Dispose() { IsDisposed = true; visible = false; }
    }

    public class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public MenuItem(string value, Icon icon) { Text = value; }
        public string Text { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public bool Visible { get; set; } = true;
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
        public event EventHandler Click;
        /// <summary>Stand-in only: what a click on the item does in the host.</summary>
        public void PerformClick() { if (Enabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class MenuItemCollection : List<MenuItem> { }

    public class ContextMenuExtension
    {
        public string Title { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
        public event EventHandler Popup;
    }

    public class ColorDialog
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public bool IncludeByBlockByLayer { get; set; }
        /// <summary>
        /// Always gives Cancel without showing anything, so Color keeps its value; AutoCAD shows
        /// its color dialog and returns the user's choice.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.Cancel;
        public System.Windows.Forms.DialogResult ShowModal() => ShowDialog();
    }

    public class Window
    {
        public IntPtr Handle { get; } = IntPtr.Zero;
        public string Text { get; set; } = "AutoCAD";
        public static Window GetWindow(IntPtr handle) => new Window();
        public System.Windows.Forms.IWin32Window GetWindow() => null;
        public bool Visible { get; set; } = true;
    }
}

namespace Autodesk.AutoCAD.Windows.Data { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Windows.ToolPalette { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Publishing { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.PlottingServices { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.LayerManager { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.GraphicsSystem { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.IO { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Gis.Map { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.DatabaseServices.Filters { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.DatabaseServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.ApplicationServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.PropertyData { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.PropertyData.DatabaseServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.Geometry { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.DataShortcuts { internal static class NamespaceMarker { } }
