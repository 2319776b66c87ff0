/*
 * Holds the Excel table settings as bindable properties: worksheet, table name, header row, header
 * column span and last data row. Each property raises change notification through SetProperty when
 * it is assigned a different value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.GeoSticks
{
    // Excel file options
    public class GeoStickTableDefinitionExcel : ObservableObject
    {

        private string _worksheetName;
        private string _tableName;

        /// <summary>
        /// The row and column numbers stay zero until assigned and are stored as given, with no
        /// range checks in this type.
        /// </summary>
        private int _headerRow;
        private int _headerColStart;
        private int _headerColEnd;
        private int _dataRowEnd;

        public string WorksheetName
        {
            get => _worksheetName;
            set => SetProperty(ref _worksheetName, value);
        }

        public string TableName
        {
            get => _tableName;
            set => SetProperty(ref _tableName, value);
        }

        public int HeaderRow
        {
            get => _headerRow;
            set => SetProperty(ref _headerRow, value);
        }

        public int HeaderColStart
        {
            get => _headerColStart;
            set => SetProperty(ref _headerColStart, value);
        }

        public int HeaderColEnd
        {
            get => _headerColEnd;
            set => SetProperty(ref _headerColEnd, value);
        }

        public int DataRowEnd
        {
            get => _dataRowEnd;
            set => SetProperty(ref _dataRowEnd, value);
        }
    }
}
