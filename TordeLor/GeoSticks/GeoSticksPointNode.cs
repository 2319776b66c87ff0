/*
 * Holds one geostick location as a bindable view-model row: its ID, drawing object ID,
 * coordinates, elevation and depth, selection and style flags, and optional results measured
 * against an alignment. Every setter goes through SetProperty, which raises PropertyChanged only
 * when the value actually changes. The nullable distance, station and offset fields feed read-only
 * display strings. Their setters, and the IsCalculating setter, also announce the display
 * properties that read them, so bound views refresh those too.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Represents a single geostick point (BH01, BH02, etc.)
    /// </summary>
    public class GeoSticksPointNode : ObservableObject
    {
        private string _locationId;
        private ObjectId _pointId;
        private double _easting;
        private double _northing;
        private double _elevation;
        private double _depth;
        private bool _isSelected;
        private bool _existsInDrawing;
        /// <summary>
        /// Null means the value has not been calculated yet; the display properties show "-" for
        /// null instead of a number.
        /// </summary>
        private double? _distanceFromAlignment;
        private double? _station;
        private double? _offset;
        private string _selectedStyle;
        private bool _isCalculating;

        public string LocationId
        {
            get => _locationId;
            set => SetProperty(ref _locationId, value);
        }

        public ObjectId PointId
        {
            get => _pointId;
            set => SetProperty(ref _pointId, value);
        }

        public double Easting
        {
            get => _easting;
            set => SetProperty(ref _easting, value);
        }

        public double Northing
        {
            get => _northing;
            set => SetProperty(ref _northing, value);
        }

        public double Elevation
        {
            get => _elevation;
            set => SetProperty(ref _elevation, value);
        }

        public double Depth
        {
            get => _depth;
            set => SetProperty(ref _depth, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool ExistsInDrawing
        {
            get => _existsInDrawing;
            set => SetProperty(ref _existsInDrawing, value);
        }

        public double? DistanceFromAlignment
        {
            get => _distanceFromAlignment;
            set
            {
                // The derived properties are notified only on a real change. DistanceDisplay and
                // HasDistanceCalculated have no setters, so bound views would never refresh them
                // without these calls.
                if (SetProperty(ref _distanceFromAlignment, value))
                {
                    OnPropertyChanged(nameof(DistanceDisplay));
                    OnPropertyChanged(nameof(HasDistanceCalculated));
                }
            }
        }

        public double? Station
        {
            get => _station;
            set
            {
                if (SetProperty(ref _station, value))
                {
                    OnPropertyChanged(nameof(StationDisplay));
                }
            }
        }

        public double? Offset
        {
            get => _offset;
            set
            {
                if (SetProperty(ref _offset, value))
                {
                    OnPropertyChanged(nameof(OffsetDisplay));
                }
            }
        }

        public string SelectedStyle
        {
            get => _selectedStyle;
            set => SetProperty(ref _selectedStyle, value);
        }

        public bool IsCalculating
        {
            get => _isCalculating;
            set
            {
                // DistanceDisplay checks this flag first, so it has to be re-announced whenever
                // the flag flips.
                if (SetProperty(ref _isCalculating, value))
                {
                    OnPropertyChanged(nameof(DistanceDisplay));
                }
            }
        }

        /// <summary>
        /// Starts true, unlike the other flags, so a new node counts as in range until something
        /// sets it false.
        /// </summary>
        private bool _isInRange = true;
        public bool IsInRange
        {
            get => _isInRange;
            set => SetProperty(ref _isInRange, value);
        }

        public bool HasDistanceCalculated => _distanceFromAlignment.HasValue;

        public string DistanceDisplay
        {
            get
            {
                // The calculating text wins even while an older distance value is still stored.
                if (IsCalculating) return "Calculating...";
                if (!_distanceFromAlignment.HasValue) return "-";
                // F2 rounds to two decimals using the current culture, e.g. 12.3 becomes "12.30m".
                return $"{_distanceFromAlignment.Value:F2}m";
            }
        }

        public string StationDisplay
        {
            get
            {
                if (!_station.HasValue) return "-";
                return $"{_station.Value:F2}";
            }
        }

        public string OffsetDisplay
        {
            get
            {
                if (!_offset.HasValue) return "-";
                // Zero counts as right. The sign becomes a letter and only the magnitude is
                // printed, e.g. -3.456 gives "3.46m L" and 2 gives "2.00m R".
                string side = _offset.Value >= 0 ? "R" : "L";
                return $"{Math.Abs(_offset.Value):F2}m {side}";
            }
        }
    }
}
