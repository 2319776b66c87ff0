using System.Collections.Generic;
using System.Text.Json;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Configuration for saving/loading layer and style mappings
    /// </summary>
    public class StandardizationConfig
    {
        /// <summary>
        /// Version is written with each saved file; nothing here reads it back to choose a format.
        /// </summary>
        public string Version { get; set; } = "1.0";
        /// <summary>
        /// Nullable because a config can be saved without a standard drawing being chosen.
        /// </summary>
        public string? StandardDrawingPath { get; set; }

        /// <summary>
        /// Lists start empty so that a JSON file with no entry for a style type still gives a
        /// usable list rather than null.
        /// </summary>
        public List<LayerMappingData> LayerMappings { get; set; } = new();
        public List<DimStyleMappingData> DimStyleMappings { get; set; } = new();
        public List<TextStyleMappingData> TextStyleMappings { get; set; } = new();
        public List<MLeaderStyleMappingData> MLeaderStyleMappings { get; set; } = new();
        public List<TableStyleMappingData> TableStyleMappings { get; set; } = new();
    }

    /// <summary>
    /// Saved layer mapping data
    /// </summary>
    public class LayerMappingData
    {
        /// <summary>
        /// Stores only the fields needed to rebuild a mapping; CanBeRemoved and match counts are
        /// not saved.
        /// </summary>
        public string SourceLayerName { get; set; }
        public string TargetLayerName { get; set; }
        public bool IsAutoMatched { get; set; }
        public bool IsWildcard { get; set; }
    }

    /// <summary>
    /// Saved dimension style mapping data
    /// </summary>
    public class DimStyleMappingData
    {
        public string SourceStyleName { get; set; }
        public string TargetStyleName { get; set; }
    }

    /// <summary>
    /// Saved text style mapping data
    /// </summary>
    public class TextStyleMappingData
    {
        public string SourceStyleName { get; set; }
        public string TargetStyleName { get; set; }
    }

    /// <summary>
    /// Saved multileader style mapping data
    /// </summary>
    public class MLeaderStyleMappingData
    {
        public string SourceStyleName { get; set; }
        public string TargetStyleName { get; set; }
    }

    /// <summary>
    /// Saved table style mapping data
    /// </summary>
    public class TableStyleMappingData
    {
        public string SourceStyleName { get; set; }
        public string TargetStyleName { get; set; }
    }
}
