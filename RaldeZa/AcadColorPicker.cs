/*
 * Implements an AutoCAD colour drop-down for WPF whose chosen colour lives in the two-way bindable
 * ColorValue string, in one of several forms: "#RRGGBB", "r,g,b", "ACI:n", a bare index, a preset
 * name, ByLayer or ByBlock. Each list entry stores its colour string in Tag, and its visible
 * content is a swatch plus a label built from that string. Choosing the "... Select Color" entry
 * opens AutoCAD's ColorDialog when the drop-down closes. The result is inserted as a custom entry
 * between the gray shades and that entry. Two flags stop the property callback and the selection
 * handler from re-triggering each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

namespace RaldeZa
{
    /// <summary>
    /// Colour values are never validated on input; any string that matches no Tag exactly is added
    /// and shown as a custom entry.
    /// </summary>
    public class AcadColorPicker : ComboBox
    {
        /// <summary>
        /// The default "#000000" is not the Tag of the preset Black entry, which is tagged "Black".
        /// On first load it therefore becomes a custom entry labelled "0,0,0". The default value
        /// does not raise OnColorValueChanged; the Loaded handler handles it instead.
        /// </summary>
        public static readonly DependencyProperty ColorValueProperty =
            DependencyProperty.Register(
                nameof(ColorValue),
                typeof(string),
                typeof(AcadColorPicker),
                new FrameworkPropertyMetadata(
                    "#000000",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnColorValueChanged));

        /// <summary>
        /// Set while the control writes ColorValue itself, so OnColorValueChanged skips
        /// UpdateDisplayFromColor and the selection is not reworked mid-update.
        /// </summary>
        private bool _isUpdatingColor = false;
        /// <summary>
        /// Set around programmatic SelectedItem changes so the SelectionChanged handler does not
        /// rebuild the item's content.
        /// </summary>
        private bool _isUpdatingSelection = false;
        /// <summary>
        /// Stays -1 until PopulateCommonColors runs, then points at the first slot of the custom
        /// block. After PopulateCommonColors it is 15. The first custom colour inserts a separator
        /// there and moves this index to 16, the first custom item.
        /// </summary>
        private int _customColorsStartIndex = -1;
        
        /// <summary>
        /// Builds the label for custom entries. Names and other plain text come back unchanged, and
        /// bare numbers are normalised, so "007" becomes "7". "ACI:30" becomes "30" and "r,g,b"
        /// stays as it is. A seven-character hex becomes decimal RGB, so "#FF8000" becomes
        /// "255,128,0".
        /// </summary>
        private string GetDisplayNameFromColorValue(string? colorValue)
        {
            if (string.IsNullOrEmpty(colorValue))
                return "";
                
            // Check if it's already a display name (not hex, not RGB, not ACI prefix)
            if (!colorValue.StartsWith("#") && !colorValue.Contains(",") && !colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
            {
                // Check if it's a color name (case-insensitive)
                var knownColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"#FF0000", "Red"}, {"#FFFF00", "Yellow"}, {"#00FF00", "Green"},
                    {"#00FFFF", "Cyan"}, {"#0000FF", "Blue"}, {"#FF00FF", "Magenta"},
                    {"#FFFFFF", "White"}, {"#000000", "Black"}, {"#808080", "Gray"},
                    {"#C0C0C0", "Light Gray"}, {"#404040", "Dark Gray"}
                };
                
                // Only the dictionary values, the names, are compared; the hex keys play no part
                // here.
                foreach (var color in knownColors.Values)
                {
                    if (string.Equals(color, colorValue, StringComparison.OrdinalIgnoreCase))
                        return colorValue;
                }
                
                // Check if it's a number (ACI color index)
                if (int.TryParse(colorValue, out int aciIndex))
                {
                    return aciIndex.ToString();
                }
                
                return colorValue;
            }
            
            // Handle ACI: prefix
            if (colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
            {
                return colorValue.Substring(4);
            }
            
            // If it's RGB format even with label, preserve RGB format (don't convert to name)
            if (colorValue.Contains(","))
            {
                return colorValue; // Keep RGB format for custom colors
            }
            
            // Handle hex format - show custom hex colors in RGB format
            if (colorValue.StartsWith("#") && colorValue.Length == 7)
            {
                // A string such as "#GG0000" makes Convert.ToInt32 throw, and the input is then
                // returned unchanged as the label.
                try
                {
                    string hex = colorValue.TrimStart('#');
                    int r = Convert.ToInt32(hex.Substring(0, 2), 16);
                    int g = Convert.ToInt32(hex.Substring(2, 2), 16);
                    int b = Convert.ToInt32(hex.Substring(4, 2), 16);
                    return $"{r},{g},{b}";
                }
                catch
                {
                    return colorValue;
                }
            }
            
            return colorValue;
        }
        
        /// <summary>
        /// Returns the swatch colour for any accepted form, or "" for ByLayer and ByBlock so no
        /// swatch is drawn. Checks run in order: hex, name, ByLayer/ByBlock, "r,g,b", "ACI:n", then
        /// a bare index. Anything left over, such as "1,2" or "ACI:x", ends as "#000000".
        /// </summary>
        private string GetHexFromColorValue(string? colorValue)
        {
            if (string.IsNullOrEmpty(colorValue))
                return "#000000";
                
            // If already Hex, return it
            if (colorValue.StartsWith("#") && colorValue.Length == 7)
                return colorValue;
                
            // Try to map common color names
            var namedColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"Red", "#FF0000"}, {"Yellow", "#FFFF00"}, {"Green", "#00FF00"},
                {"Cyan", "#00FFFF"}, {"Blue", "#0000FF"}, {"Magenta", "#FF00FF"},
                {"White", "#FFFFFF"}, {"Black", "#000000"}, {"Gray", "#808080"},
                {"Light Gray", "#C0C0C0"}, {"Dark Gray", "#404040"}
            };
            
            if (namedColors.TryGetValue(colorValue, out string? hex))
                return hex;
                
            // Check for ByLayer/ByBlock
            if (colorValue.Equals("ByLayer", StringComparison.OrdinalIgnoreCase) ||
                colorValue.Equals("ByBlock", StringComparison.OrdinalIgnoreCase))
                return ""; // Return empty to skip color indicator
                
            // Try to parse RGB format (r,g,b)
            if (colorValue.Contains(","))
            {
                try
                {
                    var parts = colorValue.Split(',');
                    if (parts.Length == 3 && 
                        int.TryParse(parts[0].Trim(), out int r) &&
                        int.TryParse(parts[1].Trim(), out int g) &&
                        int.TryParse(parts[2].Trim(), out int b))
                    {
                        // For example, "255,128,0" becomes "#FF8000".
                        return $"#{r:X2}{g:X2}{b:X2}";
                    }
                }
                catch { }
            }
            
            // Try to parse ACI number
            if (colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(colorValue.Substring(4), out int aciIndex))
                {
                    // Indices in the fallback table never reach the AutoCAD API. Other indices use
                    // Color.FromColorIndex, and if that throws the swatch falls back to mid gray.
                    if (AciColorFallback.TryGetValue(aciIndex, out string? fallback))
                        return fallback;
                    try
                    {
                        var color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)aciIndex);
                        return $"#{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
                    }
                    catch { return "#808080"; }
                }
            }
            
            // Try to parse as ACI index number
            if (int.TryParse(colorValue, out int aciCode))
            {
                // A bare number outside 0–255, such as "300", skips this block and yields
                // "#000000".
                if (aciCode >= 0 && aciCode <= 255)
                {
                    if (AciColorFallback.TryGetValue(aciCode, out string? fallback))
                        return fallback;
                    try
                    {
                        var color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)aciCode);
                        return $"#{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
                    }
                    catch { return "#808080"; }
                }
            }
            
            return "#000000";
        }
        
        /// <summary>
        /// Builds the AutoCAD Color used to seed the dialog. Malformed hex digits, or RGB parts
        /// above 255, throw here; OpenAcadColorDialog catches these. Names go through
        /// GetHexFromColorValue. ByLayer/ByBlock map to "" there, so null is returned. Unmatched
        /// text maps to "#000000" and so seeds black.
        /// </summary>
        private Autodesk.AutoCAD.Colors.Color? ConvertToAcadColor(string? colorValue)
        {
            if (string.IsNullOrEmpty(colorValue))
                return null;
                
            // Handle hex format
            if (colorValue.StartsWith("#") && colorValue.Length == 7)
            {
                string hex = colorValue.TrimStart('#');
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return Autodesk.AutoCAD.Colors.Color.FromRgb(r, g, b);
            }
            
            // Handle RGB format (r,g,b)
            if (colorValue.Contains(","))
            {
                var parts = colorValue.Split(',');
                // Only exactly three parts are converted. "1,2" falls through to
                // GetHexFromColorValue and becomes black.
                if (parts.Length == 3)
                {
                    byte r = byte.Parse(parts[0].Trim());
                    byte g = byte.Parse(parts[1].Trim());
                    byte b = byte.Parse(parts[2].Trim());
                    return Autodesk.AutoCAD.Colors.Color.FromRgb(r, g, b);
                }
            }
            
            // Handle ACI: prefix
            if (colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
            {
                if (short.TryParse(colorValue.Substring(4), out short aciCode))
                {
                    return Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, aciCode);
                }
            }
            
            // Try to parse as ACI index number (for direct numeric values)
            if (int.TryParse(colorValue, out int aciIndexDirect))
            {
                return Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)aciIndexDirect);
            }
            
            // Try to map named colors to hex, then convert
            string hexFromName = GetHexFromColorValue(colorValue);
            if (!string.IsNullOrEmpty(hexFromName) && hexFromName.StartsWith("#"))
            {
                string hex = hexFromName.TrimStart('#');
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return Autodesk.AutoCAD.Colors.Color.FromRgb(r, g, b);
            }
            
            return null;
        }
        
        /// <summary>
        /// Produces the string form stored in ColorValue and in custom Tags. The other helpers
        /// parse both forms back, so dialog results round-trip. ACI 1 gives "ACI:1". Every other
        /// colour method gives "r,g,b" from its components, such as "255,128,0".
        /// </summary>
        private string ConvertFromAcadColor(Autodesk.AutoCAD.Colors.Color color)
        {
            if (color == null)
                return "#000000";
                
            // ACI colors keep their index with the ACI: prefix
            if (color.ColorMethod == ColorMethod.ByAci)
            {
                return $"ACI:{color.ColorIndex}";
            }
            else
            {
                // Return RGB format for RGB colors
                return $"{color.Red},{color.Green},{color.Blue}";
            }
        }
        
        // ACI color index to hex fallback map for when AutoCAD conversion is unavailable
        private static readonly Dictionary<int, string> AciColorFallback = new()
        {
            { 1, "#FF0000" }, { 2, "#FFFF00" }, { 3, "#00FF00" }, { 4, "#00FFFF" },
            { 5, "#0000FF" }, { 6, "#FF00FF" }, { 7, "#FFFFFF" }, { 8, "#414141" },
            { 9, "#808080" }, { 10, "#FF0000" }, { 11, "#FF7F7F" }, { 12, "#CC0000" },
            { 30, "#FF7F00" }, { 40, "#FFBF00" }, { 50, "#FFFF00" }, { 60, "#BFFF00" },
            { 70, "#7FFF00" }, { 80, "#00FF00" }, { 90, "#00FF3F" }, { 100, "#00FF7F" },
            { 110, "#00FFBF" }, { 120, "#00FFFF" }, { 130, "#00BFFF" }, { 140, "#007FFF" },
            { 150, "#003FFF" }, { 160, "#0000FF" }, { 170, "#3F00FF" }, { 180, "#7F00FF" },
            { 190, "#BF00FF" }, { 200, "#FF00FF" }, { 210, "#FF00BF" }, { 220, "#FF007F" },
            { 230, "#FF003F" }, { 250, "#333333" }, { 251, "#676767" }, { 252, "#9B9B9B" },
            { 253, "#C8C8C8" }, { 254, "#FFFFFF" }, { 255, "#000000" }
        };

        /// <summary>
        /// Items are not filled here. That happens on Loaded, or on the first
        /// UpdateDisplayFromColor if ColorValue is set before the control loads.
        /// </summary>
        public AcadColorPicker()
        {
            // Not editable, so the only values typed into the box are those the list holds.
            IsEditable = false;
            IsReadOnly = false;
            // The user's choice is committed to ColorValue only when the drop-down closes, not on
            // SelectionChanged.
            DropDownClosed += AcadColorPicker_DropDownClosed;
            Loaded += AcadColorPicker_Loaded;
            SelectionChanged += AcadColorPicker_SelectionChanged;
        }

        public string? ColorValue
        {
            get => (string?)GetValue(ColorValueProperty);
            set => SetValue(ColorValueProperty, value);
        }

        /// <summary>
        /// Runs only for changes coming from outside, such as a binding. When the control writes
        /// the value itself under _isUpdatingColor, the list is left alone.
        /// </summary>
        private static void OnColorValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AcadColorPicker picker && !picker._isUpdatingColor)
            {
                picker.UpdateDisplayFromColor();
            }
        }

        /// <summary>
        /// Seeds the dialog with the current colour unless it is empty, ByLayer or ByBlock. If
        /// conversion fails, the dialog keeps its own default. Cancel leaves ColorValue unchanged.
        /// Any exception, including one from creating the dialog, is shown in a message box and not
        /// rethrown.
        /// </summary>
        private void OpenAcadColorDialog()
        {
            try
            {
                // Use AutoCAD's native ColorDialog
                var colorDialog = new Autodesk.AutoCAD.Windows.ColorDialog();

                // Set current color if available
                if (!string.IsNullOrEmpty(ColorValue) && 
                    !ColorValue.Equals("ByLayer", StringComparison.OrdinalIgnoreCase) &&
                    !ColorValue.Equals("ByBlock", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var acadColor = ConvertToAcadColor(ColorValue);
                        if (acadColor != null)
                        {
                            colorDialog.Color = acadColor;
                        }
                    }
                    catch
                    {
                        // If color conversion fails, dialog will use default
                    }
                }

                // ShowDialog returns a Windows Forms DialogResult, hence the comparison with
                // System.Windows.Forms.DialogResult.OK.
                if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var selectedColor = colorDialog.Color;
                    
                    string colorValue = ConvertFromAcadColor(selectedColor);
                    
                    // Add to custom colors if it's a new color (not in presets)
                    if (!ColorExistsInList(colorValue))
                    {
                        AddCustomColor(colorValue);
                    }
                    
                    // Set the new color value
                    _isUpdatingColor = true;
                    // The guard stops OnColorValueChanged from calling UpdateDisplayFromColor; the
                    // explicit call below does that under the selection guard instead.
                    ColorValue = colorValue;
                    _isUpdatingColor = false;
                    
                    // Update display to show the new color
                    _isUpdatingSelection = true;
                    UpdateDisplayFromColor();
                    _isUpdatingSelection = false;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show($"Error opening color dialog: {ex.Message}", 
                    "Color Picker Error", System.Windows.MessageBoxButton.OK, 
                    System.Windows.MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Tags are compared as exact strings, ignoring case only. "ACI:1" and "Red" count as
        /// different entries, and so do "255,0,0" and "255, 0, 0". Separators have no Tag and are
        /// skipped.
        /// </summary>
        private bool ColorExistsInList(string? colorValue)
        {
            foreach (var item in Items)
            {
                if (item is System.Windows.Controls.ComboBoxItem comboItem)
                {
                    var tag = comboItem.Tag as string;
                    if (tag != null && string.Equals(tag, colorValue, System.StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Counts ComboBoxItems from _customColorsStartIndex up to the next Separator. With no
        /// custom colours the first item there is the separator before "... Select Color", so the
        /// count is 0. After two insertions it is 2.
        /// </summary>
        private int GetCustomColorCount()
        {
            // Count custom colors between separator and ... Select Color
            if (_customColorsStartIndex < 0 || Items.Count == 0)
                return 0;
                
            int count = 0;
            for (int i = _customColorsStartIndex; i < Items.Count; i++)
            {
                if (Items[i] is System.Windows.Controls.Separator)
                    break; // Found separator before ... Select Color
                if (Items[i] is System.Windows.Controls.ComboBoxItem)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// An empty ColorValue returns early and leaves the current selection in place. Otherwise
        /// the entry whose Tag matches exactly is selected. A value with no matching Tag, such as
        /// "ACI:1", is first added as a custom entry labelled "1" and then selected.
        /// </summary>
        private void UpdateDisplayFromColor()
        {
            if (string.IsNullOrEmpty(ColorValue))
                return;
            
            // Ensure we have items loaded
            if (Items.Count == 0)
            {
                // Covers ColorValue being set by a binding before Loaded has filled the list.
                PopulateCommonColors();
            }
            
            // First try to find an exact match in existing items
            foreach (var item in Items)
            {
                if (item is ComboBoxItem comboItem)
                {
                    var tag = comboItem.Tag as string;
                    if (tag != null && string.Equals(tag, ColorValue, System.StringComparison.OrdinalIgnoreCase))
                    {
                        _isUpdatingSelection = true;
                        SelectedItem = comboItem;
                        _isUpdatingSelection = false;
                        return;
                    }
                }
            }
            
            // If not found, add as custom color (this handles colors from AutoCAD that aren't in preset list)
            // Only add if it's a valid color value
            if (!string.IsNullOrEmpty(ColorValue))
            {
                // AddCustomColor relies on _customColorsStartIndex. PopulateCommonColors above
                // guarantees it has been set before this point.
                AddCustomColor(ColorValue);
                
                // Now select the newly added custom color
                foreach (var item in Items)
                {
                    if (item is ComboBoxItem comboItem)
                    {
                        var tag = comboItem.Tag as string;
                        if (tag != null && string.Equals(tag, ColorValue, System.StringComparison.OrdinalIgnoreCase))
                        {
                            _isUpdatingSelection = true;
                            SelectedItem = comboItem;
                            _isUpdatingSelection = false;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the list only when it is empty. Reloading the control, for example when it moves
        /// between visual trees, keeps custom entries and the selection.
        /// </summary>
        private void AcadColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensure items are populated
            if (Items.Count == 0)
            {
                PopulateCommonColors();
                UpdateDisplayFromColor();
            }
        }

        /// <summary>
        /// Handles only user-driven selection. It replaces the chosen entry's content with a
        /// freshly built swatch and label from its Tag. The "SELECT" entry is excluded so its plain
        /// text stays. ColorValue is not written here.
        /// </summary>
        private void AcadColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isUpdatingSelection)
            {
                if (SelectedItem is ComboBoxItem comboItem)
                {
                    var colorValue = comboItem.Tag as string;
                    if (colorValue != null && colorValue != "SELECT")
                    {
                        // Update display to show color name with swatch
                        string displayName = GetDisplayNameFromColorValue(colorValue);
                        string hex = GetHexFromColorValue(colorValue);
                        
                        // Create color display
                        var colorDisplay = CreateColorDisplay(hex, displayName);
                        comboItem.Content = colorDisplay;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the user closes the list. Choosing "SELECT" opens the dialog; any other
        /// tagged entry writes its Tag to ColorValue under the colour guard, so the property
        /// callback does not reselect.
        /// </summary>
        private void AcadColorPicker_DropDownClosed(object? sender, EventArgs e)
        {
            if (SelectedItem is ComboBoxItem selectedItem)
            {
                string? colorValue = selectedItem.Tag as string;

                if (colorValue == "SELECT")
                {
                    // Open AutoCAD color dialog
                    OpenAcadColorDialog();
                    
                    // Reset selection after dialog closes
                    _isUpdatingSelection = true;
                    // Moves the selection off the "... Select Color" entry to the entry matching
                    // ColorValue. After Cancel that is the previous colour; after OK it is the new
                    // custom entry, already selected.
                    UpdateDisplayFromColor();
                    _isUpdatingSelection = false;
                }
                else if (colorValue != null)
                {
                    // Regular color selection - SelectedItem is the Tag value directly
                    _isUpdatingColor = true;
                    ColorValue = colorValue;
                    _isUpdatingColor = false;
                }
            }
        }

        /// <summary>
        /// Returns a horizontal panel: an optional 16×16 bordered swatch, then the label. An empty
        /// hex, as for ByLayer and ByBlock, gives text only. A string WPF's ColorConverter cannot
        /// parse makes the converter throw, and only the swatch is dropped.
        /// </summary>
        private StackPanel CreateColorDisplay(string? hexColor, string? displayName)
        {
            var panel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };

            // Color swatch (if hex color is valid)
            if (!string.IsNullOrEmpty(hexColor))
            {
                try
                {
                    var colorSwatch = new System.Windows.Controls.Border
                    {
                        Width = 16,
                        Height = 16,
                        Margin = new System.Windows.Thickness(2, 0, 5, 0),
                        BorderBrush = System.Windows.Media.Brushes.Black,
                        BorderThickness = new System.Windows.Thickness(1),
                        Background = new System.Windows.Media.SolidColorBrush(
                            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hexColor))
                    };
                    panel.Children.Add(colorSwatch);
                }
                catch
                {
                    // If color conversion fails, just skip the swatch
                }
            }

            // Text display
            var textBlock = new System.Windows.Controls.TextBlock
            {
                Text = displayName,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            panel.Children.Add(textBlock);

            return panel;
        }

        /// <summary>
        /// Clears everything, custom entries included, then builds ByLayer(0), ByBlock(1),
        /// separator(2), eight colours(3–10), separator(11), three grays(12–14), separator(15) and
        /// "... Select Color"(16). Preset Tags are names, not hex values.
        /// </summary>
        private void PopulateCommonColors()
        {
            Items.Clear();

            // ByLayer and ByBlock (at top, single entries)
            AddColorItem("ByLayer", "ByLayer");
            AddColorItem("ByBlock", "ByBlock");
            
            // Separator after ByLayer/ByBlock
            Items.Add(new System.Windows.Controls.Separator());
            
            // Common colors
            AddColorItem("Red", "Red");
            AddColorItem("Yellow", "Yellow");
            AddColorItem("Green", "Green");
            AddColorItem("Cyan", "Cyan");
            AddColorItem("Blue", "Blue");
            AddColorItem("Magenta", "Magenta");
            AddColorItem("White", "White");
            AddColorItem("Black", "Black");
            
            // Separator before gray shades
            Items.Add(new System.Windows.Controls.Separator());
            
            AddColorItem("Gray", "Gray");
            AddColorItem("Light Gray", "Light Gray");
            AddColorItem("Dark Gray", "Dark Gray");

            // Track where custom colors should be inserted (after Dark Gray, before separator)
            _customColorsStartIndex = Items.Count;

            // Separator before ... Select Color
            Items.Add(new System.Windows.Controls.Separator());
            
            // ... Select Color option at bottom
            var selectItem = new ComboBoxItem();
            selectItem.Content = "... Select Color";
            // "SELECT" is the marker the DropDownClosed and SelectionChanged handlers test for; it
            // is not a colour.
            selectItem.Tag = "SELECT";
            Items.Add(selectItem);
        }

        /// <summary>
        /// Appends at the end of Items, so call order fixes the on-screen order. The swatch comes
        /// from GetHexFromColorValue, so ByLayer and ByBlock get none.
        /// </summary>
        private void AddColorItem(string displayName, string colorValue)
        {
            var item = new ComboBoxItem();
            
            // Create color display with swatch
            string hex = GetHexFromColorValue(colorValue);
            var colorDisplay = CreateColorDisplay(hex, displayName);
            item.Content = colorDisplay;
            item.Tag = colorValue;
            
            Items.Add(item);
        }
        
        /// <summary>
        /// Requires PopulateCommonColors to have run, since it inserts at _customColorsStartIndex.
        /// It does nothing when the Tag already exists. Each new colour goes to the top of the
        /// custom block, so the newest appears first.
        /// </summary>
        private void AddCustomColor(string colorValue)
        {
            // Check if color already exists in list
            if (ColorExistsInList(colorValue))
                return;
            
            // Insert custom colors before the separator and ... Select Color
            int insertIndex = _customColorsStartIndex;
            
            // If this is the first custom color, add a separator first
            if (GetCustomColorCount() == 0)
            {
                var separator = new System.Windows.Controls.Separator();
                // Adds the separator between Dark Gray and the custom block only once; later
                // custom colours find a non-zero count and skip this.
                Items.Insert(insertIndex, separator);
                insertIndex++;
                _customColorsStartIndex++; // Update index since we inserted separator
            }
            
            var item = new ComboBoxItem();
            
            // Create color display with swatch
            string displayName = GetDisplayNameFromColorValue(colorValue);
            string hex = GetHexFromColorValue(colorValue);
            var colorDisplay = CreateColorDisplay(hex, displayName);
            item.Content = colorDisplay;
            // The Tag keeps the raw colour string. ColorExistsInList and UpdateDisplayFromColor
            // later match ColorValue against this exact text.
            item.Tag = colorValue;
            
            Items.Insert(insertIndex, item);
        }
    }
}
