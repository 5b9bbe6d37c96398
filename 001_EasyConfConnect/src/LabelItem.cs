/// <summary>
/// A list entry that shows its label and carries its key: a device's description and its ID.
/// </summary>
internal sealed class LabelItem
{
    internal readonly string Key;
    internal readonly string Label;

    internal LabelItem(string key, string label)
    {
        Key = key;
        Label = label;
    }

    /// <summary>
    /// What a list shows, and what SelectedItem.ToString() gives: the label.
    /// </summary>
    public override string ToString()
    {
        return Label;
    }
}
