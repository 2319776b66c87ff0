// The LanleLin classes built beside TelnoNo's library (PaletteSetWithCloseEvent, IntersectionStatic,
// CogoPointTableStatic) and the helper classes the plug-in names in LanleLin, seen from every part.
global using LanleLin;
