namespace NameSpaceMeetingPresenter
{
    /// <summary>
    /// How a slider icon lies.
    /// </summary>
    public enum EnumSliderbarAction
    {
        HorizontalSlider
    }

    /// <summary>
    /// How a dropdown icon opens; none is a control without a dropdown.
    /// </summary>
    public enum EnumDropdownMenuAction
    {
        none,
        HorizontalDropdown
    }

    public static class AllClasses
    {
    }
}
