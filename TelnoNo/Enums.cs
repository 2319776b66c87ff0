/// <summary>
/// Two option enums; None, the default zero value, means no setting.
/// </summary>
public enum ExtractProfileLayerSettings
{
    None,
    Style,
    SourceName
}

public enum ConvertToAlignmentType
{
    Polyline, 
    Polyline3d, 
    FeatureLine
}
