// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.GraphicsInterface, .Internal): drawables and
// transient graphics are kept as a list; nothing is drawn.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : RXObject
    {
        public virtual ObjectId Id => ObjectId.Null;
        public virtual bool IsPersistent => false;
        protected virtual int SubSetAttributes(DrawableTraits traits) => 0;
        protected virtual bool SubWorldDraw(WorldDraw wd) => true;
        protected virtual void SubViewportDraw(ViewportDraw vd) { }
        public int SetAttributes(DrawableTraits traits) => SubSetAttributes(traits);
        public bool WorldDraw(WorldDraw wd) => SubWorldDraw(wd);
        public void ViewportDraw(ViewportDraw vd) => SubViewportDraw(vd);
    }

    public abstract class Transient : Drawable
    {
        protected virtual void OnDeviceInput(DeviceInputEventArgs e) { }
        public void RaiseDeviceInput(DeviceInputEventArgs e) => OnDeviceInput(e);
    }

    public class DeviceInputEventArgs : EventArgs
    {
        public int Message { get; }
        public DeviceInputEventArgs(int message) { Message = message; }
        public bool Handled { get; set; }
    }

    public abstract class DrawableTraits : RXObject { }
    public class SubEntityTraits : DrawableTraits
    {
        public short Color { get; set; }
        public ObjectId Layer { get; set; }
        public LineWeight LineWeight { get; set; }
    }
    public abstract class WorldDraw : RXObject { }
    public abstract class ViewportDraw : RXObject { }

    public enum TransientDrawingMode { DirectTopmost = 0, DirectShortTerm = 1, Highlight = 2, Main = 3, Sprite = 4, Contrast = 5, All = 6 }

    /// <summary>Keeps the transient graphics that are shown.</summary>
    public class TransientManager
    {
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();
        public List<Drawable> Shown { get; } = new List<Drawable>();
        /// <summary>
        /// This only records the drawable. Mode, subDrawingMode and viewportNumbers are ignored and
        /// nothing is displayed, unlike AutoCAD, which draws it in that mode.
        /// </summary>
        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            Shown.Add(drawable);
            return true;
        }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => Shown.Remove(drawable);
        /// <summary>
        /// This clears every shown drawable whatever the mode, whereas AutoCAD erases only those
        /// added in the given mode.
        /// </summary>
        public void EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers) => Shown.Clear();
        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers) { }
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void FlushGraphics() { }
        public static void SetFocusToDwgView() { }
        public static bool IsCommandActive(string name) => false;
    }
}
