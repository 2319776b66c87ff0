/*
 * Draws an AutoCAD entity as a transient graphic whose color follows mouse state. The wrapped
 * entity draws itself in both world and viewport drawing, while SubSetAttributes overrides its
 * color from two flags. _Highlighted is only read in this class and is set by callers; _clicked is
 * set by left-button input. After each button message the transient is updated so it is redrawn in
 * the new color.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System.Runtime.CompilerServices;
using System.Windows.Forms;   // For Cursor.Position
using System.Drawing;        // For Point


namespace TordeLor.Helpers
{
    public class SelectableTransient : Transient
    {
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;

        private short _selectedColor = 1;  // Red when clicked
        private short _highlightColor = 2; // Yellow when highlighted
        private short _normalColor;        // Original color

        public Entity _ent;

        public bool _Highlighted;
        public bool _clicked;

        public SelectableTransient(Entity ent)
        {
            _ent = ent;
        }

        /// <summary>
        /// Color choice: highlighted and clicked gives _selectedColor, highlighted alone gives
        /// _highlightColor, and anything else gives _normalColor. The clicked flag alone has no
        /// effect.
        /// </summary>
        protected override int SubSetAttributes(DrawableTraits traits)
        {
            ((SubEntityTraits)traits).Color = _Highlighted ?
                           (_clicked ? _selectedColor : _highlightColor)
                           : _normalColor;
            return 0;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
            _ent.ViewportDraw(vd);
        }

        protected override bool SubWorldDraw(WorldDraw wd)
        {
            _ent.WorldDraw(wd);
            return true;
        }

        protected override void OnDeviceInput(DeviceInputEventArgs e)
        {
            bool should_update = false;

            // A press marks the transient clicked only while it is highlighted, and a release
            // always clears the flag, so the selected color lasts only while the button is held.
            if (e.Message == WM_LBUTTONDOWN)
            {
                if (_Highlighted)
                {
                    _clicked = true;
                }
                else
                {
                    _clicked = false;
                }
                should_update = true;
            }
            else if (e.Message == WM_LBUTTONUP)
            {
                _clicked = false;
                should_update = true;
            }

            if (should_update)
            {
                TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
                ForceMessage();
            }

            base.OnDeviceInput(e); // Call base handler
        }

        private void ForceMessage()
        {
            Point cursorPos = Cursor.Position;
            Cursor.Position = new Point(cursorPos.X, cursorPos.Y);
        }
    }
}
