using GlobalSharedDataLib.GalmeTo.Models.Enums;

/// <summary>
/// The icon type and label an icon class offers for a template, as the editor's toolbox shows it.
/// </summary>
internal sealed class DragDropData
{
    internal readonly EnumDragDropType Type;
    internal readonly string Label;

    internal DragDropData(EnumDragDropType type, string label)
    {
        Type = type;
        Label = label;
    }
}
