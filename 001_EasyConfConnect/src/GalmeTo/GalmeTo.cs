/*
 * Shared enums and version constants: click kinds for the connect volume control, horizontal and
 * vertical alignment choices, and the version number.
 */
namespace GalmeTo
{
    internal enum ConnectVolumeControlClickType
    {
        SetOutputLevel,
        SetInputLevel,
        Collapse,
        EnableOutputDevice,
        EnableInputDevice,
        SetChannel
    }

    internal static class EasyConfVersion
    {
        /// <summary>
        /// Upper, Lower and Build are consts, so uses take their values at compile time.
        /// </summary>
        internal const int Upper = 10;

        internal const int Lower = 8;

        internal const int Build = 0;
    }

    public enum HorizontalAlignmentEnum
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignmentEnum
    {
        Top,
        Center,
        Bottom
    }
}
