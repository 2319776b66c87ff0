// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Colors): colours by index, by layer or by RGB.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByBlock = 192, ByLayer = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, None = 200 }

    public class Color
    {
        public ColorMethod ColorMethod { get; set; } = ColorMethod.ByLayer;
        public short ColorIndex { get; set; } = 256;
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public string ColorNameForDisplay => IsByLayer ? "ByLayer" : IsByBlock ? "ByBlock" : IsByAci ? ColorIndex.ToString() : $"{Red},{Green},{Blue}";
        public string ColorName => ColorNameForDisplay;
        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            var c = new Color { ColorMethod = method, ColorIndex = index };
            if (method == ColorMethod.ByLayer) c.ColorIndex = 256;
            if (method == ColorMethod.ByBlock) c.ColorIndex = 0;
            return c;
        }
        public static Color FromRgb(byte r, byte g, byte b) => new Color { ColorMethod = ColorMethod.ByColor, Red = r, Green = g, Blue = b, ColorIndex = -1 };
        public static Color FromColor(System.Drawing.Color c) => FromRgb(c.R, c.G, c.B);
        public static Color FromArgb(int argb)
        {
            var c = System.Drawing.Color.FromArgb(argb);
            return FromRgb(c.R, c.G, c.B);
        }

        public override bool Equals(object obj) =>
            obj is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.Red == Red && c.Green == Green && c.Blue == Blue;
        public override int GetHashCode() => ((int)ColorMethod * 397) ^ ColorIndex ^ (Red << 16) ^ (Green << 8) ^ Blue;
        public override string ToString() => ColorNameForDisplay;
    }

    public struct EntityColor
    {
        public short ColorIndex { get; set; }
        /// <summary>
        /// The method argument is ignored here, so no color method is kept, unlike AutoCAD's
        /// EntityColor, which keeps the method it is built with.
        /// </summary>
        public EntityColor(ColorMethod method, short index) { ColorIndex = index; }
    }
}
