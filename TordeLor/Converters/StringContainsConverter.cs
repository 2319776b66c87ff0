using System;
using System.Windows.Data;

#nullable disable

namespace TordeLor.Converters
{
    /// <summary>
    /// Converter that checks if a string value contains a specific substring (case-insensitive).
    /// Used for conditional visibility bindings in XAML.
    /// </summary>
    public class StringContainsConverter : IValueConverter
    {
        /// <summary>
        /// Converts a string value to a boolean based on whether it contains the parameter string.
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <param name="targetType">The target type (should be bool)</param>
        /// <param name="parameter">The substring to search for</param>
        /// <param name="culture">The culture info</param>
        /// <returns>True if the value contains the parameter (case-insensitive), false otherwise</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value or a missing parameter gives false, so a null binding hides the
            // bound element instead of throwing.
            if (value is string str && parameter is string searchString)
            {
                // Ordinal case-insensitive comparison, so the result does not change with the
                // current culture.
                return str.Contains(searchString, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Converts back (not supported for this converter)
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings may use this converter; a two-way binding throws here.
            throw new NotImplementedException();
        }
    }
}
