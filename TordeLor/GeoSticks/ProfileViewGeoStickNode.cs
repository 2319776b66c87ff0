/*
 * Holds one geostick as shown in a profile view as a bindable object whose setters notify only on
 * change. It carries station, offset, elevation, depth, the current style and the drawing object
 * ID. Offset is a plain double, so OffsetDisplay always yields a number rather than a placeholder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Represents a geostick displayed in a profile view with station/offset coordinates
    /// </summary>
    public class ProfileViewGeoStickNode : ObservableObject
    {
        private string _locationId;
        private double _station;
        private double _offset;
        private double _elevation;
        private double _depth;
        private string _currentStyle;
        private ObjectId _objectId;

        public string LocationId
        {
            get => _locationId;
            set => SetProperty(ref _locationId, value);
        }

        public double Station
        {
            get => _station;
            set => SetProperty(ref _station, value);
        }

        public double Offset
        {
            get => _offset;
            set
            {
                // OffsetDisplay reads Offset and has no setter, so its change is announced here.
                if (SetProperty(ref _offset, value))
                {
                    OnPropertyChanged(nameof(OffsetDisplay));
                }
            }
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

        public string CurrentStyle
        {
            get => _currentStyle;
            set => SetProperty(ref _currentStyle, value);
        }

        public ObjectId ObjectId
        {
            get => _objectId;
            set => SetProperty(ref _objectId, value);
        }

        public string OffsetDisplay
        {
            get
            {
                // Zero and positive offsets read as right; e.g. -1.5 shows "1.50m L".
                string side = Offset >= 0 ? "R" : "L";
                return $"{System.Math.Abs(Offset):F2}m {side}";
            }
        }
    }
}
