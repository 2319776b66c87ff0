using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// Settings for a single section export in a batch
    /// </summary>
    public class SectionExportSettings : ObservableObject
    {
        /// <summary>
        /// Backing fields are written only through the properties below, so every change raises
        /// PropertyChanged for the bound view.
        /// </summary>
        private string exportName;
        private bool isSelected;
        private Point3d basePoint;
        private Extents3d exportExtent;
        private double elevationDatum;
        /// <summary>
        /// Field defaults apply only where a constructor leaves the property unset; the short
        /// constructor overwrites exportRegions and isSelected but keeps verticalExag at 1.0.
        /// </summary>
        private bool exportRegions = true;
        private double verticalExag = 1.0;
        private string exportStatus = "Not Exported";

        /// <summary>
        /// Creates new export settings with default values
        /// </summary>
        public SectionExportSettings(string exportName_, bool isSelected_, bool exportRegions_)
        {
            // Each assignment goes through its property, so construction raises one
            // PropertyChanged per property before any listener can be attached.
            ExportName = exportName_;
            IsSelected = isSelected_;
            ExportRegions = exportRegions_;
            ExportStatus = "Not Exported";
        }

        /// <summary>
        /// Creates new export settings with all properties
        /// </summary>
        public SectionExportSettings(string exportName_, bool isSelected_, bool exportRegions_, Point3d basePoint_, Extents3d exportExtent, double verticalExag_, double elevationDatum_)
        {
            ExportName = exportName_;
            IsSelected = isSelected_;
            ExportRegions = exportRegions_;
            BasePoint = basePoint_;
            ExportExtent = exportExtent;
            VerticalExag = verticalExag_;
            ElevationDatum = elevationDatum_;
            // Status is always reset to "Not Exported" on creation, whatever the other arguments
            // are.
            ExportStatus = "Not Exported";
        }

        #region Properties

        /// <summary>
        /// Name for this export
        /// </summary>
        public string ExportName
        {
            get { return exportName; }
            set
            {
                exportName = value;
                OnPropertyChanged(nameof(ExportName));
            }
        }

        /// <summary>
        /// Whether this export is selected for batch processing
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Whether to include soil regions in export
        /// </summary>
        public bool ExportRegions
        {
            get { return exportRegions; }
            set
            {
                exportRegions = value;
                OnPropertyChanged(nameof(ExportRegions));
            }
        }

        /// <summary>
        /// Section insertion point for profile view
        /// </summary>
        public Point3d BasePoint
        {
            get { return basePoint; }
            set
            {
                basePoint = value;
                OnPropertyChanged(nameof(BasePoint));
            }
        }

        /// <summary>
        /// Export extent (plan area to capture)
        /// </summary>
        public Extents3d ExportExtent
        {
            get { return exportExtent; }
            set
            {
                exportExtent = value;
                OnPropertyChanged(nameof(ExportExtent));
            }
        }

        /// <summary>
        /// Vertical exaggeration for profile view
        /// </summary>
        public double VerticalExag
        {
            get { return verticalExag; }
            set
            {
                verticalExag = value;
                OnPropertyChanged(nameof(VerticalExag));
            }
        }

        /// <summary>
        /// Elevation datum for profile view
        /// </summary>
        public double ElevationDatum
        {
            get { return elevationDatum; }
            set
            {
                elevationDatum = value;
                OnPropertyChanged(nameof(ElevationDatum));
            }
        }

        /// <summary>
        /// Export status display (e.g., "Not Exported", "✓ Exported", "⚠ Outside extent")
        /// </summary>
        public string ExportStatus
        {
            get { return exportStatus; }
            set
            {
                exportStatus = value;
                OnPropertyChanged(nameof(ExportStatus));
            }
        }

        #endregion
    }
}
