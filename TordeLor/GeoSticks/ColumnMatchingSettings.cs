/*
 * Holds user-editable, comma-separated header patterns for five import fields and picks an Excel
 * column for each of them. The Get...PatternsArray methods turn a pattern string into a trimmed
 * array, which callers pass with the sheet's header names to FindMatchingColumn. Matching tries a
 * case-insensitive exact match for every pattern before it tries any substring match, so pattern
 * order sets priority.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Settings for column matching patterns used when importing GeoSticks from Excel.
    /// Stores comma-separated pattern strings for each field.
    /// </summary>
    public class ColumnMatchingSettings : ObservableObject
    {
        /// <summary>
        /// These defaults apply until the user edits the strings; each setter raises change
        /// notification so bound text boxes update.
        /// </summary>
        private string _locationIdPatterns = "FID,ID,PointID,LocationID,GUID";
        private string _eastingPatterns = "X,Easting,E";
        private string _northingPatterns = "Y,Northing,N";
        private string _collarElevationPatterns = "Collar,Elevation,El,RL";
        private string _depthPatterns = "Depth,TotalDepth,Total_Depth,Depth_m,TD,DepthTo";

        public string LocationIdPatterns
        {
            get => _locationIdPatterns;
            set => SetProperty(ref _locationIdPatterns, value);
        }

        public string EastingPatterns
        {
            get => _eastingPatterns;
            set => SetProperty(ref _eastingPatterns, value);
        }

        public string NorthingPatterns
        {
            get => _northingPatterns;
            set => SetProperty(ref _northingPatterns, value);
        }

        public string CollarElevationPatterns
        {
            get => _collarElevationPatterns;
            set => SetProperty(ref _collarElevationPatterns, value);
        }

        public string DepthPatterns
        {
            get => _depthPatterns;
            set => SetProperty(ref _depthPatterns, value);
        }

        // Parsed pattern arrays (derived from comma-separated strings)
        public string[] GetLocationIdPatternsArray()
        {
            return ParsePatterns(LocationIdPatterns);
        }

        public string[] GetEastingPatternsArray()
        {
            return ParsePatterns(EastingPatterns);
        }

        public string[] GetNorthingPatternsArray()
        {
            return ParsePatterns(NorthingPatterns);
        }

        public string[] GetCollarElevationPatternsArray()
        {
            return ParsePatterns(CollarElevationPatterns);
        }

        public string[] GetDepthPatternsArray()
        {
            return ParsePatterns(DepthPatterns);
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops blanks, e.g. " X, ,Easting " gives ["X",
        /// "Easting"]. Null or whitespace gives an empty array, which FindMatchingColumn treats as
        /// no match.
        /// </summary>
        private string[] ParsePatterns(string patterns)
        {
            if (string.IsNullOrWhiteSpace(patterns))
                return Array.Empty<string>();

            return patterns.Split(',')
                .Select(p => p.Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToArray();
        }

        /// <summary>
        /// Find the first column that matches any of the patterns (case-insensitive contains match)
        /// </summary>
        /// <param name="availableColumns">List of column names from Excel</param>
        /// <param name="patterns">Patterns to match against</param>
        /// <returns>Matched column name or null if no match</returns>
        public static string FindMatchingColumn(IEnumerable<string> availableColumns, string[] patterns)
        {
            if (availableColumns == null || patterns == null || patterns.Length == 0)
                return null;

            // First try exact match (case-insensitive)
            foreach (var pattern in patterns)
            {
                var exactMatch = availableColumns.FirstOrDefault(col =>
                    string.Equals(col, pattern, StringComparison.OrdinalIgnoreCase));
                if (exactMatch != null)
                    return exactMatch;
            }

            // Then try contains match
            foreach (var pattern in patterns)
            {
                var containsMatch = availableColumns.FirstOrDefault(col =>
                    col.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0);
                if (containsMatch != null)
                    return containsMatch;
            }

            return null;
        }
    }
}
