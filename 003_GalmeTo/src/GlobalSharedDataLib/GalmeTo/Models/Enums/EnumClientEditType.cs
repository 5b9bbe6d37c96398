using System;

namespace GlobalSharedDataLib.GalmeTo.Models.Enums
{
    /// <summary>
    /// What kind of text the server asks for in a text dialog. Enter sends the text, except for
    /// numbers, addresses and program names.
    /// </summary>
    [Serializable]
    public enum EnumClientEditType
    {
        ClientEditTypeString,
        ClientEditTypeStringWithEnter,
        ClientEditTypeInteger,
        ClientEditTypeFloat,
        ClientEditTypeIpAddress,
        ClientEditTypeProgram
    }
}
