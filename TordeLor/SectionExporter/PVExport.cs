using Autodesk.AutoCAD.DatabaseServices;

namespace TordeLor.SectionExporter
{
    /// <summary>
    /// Export settings of one profile view: the frame, base point, exaggeration and datum are
    /// taken from the view when the entry is made.
    /// </summary>
    public class PVExport : SectionExportSettings
    {
        public PVExport(string exportName_, bool isSelected_, bool exportRegions_, bool exportProfiles_, ProfileViewStatic profileView_)
            : base(exportName_, isSelected_, exportRegions_, profileView_.BasePoint, profileView_.Extents,
                  profileView_.VerticalExag, profileView_.ElevationMin)
        {
            ExportProfiles = exportProfiles_;
            ProfileView = profileView_;
        }

        /// <summary>
        /// Whether to include the profile polylines in export
        /// </summary>
        public bool ExportProfiles { get; }

        /// <summary>
        /// The profile view this entry exports
        /// </summary>
        public ProfileViewStatic ProfileView { get; }
    }
}
