namespace TordeLor.GeoSticks
{
    public enum ConnectionTypeEnum
    {
        EXCEL,
        GINTDB,
        SqliteLocal
    }

    public enum ConnectionStateEnum
    {
        NotSet,
        Disconnected,
        Connected,
        Connecting,
        Error
    }

    // UI state (screen / wizard step)
    public enum GeoSticksUIState
    {
        /// <summary>
        /// Error is fixed at 99 so the value stays stable if more steps are added before it.
        /// </summary>
        Initializing,          // optional: before connection set
        DefiningConnection,    // Connection objects screen
        DefiningPointTable,    // SelectPoints screen
        DataTables,            // Table mapping / Data tables screen
        Error = 99             // optional: error to UI
    }

    // Data table classification (what kind of table we are defining)
    public enum GeoDataTableType
    {
        IntervalData,
        PointData
    }

    // Where a text component's insertion point sits on its text
    public enum TextAttachmentPoint
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public enum TextJustification
    {
        Left,
        MiddleLeft
    }
}
