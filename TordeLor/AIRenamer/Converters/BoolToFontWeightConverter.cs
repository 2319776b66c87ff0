/*
 * Maps a bound bool to a font weight for one-way bindings; converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TordeLor.AIRenamer.Converters
{
    public class BoolToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true gives Bold; false, null or any non-bool value gives Normal.
            return (value is bool b && b) ? FontWeights.Bold : FontWeights.Normal;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
