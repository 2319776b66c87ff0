/*
 * Describes one rule that maps a source layer name, or a wildcard pattern of names, onto a target
 * layer, with bindable flags for how the rule was made and whether it may be removed. Matches
 * decides whether a given layer name falls under the rule, comparing case-insensitively either
 * exactly or through WildcardMatch. DisplayName and MappingType are computed from the other
 * properties, so the setters they depend on also raise change notifications for them.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.DrawingStandardizer
{
    /// <summary>
    /// Mapping between source layer and target layer
    /// </summary>
    public class LayerMapping : ObservableObject
    {
        private string sourceLayerName;

        private string targetLayerName;

        private bool isAutoMatched;

        private bool canBeRemoved;

        private bool isWildcard;

        private int matchedCount;

        public LayerMapping()
        {
            CanBeRemoved = true;
            IsAutoMatched = false;
            IsWildcard = false;
            MatchedCount = 0;
        }

        public LayerMapping(string sourceLayer, string targetLayer, bool autoMatched = false, bool isWildcard = false)
        {
            SourceLayerName = sourceLayer;
            TargetLayerName = targetLayer;
            IsAutoMatched = autoMatched;
            IsWildcard = isWildcard;
            CanBeRemoved = !autoMatched; // User mappings can be removed, auto-matched cannot
            MatchedCount = 0;
        }

        public string SourceLayerName
        {
            get { return sourceLayerName; }
            set
            {
                sourceLayerName = value;
                OnPropertyChanged(nameof(SourceLayerName));
                // DisplayName has no backing field, so bound views refresh it only because this
                // setter and the MatchedCount setter announce it.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string TargetLayerName
        {
            get { return targetLayerName; }
            set
            {
                targetLayerName = value;
                OnPropertyChanged(nameof(TargetLayerName));
            }
        }

        public bool IsAutoMatched
        {
            get { return isAutoMatched; }
            set
            {
                isAutoMatched = value;
                OnPropertyChanged(nameof(IsAutoMatched));
            }
        }

        public bool CanBeRemoved
        {
            get { return canBeRemoved; }
            set
            {
                canBeRemoved = value;
                OnPropertyChanged(nameof(CanBeRemoved));
            }
        }

        public bool IsWildcard
        {
            get { return isWildcard; }
            set
            {
                isWildcard = value;
                OnPropertyChanged(nameof(IsWildcard));
                OnPropertyChanged(nameof(MappingType));
            }
        }

        public int MatchedCount
        {
            get { return matchedCount; }
            set
            {
                matchedCount = value;
                OnPropertyChanged(nameof(MatchedCount));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Display name for the mapping
        /// </summary>
        public string DisplayName
        {
            // A wildcard rule with at least one match shows the count: source "*WALL*" with
            // MatchedCount 3 gives "*WALL* (3 matches)". Exact rules and unmatched wildcards show
            // the bare source name.
            get
            {
                if (IsWildcard && MatchedCount > 0)
                {
                    return $"{SourceLayerName} ({MatchedCount} matches)";
                }
                return SourceLayerName;
            }
        }

        /// <summary>
        /// Type description for display
        /// </summary>
        public string MappingType
        {
            get
            {
                // The checks run in this order, so a mapping that is both auto-matched and a
                // wildcard reads "Auto-matched *".
                if (IsAutoMatched) return "Auto-matched *";
                if (IsWildcard) return "Wildcard";
                return "Manual";
            }
        }

        /// <summary>
        /// Check if this mapping matches a layer name
        /// </summary>
        public bool Matches(string layerName)
        {
            // SourceLayerName must be non-null here, because both branches call methods on it.
            if (!IsWildcard)
            {
                return SourceLayerName.Equals(layerName, StringComparison.OrdinalIgnoreCase);
            }

            // Simple wildcard matching (* = any characters)
            return WildcardMatch(SourceLayerName, layerName);
        }

        /// <summary>
        /// Splits the pattern on '*' and finds each literal piece in order, each search starting
        /// where the previous piece ended. Empty pieces from leading, trailing or doubled stars are
        /// skipped. For pattern "A*B" and text "AxB", "A" is found at index 0 as the anchored first
        /// piece requires. Then "B" is found at index 2 and the text ends with it, so the result is
        /// true. A pattern of only "*" has no literal pieces and matches any text.
        /// </summary>
        private bool WildcardMatch(string pattern, string text)
        {
            string[] parts = pattern.Split(new[] { '*' }, StringSplitOptions.None);
            int position = 0;

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }

                int index = text.IndexOf(part, position, StringComparison.OrdinalIgnoreCase);

                // Without a leading star, the first piece has to sit at index 0; an occurrence
                // later in the text does not count.
                if (i == 0 && !pattern.StartsWith("*"))
                {
                    // First part must be at the start
                    if (index != 0)
                    {
                        return false;
                    }
                }
                else if (i == parts.Length - 1 && !pattern.EndsWith("*"))
                {
                    // Last part must be at the end
                    if (index == -1 || !text.EndsWith(part, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    // The position moves to the end-anchored occurrence rather than the first one
                    // found, so the last piece is taken from the end of the text.
                    index = text.Length - part.Length;
                }
                else if (index == -1)
                {
                    return false;
                }

                if (index != -1)
                {
                    position = index + part.Length;
                }
            }

            return true;
        }
    }
}
