using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;

namespace RaldeZa
{
    /// <summary>
    /// Custom WPF ComboBox control that replicates AutoCAD's LineWeight dropdown functionality.
    /// Displays standard AutoCAD lineweight values including ByLayer, ByBlock, and Default.
    /// </summary>
    public class AcadLineWeightPicker : ComboBox
    {
        #region Dependency Properties
        
        /// <summary>
        /// Dependency property for the selected lineweight value.
        /// Two-way binding so changes from codebehind or XAML bindings are reflected.
        /// </summary>
        public static readonly DependencyProperty SelectedLineWeightValueProperty =
            DependencyProperty.Register("SelectedLineWeightValue", 
                typeof(double), 
                typeof(AcadLineWeightPicker),
                new FrameworkPropertyMetadata(-1.0, 
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedLineWeightValueChanged));

        #endregion

        #region Fields

        /// <summary>
        /// Set while one side of the two-way link is being written, so the other side's handler
        /// skips its write-back. Without it, setting the property would change the selection, and
        /// that change would set the property again.
        /// </summary>
        private bool _isUpdating = false;

        #endregion

        #region Constructor

        public AcadLineWeightPicker()
        {
            // Set ComboBox properties to be non-editable and read-only
            IsEditable = false;
            // This pairs with IsEditable = false. The user can only pick from the list, so every
            // selection is a LineWeightItem.
            IsReadOnly = true;
            
            // Populate the lineweight values when the control loads
            Loaded += AcadLineWeightPicker_Loaded;
            
            // Listen for selection changes to update the dependency property
            SelectionChanged += AcadLineWeightPicker_SelectionChanged;
        }

        private void AcadLineWeightPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-parented or re-shown. Filling the list
            // only when it is empty keeps the items from being duplicated.
            if (Items.Count == 0)
            {
                PopulateLineWeights();
            }
        }
        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the selected lineweight value (in millimeters).
        /// -1 = ByLayer, -2 = ByBlock, -3 = Default, otherwise the lineweight in mm.
        /// </summary>
        public double SelectedLineWeightValue
        {
            get { return (double)GetValue(SelectedLineWeightValueProperty); }
            set { SetValue(SelectedLineWeightValueProperty, value); }
        }

        #endregion

        #region Property Changed Handler

        private static void OnSelectedLineWeightValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The flag is set when SelectionChanged wrote this value. In that case the selection
            // already matches, so nothing is re-applied.
            if (d is AcadLineWeightPicker picker && !picker._isUpdating)
            {
                picker.UpdateSelection();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Populates the ComboBox with standard AutoCAD lineweight values.
        /// </summary>
        private void PopulateLineWeights()
        {
            // Clearing first means this call always leaves exactly the fixed list, whatever was
            // there before.
            Items.Clear();
            
            // The returned collection is copied item by item into Items rather than used as
            // ItemsSource. Items therefore stays directly editable and checkable through
            // Items.Count.
            var allLineWeights = GetAllLineWeights();
            foreach (var lw in allLineWeights)
            {
                Items.Add(lw);
            }
            
            // Set initial selection to match the current property value
            if (Items.Count > 0)
                UpdateSelection();
        }

        /// <summary>
        /// Gets all available AutoCAD lineweight values.
        /// Includes ByLayer, ByBlock, Default, and all standard lineweight values.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LineWeightItem> GetAllLineWeights()
        {
            // List order is display order. ByLayer must stay at index 0, because the no-match
            // path in UpdateSelection selects index 0 as ByLayer. The NumericValue of each entry must match DoubleToLineWeight and
            // LineWeightToDouble, so a change here needs the same change in both methods.
            return new System.Collections.ObjectModel.ObservableCollection<LineWeightItem>
            {
                new LineWeightItem { LineWeightEnum = LineWeight.ByLayer, NumericValue = -1.0, DisplayName = "ByLayer" },
                new LineWeightItem { LineWeightEnum = LineWeight.ByBlock, NumericValue = -2.0, DisplayName = "ByBlock" },
                new LineWeightItem { LineWeightEnum = LineWeight.ByLineWeightDefault, NumericValue = -3.0, DisplayName = "Default" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight000, NumericValue = 0.0, DisplayName = "0.00 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight005, NumericValue = 0.05, DisplayName = "0.05 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight009, NumericValue = 0.09, DisplayName = "0.09 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight013, NumericValue = 0.13, DisplayName = "0.13 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight015, NumericValue = 0.15, DisplayName = "0.15 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight018, NumericValue = 0.18, DisplayName = "0.18 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight020, NumericValue = 0.20, DisplayName = "0.20 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight025, NumericValue = 0.25, DisplayName = "0.25 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight030, NumericValue = 0.30, DisplayName = "0.30 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight035, NumericValue = 0.35, DisplayName = "0.35 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight040, NumericValue = 0.40, DisplayName = "0.40 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight050, NumericValue = 0.50, DisplayName = "0.50 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight053, NumericValue = 0.53, DisplayName = "0.53 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight060, NumericValue = 0.60, DisplayName = "0.60 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight070, NumericValue = 0.70, DisplayName = "0.70 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight080, NumericValue = 0.80, DisplayName = "0.80 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight090, NumericValue = 0.90, DisplayName = "0.90 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight100, NumericValue = 1.00, DisplayName = "1.00 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight106, NumericValue = 1.06, DisplayName = "1.06 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight120, NumericValue = 1.20, DisplayName = "1.20 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight140, NumericValue = 1.40, DisplayName = "1.40 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight158, NumericValue = 1.58, DisplayName = "1.58 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight200, NumericValue = 2.00, DisplayName = "2.00 mm" },
                new LineWeightItem { LineWeightEnum = LineWeight.LineWeight211, NumericValue = 2.11, DisplayName = "2.11 mm" }
            };
        }

        /// <summary>
        /// Updates the ComboBox selection to match the dependency property value.
        /// </summary>
        private void UpdateSelection()
        {
            // The flag stops SelectionChanged from writing the matched item's value back into the
            // property while the selection is moved.
            _isUpdating = true;
            
            foreach (var item in Items)
            {
                // A tolerance is used because values like 0.05 or 0.53 are not exact in binary.
                // The closest neighbours differ by 0.02 (0.13 and 0.15, 0.18 and 0.20), so a 0.001
                // window matches at most one item.
                if (item is LineWeightItem lwItem && 
                    Math.Abs(lwItem.NumericValue - SelectedLineWeightValue) < 0.001)
                {
                    SelectedItem = lwItem;
                    // The early return skips the reset at the end, so the flag is cleared here as
                    // well.
                    _isUpdating = false;
                    return;
                }
            }
            
            // If no match found, select the first item (ByLayer)
            if (Items.Count > 0)
                SelectedIndex = 0;
                
            _isUpdating = false;
        }

        /// <summary>
        /// Handles selection changes in the ComboBox to update the stored lineweight value.
        /// </summary>
        private void AcadLineWeightPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user or list-driven selection changes reach the property. Changes made inside
            // UpdateSelection are skipped by the flag.
            if (!_isUpdating && SelectedItem is LineWeightItem lwItem)
            {
                _isUpdating = true;
                // The flag is raised around this write so OnSelectedLineWeightValueChanged does
                // not call UpdateSelection for a value that came from the selection.
                SelectedLineWeightValue = lwItem.NumericValue;
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Converts a double value to a LineWeight enum (matched within a tolerance of 0.001).
        /// </summary>
        public static LineWeight DoubleToLineWeight(double value)
        {
            // The same 0.001 tolerance as UpdateSelection is used, so any value the picker accepts
            // also converts here. The -1, -2 and -3 codes map to ByLayer, ByBlock and the drawing
            // default.
            if (Math.Abs(value - (-1.0)) < 0.001) return LineWeight.ByLayer;
            if (Math.Abs(value - (-2.0)) < 0.001) return LineWeight.ByBlock;
            if (Math.Abs(value - (-3.0)) < 0.001) return LineWeight.ByLineWeightDefault;
            if (Math.Abs(value - 0.0) < 0.001) return LineWeight.LineWeight000;
            if (Math.Abs(value - 0.05) < 0.001) return LineWeight.LineWeight005;
            if (Math.Abs(value - 0.09) < 0.001) return LineWeight.LineWeight009;
            if (Math.Abs(value - 0.13) < 0.001) return LineWeight.LineWeight013;
            if (Math.Abs(value - 0.15) < 0.001) return LineWeight.LineWeight015;
            if (Math.Abs(value - 0.18) < 0.001) return LineWeight.LineWeight018;
            if (Math.Abs(value - 0.20) < 0.001) return LineWeight.LineWeight020;
            if (Math.Abs(value - 0.25) < 0.001) return LineWeight.LineWeight025;
            if (Math.Abs(value - 0.30) < 0.001) return LineWeight.LineWeight030;
            if (Math.Abs(value - 0.35) < 0.001) return LineWeight.LineWeight035;
            if (Math.Abs(value - 0.40) < 0.001) return LineWeight.LineWeight040;
            if (Math.Abs(value - 0.50) < 0.001) return LineWeight.LineWeight050;
            if (Math.Abs(value - 0.53) < 0.001) return LineWeight.LineWeight053;
            if (Math.Abs(value - 0.60) < 0.001) return LineWeight.LineWeight060;
            if (Math.Abs(value - 0.70) < 0.001) return LineWeight.LineWeight070;
            if (Math.Abs(value - 0.80) < 0.001) return LineWeight.LineWeight080;
            if (Math.Abs(value - 0.90) < 0.001) return LineWeight.LineWeight090;
            if (Math.Abs(value - 1.00) < 0.001) return LineWeight.LineWeight100;
            if (Math.Abs(value - 1.06) < 0.001) return LineWeight.LineWeight106;
            if (Math.Abs(value - 1.20) < 0.001) return LineWeight.LineWeight120;
            if (Math.Abs(value - 1.40) < 0.001) return LineWeight.LineWeight140;
            if (Math.Abs(value - 1.58) < 0.001) return LineWeight.LineWeight158;
            if (Math.Abs(value - 2.00) < 0.001) return LineWeight.LineWeight200;
            // Any value outside these windows falls through to 0.25 mm. For example, 0.27 or 5.0
            // both return LineWeight025.
            if (Math.Abs(value - 2.11) < 0.001) return LineWeight.LineWeight211;

            // Default fallback
            return LineWeight.LineWeight025;
        }

        /// <summary>
        /// Converts a LineWeight enum to a double value.
        /// </summary>
        public static double LineWeightToDouble(LineWeight lineWeight)
        {
            // This is the inverse of DoubleToLineWeight for every listed member, so a round trip
            // returns the same enum member.
            switch (lineWeight)
            {
                case LineWeight.ByLayer: return -1.0;
                case LineWeight.ByBlock: return -2.0;
                case LineWeight.ByLineWeightDefault: return -3.0;
                case LineWeight.LineWeight000: return 0.0;
                case LineWeight.LineWeight005: return 0.05;
                case LineWeight.LineWeight009: return 0.09;
                case LineWeight.LineWeight013: return 0.13;
                case LineWeight.LineWeight015: return 0.15;
                case LineWeight.LineWeight018: return 0.18;
                case LineWeight.LineWeight020: return 0.20;
                case LineWeight.LineWeight025: return 0.25;
                case LineWeight.LineWeight030: return 0.30;
                case LineWeight.LineWeight035: return 0.35;
                case LineWeight.LineWeight040: return 0.40;
                case LineWeight.LineWeight050: return 0.50;
                case LineWeight.LineWeight053: return 0.53;
                case LineWeight.LineWeight060: return 0.60;
                case LineWeight.LineWeight070: return 0.70;
                case LineWeight.LineWeight080: return 0.80;
                case LineWeight.LineWeight090: return 0.90;
                case LineWeight.LineWeight100: return 1.00;
                case LineWeight.LineWeight106: return 1.06;
                case LineWeight.LineWeight120: return 1.20;
                case LineWeight.LineWeight140: return 1.40;
                case LineWeight.LineWeight158: return 1.58;
                case LineWeight.LineWeight200: return 2.00;
                case LineWeight.LineWeight211: return 2.11;
                // Enum members not listed here map to 0.25, the same fallback DoubleToLineWeight
                // uses.
                default: return 0.25; // Default value
            }
        }

        /// <summary>
        /// Gets a display name for a double lineweight value.
        /// </summary>
        public static string GetDisplayName(double value)
        {
            // The special codes get the same names as the list entries. Every other value is
            // formatted rather than looked up, so values not in the list also get a name.
            if (Math.Abs(value - (-1.0)) < 0.001) return "ByLayer";
            if (Math.Abs(value - (-2.0)) < 0.001) return "ByBlock";
            if (Math.Abs(value - (-3.0)) < 0.001) return "Default";
            // F2 rounds to two decimals in the current culture. For example, 0.5 becomes "0.50 mm"
            // and 0.256 becomes "0.26 mm".
            return $"{value:F2} mm";
        }
        #endregion
    }

    /// <summary>
    /// Represents a lineweight item in the ComboBox.
    /// </summary>
    public class LineWeightItem
    {
        /// <summary>
        /// Gets or sets the AutoCAD LineWeight enum value.
        /// </summary>
        public LineWeight LineWeightEnum { get; set; }

        /// <summary>
        /// Gets or sets the numeric lineweight value (negative for special values).
        /// </summary>
        public double NumericValue { get; set; }

        /// <summary>
        /// Gets or sets the display name for the lineweight.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Returns the display name for combobox binding.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
