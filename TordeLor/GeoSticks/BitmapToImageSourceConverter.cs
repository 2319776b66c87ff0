/*
 * Lets WPF bindings show a System.Drawing bitmap. Convert passes any Bitmap to a helper that
 * copies it through a GDI handle into a BitmapSource, and returns null for every other value, so
 * the bound image shows nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Converts a GDI bitmap (e.g. from resources) into a WPF image source.
    /// </summary>
    public class BitmapToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Bitmap bitmap)
            {
                return ConvertBitmapToImageSource(bitmap);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is one-way only.
            throw new NotSupportedException();
        }

        private static BitmapSource ConvertBitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a new GDI object for this copy; the finally block deletes it
            // whether or not the WPF conversion succeeds.
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // Release the GDI handle
                NativeMethods.DeleteObject(hBitmap);
            }
        }
    }
}
