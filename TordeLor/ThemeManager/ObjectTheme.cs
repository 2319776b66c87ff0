using Autodesk.AutoCAD.Colors;

namespace TordeLor.ThemeManager
{
    /// <summary>
    /// What a theme keeps for one object: its style, layer and secondary style (code set or label
    /// style) handles as text, and the layer's colour, off and frozen states and the rebuild state.
    /// </summary>
    public class ObjectTheme
    {
        public string StyleHandle { get; set; }
        public string LayerHandle { get; set; }
        public string CodeSetHandle { get; set; }
        public Color LayerColor { get; set; }
        public bool LayerOff { get; set; }
        public bool LayerFrozen { get; set; }
        public bool AutoRebuild { get; set; }
    }
}
