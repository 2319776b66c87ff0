namespace TordeLor.SectionExporter
{
    /// <summary>
    /// The file written for each profile view; the lower-case name is the file extension.
    /// </summary>
    public enum ExportFileType
    {
        DXF,
        DWG
    }

    /// <summary>
    /// Presets for the export options; Custom leaves them as they are.
    /// </summary>
    public enum ExportQuickSettings
    {
        Everything,
        RegionsOnly,
        ProfilesOnly,
        Custom
    }
}
