using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Maps one worksheet's columns to the five fields needed to plot a stick, and keeps IsValid in
    /// step as each mapping changes.
    /// </summary>
    public class GeoStickPointTableDefinition : ObservableObject
    {
        private string _worksheetName; // holder for WorksheetName
        public string WorksheetName
        {
            get => _worksheetName; // Get the worksheet name
            set => SetProperty(ref _worksheetName, value); // Set the worksheet name
        }

        private string _locationIdColumn; // holder for LocationIdColumn
        public string LocationIdColumn
        {
            get => _locationIdColumn; // Get the location ID column
            set 
            { 
                // The value must be stored before validating, because the check reads the public
                // property and not the incoming value.
                SetProperty(ref _locationIdColumn, value); // Set the location ID column
                // Validation runs on every assignment, even when SetProperty finds the value
                // unchanged and raises no change event.
                ValidateDefinition(); // Validate the definition
            }
        }

        private string _eastingColumn; // holder for EastingColumn
        public string EastingColumn
        {
            get => _eastingColumn; // Get the easting column
            set 
            { 
                SetProperty(ref _eastingColumn, value); // Set the easting column
                ValidateDefinition(); // Validate the definition
            }
        }

        private string _northingColumn; // holder for NorthingColumn
        public string NorthingColumn
        {
            get => _northingColumn; // Get the northing column
            set 
            { 
                SetProperty(ref _northingColumn, value); // Set the northing column
                ValidateDefinition(); // Validate the definition
            }
        }

        private string _collarElevationColumn; // holder for CollarElevationColumn
        public string CollarElevationColumn
        {
            get => _collarElevationColumn; // Get the collar elevation column
            set 
            { 
                SetProperty(ref _collarElevationColumn, value); // Set the collar elevation column
                ValidateDefinition(); // Validate the definition
            }
        }

        private string _depthColumn; // holder for DepthColumn
        public string DepthColumn
        {
            get => _depthColumn; // Get the depth column
            set 
            { 
                SetProperty(ref _depthColumn, value); // Set the depth column
                ValidateDefinition(); // Validate the definition
            }
        }

        /// <summary>
        /// HeaderRow and FirstDataRow are not checked against each other, so a data row at or above
        /// the header row is accepted here.
        /// </summary>
        private int _headerRow = 1; // holder for HeaderRow
        public int HeaderRow
        {
            get => _headerRow; // Get the header row
            set => SetProperty(ref _headerRow, value); // Set the header row
        }

        private int _firstDataRow = 2; // holder for FirstDataRow
        public int FirstDataRow
        {
            get => _firstDataRow; // Get the first data row
            set => SetProperty(ref _firstDataRow, value); // Set the first data row
        }

        /// <summary>
        /// AvailableColumns is not used in validation; a mapped name need not appear in this list
        /// for IsValid to be true.
        /// </summary>
        private ObservableCollection<string> _availableColumns; // holder for AvailableColumns
        public ObservableCollection<string> AvailableColumns
        {
            get => _availableColumns; // Get the available columns
            set => SetProperty(ref _availableColumns, value); // Set the available columns
        }

        /// <summary>
        /// Stays false until the first mapping is set, because validation only runs from the five
        /// column setters.
        /// </summary>
        private bool _isValid; // holder for IsValid
        public bool IsValid
        {
            get => _isValid; // Get the read-only validation status
            private set => SetProperty(ref _isValid, value); // Internal setter for validation
        }

        public GeoStickPointTableDefinition()
        {
            // Created here so a list bound to it never starts out null, even before any worksheet
            // is read.
            AvailableColumns = new ObservableCollection<string>(); // Initialize the available columns
        }

        /// <summary>
        /// Valid means all five columns hold a non-empty name; whitespace counts as set, and
        /// duplicate names across fields are allowed.
        /// </summary>
        private void ValidateDefinition()
        {
            // The starting value is overwritten below, so the earlier IsValid plays no part in the
            // result.
            bool isValidDefinition = _isValid; // Temporary variable for validation

            // Check if all required columns are set
            isValidDefinition = !string.IsNullOrEmpty(LocationIdColumn) && 
                                !string.IsNullOrEmpty(EastingColumn) && 
                                !string.IsNullOrEmpty(NorthingColumn) && 
                                !string.IsNullOrEmpty(CollarElevationColumn) && 
                                !string.IsNullOrEmpty(DepthColumn);
                                

            // Assigned through the private setter so that bindings get a change event whenever the
            // result flips.
            IsValid = isValidDefinition; // Update the read-only validation status
        }
    }
}
