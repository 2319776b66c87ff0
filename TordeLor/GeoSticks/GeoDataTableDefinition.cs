/*
 * Describes how one worksheet maps to a geological data table: its name, type, sheet and header
 * row, plus the columns for point ID, classification and either depth or from/to intervals. Every
 * mapping setter reruns ValidateDefinition, which recomputes the read-only IsValid flag, so
 * IsValid follows the current values without a separate check call. HeaderRow and AvailableColumns
 * do not trigger revalidation, since they are not part of the rule.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TordeLor.GeoSticks
{
    public class GeoDataTableDefinition : ObservableObject
    {
        private string _tableName;
        private GeoDataTableType _tableType;
        private string _worksheetName;
        private string _pointIdColumn;
        private string _depthColumn;
        private string _classificationColumn;
        private string _fromColumn;
        private string _toColumn;
        private ObservableCollection<string> _availableColumns;
        private bool _isValid;

        public string TableName
        {
            get => _tableName;
            set
            {
                // Validation runs after SetProperty even when the value did not change, so
                // assigning the same value still recomputes IsValid.
                SetProperty(ref _tableName, value);
                ValidateDefinition();
            }
        }

        public GeoDataTableType TableType
        {
            get => _tableType;
            set
            {
                SetProperty(ref _tableType, value);
                ValidateDefinition();
            }
        }

        public string WorksheetName
        {
            get => _worksheetName;
            set
            {
                SetProperty(ref _worksheetName, value);
                ValidateDefinition();
            }
        }

        public string PointIdColumn
        {
            get => _pointIdColumn;
            set
            {
                SetProperty(ref _pointIdColumn, value);
                ValidateDefinition();
            }
        }

        public string DepthColumn
        {
            get => _depthColumn;
            set
            {
                SetProperty(ref _depthColumn, value);
                ValidateDefinition();
            }
        }

        public string ClassificationColumn
        {
            get => _classificationColumn;
            set
            {
                SetProperty(ref _classificationColumn, value);
                ValidateDefinition();
            }
        }

        public string FromColumn
        {
            get => _fromColumn;
            set
            {
                SetProperty(ref _fromColumn, value);
                ValidateDefinition();
            }
        }

        public string ToColumn
        {
            get => _toColumn;
            set
            {
                SetProperty(ref _toColumn, value);
                ValidateDefinition();
            }
        }

        /// <summary>
        /// HeaderRow uses a plain SetProperty with no revalidation; 1 is the first row.
        /// </summary>
        private int _headerRow = 1;
        public int HeaderRow
        {
            get => _headerRow;
            set => SetProperty(ref _headerRow, value);
        }

        /// <summary>
        /// The constructor sets this to an empty collection. Replacing the collection raises change
        /// notification here, while adding items is signalled by the collection itself.
        /// </summary>
        public ObservableCollection<string> AvailableColumns
        {
            get => _availableColumns;
            set => SetProperty(ref _availableColumns, value);
        }

        public bool IsValid
        {
            get => _isValid;
            // Only ValidateDefinition sets this.
            private set => SetProperty(ref _isValid, value);
        }

        public GeoDataTableDefinition()
        {
            AvailableColumns = new ObservableCollection<string>();
        }

        /// <summary>
        /// Table, worksheet, point ID and classification are required for every type; interval data
        /// also needs From and To, point data needs Depth.
        /// </summary>
        private void ValidateDefinition()
        {
            // Starts false, so any TableType other than IntervalData or PointData leaves the
            // definition invalid even when the shared fields are filled.
            bool valid = false;

            // Basic validation
            if (string.IsNullOrEmpty(TableName) ||
                string.IsNullOrEmpty(WorksheetName) ||
                string.IsNullOrEmpty(PointIdColumn) ||
                string.IsNullOrEmpty(ClassificationColumn))
            {
                valid = false;
            }
            else
            {
                // Type-specific validation
                switch (TableType)
                {
                    // Interval rows need both bounds, and DepthColumn is ignored here. For
                    // example, if table, sheet, point ID, classification and From are set but To
                    // is empty, the result is false.
                    case GeoDataTableType.IntervalData:
                        valid = !string.IsNullOrEmpty(FromColumn) && !string.IsNullOrEmpty(ToColumn);
                        break;
                    // Point rows need Depth; From and To are ignored.
                    case GeoDataTableType.PointData:
                        valid = !string.IsNullOrEmpty(DepthColumn);
                        break;
                }
            }

            IsValid = valid;
        }
    }
}
