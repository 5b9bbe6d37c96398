namespace GalmeTo
{
    /// <summary>
    /// How a button shows: DefaultDefined leaves it to the icon's own rules.
    /// </summary>
    public enum EnumControlButtonActiveState
    {
        DefaultDefined,
        Active,
        Inactive,
        Hidden,
        Unavailable,
        AlwaysActive
    }

    /// <summary>
    /// Whether a button takes clicks; Enabled is 0, so a new pair takes clicks.
    /// </summary>
    public enum EnumControlButtonEnabledState
    {
        Enabled,
        Disabled,
        AlwaysEnabled = Enabled
    }
}
