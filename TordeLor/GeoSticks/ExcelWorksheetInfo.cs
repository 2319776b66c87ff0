/*
 * Holds the result of checking one worksheet. ExcelValidator.ScanExcelFile fills its name and size
 * when it creates the record, and the structure check sets the valid flag and message. Each
 * property raises change notification through SetProperty, so bound UI updates whenever a value
 * actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.GeoSticks
{
    public class ExcelWorksheetInfo : ObservableObject
    {
        private string _worksheetName;
        private bool _isValid;
        private string _validationMessage;
        private int _rowCount;
        private int _columnCount;

        public string WorksheetName
        {
            get => _worksheetName;
            set => SetProperty(ref _worksheetName, value);
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        public int RowCount
        {
            get => _rowCount;
            set => SetProperty(ref _rowCount, value);
        }

        public int ColumnCount
        {
            get => _columnCount;
            set => SetProperty(ref _columnCount, value);
        }
    }
}
