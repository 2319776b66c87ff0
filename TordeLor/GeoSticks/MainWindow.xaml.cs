/*
 * Declares the Windows GDI DeleteObject call, which releases a GDI object handle, such as a bitmap
 * handle, and returns false on failure.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;

namespace TordeLor.GeoSticks
{
    [SupportedOSPlatform("windows")]
    internal static class NativeMethods
    {
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
