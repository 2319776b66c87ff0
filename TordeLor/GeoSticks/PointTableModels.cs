/*
 * Checks a point table loaded as a DataTable before import and collects the problems into a result
 * object. ValidatePointTable stops early on empty data, an invalid definition, or any missing
 * required column. Otherwise it runs the location ID check and one numeric check per coordinate
 * column, each appending messages to the shared result. IsValid is set from the error list alone,
 * and the code here adds no warnings. GetSummaryMessage turns the result into a one-line status
 * text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Result of point table validation
    /// </summary>
    public class PointTableValidationResult
    {
        /// <summary>
        /// List of error messages that prevent import
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// List of warning messages (informational)
        /// </summary>
        public List<string> Warnings { get; set; } = new List<string>();

        /// <summary>
        /// Indicates if validation passed without errors
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Indicates if there are any warnings
        /// </summary>
        public bool HasWarnings => Warnings.Count > 0;

        /// <summary>
        /// Indicates if there are any errors
        /// </summary>
        public bool HasErrors => Errors.Count > 0;

        /// <summary>
        /// Total count of issues (errors + warnings)
        /// </summary>
        public int TotalIssues => Errors.Count + Warnings.Count;
    }

    /// <summary>
    /// Validates point table data before import
    /// </summary>
    public static class PointTableValidator
    {
        /// <summary>
        /// Validates point table data against definition and checks for common issues
        /// </summary>
        public static PointTableValidationResult ValidatePointTable(DataTable data, GeoStickPointTableDefinition definition)
        {
            // IsValid starts false and is set true only at the end, when no error was added.
            var result = new PointTableValidationResult();

            // Check if data is empty
            if (data == null || data.Rows.Count == 0)
            {
                result.Errors.Add("No data found in the point table.");
                result.IsValid = false;
                return result;
            }

            // Check if definition is valid
            if (definition == null || !definition.IsValid)
            {
                // An empty table is reported before the definition is examined, so when both
                // problems occur only the data error appears.
                result.Errors.Add("Point table definition is invalid.");
                result.IsValid = false;
                return result;
            }

            // Check required columns exist
            if (!data.Columns.Contains(definition.LocationIdColumn))
            {
                // All five column checks run before stopping, so every missing column is listed in
                // a single pass.
                result.Errors.Add($"Column '{definition.LocationIdColumn}' not found in data.");
            }

            if (!data.Columns.Contains(definition.EastingColumn))
            {
                result.Errors.Add($"Column '{definition.EastingColumn}' not found in data.");
            }

            if (!data.Columns.Contains(definition.NorthingColumn))
            {
                result.Errors.Add($"Column '{definition.NorthingColumn}' not found in data.");
            }

            if (!data.Columns.Contains(definition.CollarElevationColumn))
            {
                result.Errors.Add($"Column '{definition.CollarElevationColumn}' not found in data.");
            }

            if (!data.Columns.Contains(definition.DepthColumn))
            {
                result.Errors.Add($"Column '{definition.DepthColumn}' not found in data.");
            }

            // If required columns are missing, stop here
            if (result.HasErrors)
            {
                // The row checks index rows by these column names, and DataRow throws for an
                // unknown column, so they run only when all five columns exist.
                result.IsValid = false;
                return result;
            }

            // Validate Location IDs for duplicates and empties
            ValidateLocationIdUniqueness(data, definition.LocationIdColumn, result);

            // Validate numeric columns contain valid numbers
            ValidateNumericColumn(data, definition.EastingColumn, "Easting", result);
            ValidateNumericColumn(data, definition.NorthingColumn, "Northing", result);
            ValidateNumericColumn(data, definition.CollarElevationColumn, "Collar Elevation", result);
            ValidateNumericColumn(data, definition.DepthColumn, "Depth", result);

            // Set overall validity
            result.IsValid = !result.HasErrors;
            
            return result;
        }

        private static void ValidateLocationIdUniqueness(DataTable data, string locationIdColumn, PointTableValidationResult result)
        {
            // Comparison ignores case and the IDs are trimmed first, so "BH01", " bh01 " and "BH01
            // " count as the same ID.
            var locationIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var duplicates = new List<string>();
            // Row numbers in messages are 1-based positions in data.Rows.
            int rowNumber = 1;

            foreach (DataRow row in data.Rows)
            {
                // A DBNull cell turns into an empty string here, so it is reported as an empty ID.
                string locationId = row[locationIdColumn]?.ToString()?.Trim();

                if (string.IsNullOrWhiteSpace(locationId))
                {
                    result.Errors.Add($"Row {rowNumber}: Location ID is empty or contains only whitespace.");
                }
                else if (!locationIds.Add(locationId))
                {
                    // Location ID already exists
                    if (!duplicates.Contains(locationId))
                    {
                        // Each duplicate ID is listed once, however many times it repeats.
                        duplicates.Add(locationId);
                    }
                }

                rowNumber++;
            }

            if (duplicates.Count > 0)
            {
                // At most ten IDs are named. With 13 duplicates the message lists ten and adds "
                // ... and 3 more".
                string duplicatesList = string.Join(", ", duplicates.Take(10));
                if (duplicates.Count > 10)
                {
                    duplicatesList += $" ... and {duplicates.Count - 10} more";
                }
                result.Errors.Add($"Duplicate Location IDs found: {duplicatesList}");
            }
        }

        private static void ValidateNumericColumn(DataTable data, string columnName, string columnDisplayName, PointTableValidationResult result)
        {
            var nonNumericRows = new List<int>();
            int rowNumber = 1;

            foreach (DataRow row in data.Rows)
            {
                object value = row[columnName];
                
                if (value == null || value == DBNull.Value)
                {
                    // Null and DBNull cells count as non-numeric. The counter still advances
                    // before continue so that later row numbers stay aligned.
                    nonNumericRows.Add(rowNumber);
                    rowNumber++;
                    continue;
                }

                string strValue = value.ToString()?.Trim();
                
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    nonNumericRows.Add(rowNumber);
                    rowNumber++;
                    continue;
                }

                // double.TryParse uses the current culture, so decimal and group separators follow
                // the machine settings.
                if (!double.TryParse(strValue, out _))
                {
                    nonNumericRows.Add(rowNumber);
                }

                rowNumber++;
            }

            if (nonNumericRows.Count > 0)
            {
                // Only the first ten row numbers are spelled out, followed by a count of the rest.
                string rowsList = string.Join(", ", nonNumericRows.Take(10).Select(r => r.ToString()));
                if (nonNumericRows.Count > 10)
                {
                    rowsList += $" ... and {nonNumericRows.Count - 10} more rows";
                }
                // Adds one error per column, so a table with bad values in both Easting and Depth
                // gets two messages.
                result.Errors.Add($"{columnDisplayName} column contains non-numeric values at rows: {rowsList}");
            }
        }

        /// <summary>
        /// Gets a user-friendly summary of validation results
        /// </summary>
        public static string GetSummaryMessage(PointTableValidationResult result)
        {
            // IsValid is checked first, so a result marked valid returns the pass text even if it
            // has warnings.
            if (result.IsValid)
            {
                return "? All validation checks passed";
            }

            if (result.HasErrors && result.HasWarnings)
            {
                return $"? {result.Errors.Count} error(s) and {result.Warnings.Count} warning(s) found";
            }
            else if (result.HasErrors)
            {
                return $"? {result.Errors.Count} error(s) found";
            }
            else if (result.HasWarnings)
            {
                return $"? {result.Warnings.Count} warning(s) found";
            }
            
            // Reached when IsValid is false but both lists are empty, as in a freshly created
            // result.
            return "Unknown validation state";
        }
    }
}
