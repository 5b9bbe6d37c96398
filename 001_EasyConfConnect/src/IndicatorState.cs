/// <summary>
/// What an indicator shows (IndicatorPainter): Unknown puts the dot at the left, InProgress in the
/// middle and OK at the right. The volume controls name the two ends Enabled/Active (OK) and
/// Disabled/Inactive (Unknown).
/// </summary>
internal enum IndicatorState
{
    InProgress,
    OK,
    Unknown,
    Enabled = OK,
    Disabled = Unknown,
    Active = OK,
    Inactive = Unknown
}
