/*
 * Provides a dialog for building a label expression out of field placeholders; the window creates
 * the view model from the starting text and the point table field names, then binds to it.
 * Selecting a tree item copies a field name into SelectedField, and moving the caret in the
 * expression box updates CursorPosition. A double-click or the insert command then writes
 * "{field}" at that caret position. OK and Cancel only set DialogResult and close; GetExpression
 * returns whatever text the view model holds at that moment, even after Cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Label Expression Editor Window
    /// </summary>
    public partial class LabelExpressionEditor : Window
    {
        public LabelExpressionEditorViewModel ViewModel { get; }

        public LabelExpressionEditor(string currentExpression, ObservableCollection<string> pointTableFields)
        {
            InitializeComponent();
            ViewModel = new LabelExpressionEditorViewModel(currentExpression, pointTableFields);
            DataContext = ViewModel;
        }

        public string GetExpression()
        {
            return ViewModel.Expression;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void FieldTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only string items are field names. Selecting a category node leaves the previously
            // chosen field in place.
            if (e.NewValue is string fieldName)
            {
                ViewModel.SelectedField = fieldName;
            }
        }

        private void FieldTreeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (FieldTreeView.SelectedItem is string)
            {
                // Calls Execute directly, which does not consult CanExecute; InsertField repeats
                // the empty-field check, so this does nothing when no field is selected.
                ViewModel.InsertFieldCommand.Execute(null);
            }
        }

        private void ExpressionTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Tracks the caret through SelectionStart, which is where the next inserted field
                // lands.
                ViewModel.CursorPosition = textBox.SelectionStart;
            }
        }
    }

    /// <summary>
    /// ViewModel for Label Expression Editor
    /// </summary>
    public class LabelExpressionEditorViewModel : ObservableObject
    {
        private string _expression;
        private string _selectedField;
        private int _cursorPosition;
        private ObservableCollection<FieldCategory> _fieldCategories;

        public LabelExpressionEditorViewModel(string currentExpression, ObservableCollection<string> pointTableFields)
        {
            // A null starting expression becomes empty so that Insert and Length in InsertField
            // always work on a string.
            _expression = currentExpression ?? string.Empty;
            _fieldCategories = new ObservableCollection<FieldCategory>();

            // Build field categories
            BuildFieldCategories(pointTableFields);
        }

        /// <summary>
        /// Builds three categories in a fixed order: geostick values, the supplied point table
        /// columns, then alignment values.
        /// </summary>
        private void BuildFieldCategories(ObservableCollection<string> pointTableFields)
        {
            // Geostick fields (always available)
            var geostickCategory = new FieldCategory("Geostick Data");
            geostickCategory.Fields.Add("LocationID");
            geostickCategory.Fields.Add("Easting");
            geostickCategory.Fields.Add("Northing");
            geostickCategory.Fields.Add("CollarElevation");
            geostickCategory.Fields.Add("Depth");
            _fieldCategories.Add(geostickCategory);

            // Point Table fields (if available)
            var pointTableCategory = new FieldCategory("Points Table");
            if (pointTableFields != null)
            {
                foreach (var field in pointTableFields)
                {
                    pointTableCategory.Fields.Add(field);
                }
            }
            // The Points Table category is added even when the field list is null or empty, so the
            // tree always shows all three groups.
            _fieldCategories.Add(pointTableCategory);

            // Alignment fields (always available)
            var alignmentCategory = new FieldCategory("Alignment Info");
            alignmentCategory.Fields.Add("AlignmentStation");
            alignmentCategory.Fields.Add("AlignmentRawStation");
            alignmentCategory.Fields.Add("AlignmentOffset");
            _fieldCategories.Add(alignmentCategory);
        }

        public string Expression
        {
            get => _expression;
            set => SetProperty(ref _expression, value);
        }

        public string SelectedField
        {
            get => _selectedField;
            set => SetProperty(ref _selectedField, value);
        }

        public int CursorPosition
        {
            get => _cursorPosition;
            set => SetProperty(ref _cursorPosition, value);
        }

        public ObservableCollection<FieldCategory> FieldCategories
        {
            get => _fieldCategories;
            set => SetProperty(ref _fieldCategories, value);
        }

        public RelayCommand InsertFieldCommand => new RelayCommand(InsertField, CanInsertField);
        public RelayCommand ClearExpressionCommand => new RelayCommand(() => Expression = string.Empty);

        private bool CanInsertField() => !string.IsNullOrEmpty(SelectedField);

        private void InsertField()
        {
            if (!string.IsNullOrEmpty(SelectedField))
            {
                // The doubled braces in the interpolated string produce literal braces, e.g.
                // Easting becomes "{Easting}".
                string fieldToInsert = $"{{{SelectedField}}}";
                
                // Example: with "ID: " and the caret at 4, inserting LocationID gives "ID:
                // {LocationID}" and moves the caret forward by 12 to 16, just after the
                // placeholder.
                if (CursorPosition >= 0 && CursorPosition <= Expression.Length)
                {
                    Expression = Expression.Insert(CursorPosition, fieldToInsert);
                    CursorPosition += fieldToInsert.Length;
                }
                else
                {
                    // A caret outside the text, such as one left over after ClearExpressionCommand
                    // empties the expression, falls back to appending at the end and moving the
                    // caret there.
                    Expression += fieldToInsert;
                    CursorPosition = Expression.Length;
                }
            }
        }
    }
}
