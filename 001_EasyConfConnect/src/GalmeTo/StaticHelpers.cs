namespace GalmeTo
{
    /// <summary>
    /// The default colours of lists and dropdowns, as ARGB values.
    /// </summary>
    public static class StaticHelpers
    {
        public static readonly int Colour_Selected = Color.SteelBlue.ToArgb();
        public static readonly int Colour_VoteCastedOnly = Color.DarkGray.ToArgb();
        public static readonly int Colour_MiddleFilling = Color.WhiteSmoke.ToArgb();
        public static readonly Color inactiveDropDownColor = Color.LightGray;
    }
}
